/*
 * Base class for web API response objects. It holds the error fields shared by every response and
 * a generic helper that reads a JSON string into a derived type with the data contract JSON
 * serializer.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EventUploader.Upload
{
    [DataContract]
    public abstract class WebApiResult
    {
        [DataMember(Name = "error_id")]
        public string ErrorId { get; set; }

        [DataMember(Name = "Message")]
        public string Message { get; set; }

        [DataMember(Name = "ExceptionMessage")]
        public string ExceptionMessage { get; set; }

        protected static T Parse<T>(string json)
        {
            T result = default(T);

            // Null or empty JSON returns default(T), which is null for these classes, so callers
            // can receive null instead of an object.
            if (string.IsNullOrEmpty(json)) return result;
            
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                // Members whose keys are missing from the JSON stay null, and malformed JSON
                // throws a SerializationException.
                result = (T)serializer.ReadObject(stream);
            }

            return result;
        }
    }
}
