/*
 * Declares boolean checks for parsed arguments, agent and uploader configuration, and Web API
 * responses, plus an exit code property; response checking also receives a separate web API
 * validator.
 */
using EventUploader.Config;
using EventUploader.Const;
using EventUploader.Upload;
using System.Collections.Generic;
using System.Net;

namespace EventUploader.Validator
{
    public interface IValidator
    {
        EExitCode ExitCode { get; }
        bool ValidateArgs(Dictionary<string, object> parameters);
        bool ValidateAgentConfig(AgentConfig config);
        bool ValidateUploaderConfig(UploaderConfig config);

        bool ValidateResponse(WebApiResult response, HttpStatusCode statusCode, IWebApiValidator webApiValidator);
    }
}
