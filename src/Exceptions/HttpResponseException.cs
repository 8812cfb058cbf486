/*
 * Carries an HTTP status code and an optional error ID alongside the exit code held by the base
 * uploader exception, so a failed web API call can report all three. The serialization hook adds
 * both values after the base fields.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using EventUploader.Const;

namespace EventUploader.Exceptions
{
    [Serializable]
    public class HttpResponseException : UploaderException
    {
        public HttpStatusCode StatusCode { get; set; }
        public string ErrorId { get; set; }

        /// <summary>
        /// Sets ErrorId to an empty string rather than null when no error ID is known.
        /// </summary>
        public HttpResponseException(EExitCode exitCode, HttpStatusCode statusCode) : this(exitCode, statusCode, string.Empty)
        {
        }

        public HttpResponseException(EExitCode exitCode, HttpStatusCode statusCode, string errorId) : base(exitCode)
        {
            StatusCode = statusCode;
            ErrorId = errorId;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("StatusCode", StatusCode);
            info.AddValue("ErrorId", ErrorId);
        }
    }
}
