/*
 * Maps the auth API response. The event_notification object, with its request_uri and its
 * request_headers.Authorization, is read into the nested classes on top of the shared error
 * fields.
 */
using System.Runtime.Serialization;

namespace EventUploader.Upload
{
    [DataContract]
    public class WebApiV1AuthResult : WebApiResult
    {
        [DataMember(Name = "event_notification")]
        public DEventNotification EventNotification { get; set; }
        
        public static WebApiV1AuthResult Parse(string json)
        {
            return Parse<WebApiV1AuthResult>(json);
        }

        /// <summary>
        /// Either nested object stays null when its key is absent from the JSON, and the auth
        /// validator checks for that.
        /// </summary>
        [DataContract]
        public class DEventNotification
        {
            [DataMember(Name = "request_uri")]
            public string RequestUri { get; set; }

            [DataMember(Name = "request_headers")]
            public DRequestHeaders RequestHeaders { get; set; }
        }

        [DataContract]
        public class DRequestHeaders
        {
            [DataMember(Name = "Authorization")]
            public string Authorization { get; set; }
        }
    }
}
