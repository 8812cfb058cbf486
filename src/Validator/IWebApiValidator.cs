/*
 * Declares two boolean checks on a Web API result and its HTTP status code, plus an exit code
 * property.
 */
using EventUploader.Const;
using EventUploader.Upload;
using System.Net;

namespace EventUploader.Validator
{
    public interface IWebApiValidator
    {
        EExitCode ExitCode { get; }
        bool ValidateOk(WebApiResult response, HttpStatusCode statusCode);
        bool ValidateNg(WebApiResult response, HttpStatusCode statusCode);
    }
}
