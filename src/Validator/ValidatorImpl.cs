/*
 * Checks command line parameters, agent settings and API responses. Each check returns true or
 * false and leaves the reason in ExitCode. Response checks choose a branch by HTTP status, hand
 * the work to a validator for that API, and copy its exit code back. ExitCode keeps the last value
 * written, so read it right after the call that failed.
 */
using System.Collections.Generic;
using System.Net;
using EventUploader.Config;
using EventUploader.Const;
using EventUploader.Upload;

namespace EventUploader.Validator
{
    /// <summary>
    /// 各種機能の妥当性チェック機能実装クラス
    /// </summary>
    public class ValidatorImpl : IValidator
    {
        public EExitCode ExitCode { get; private set; }

        /// <summary>
        /// 入力パラメータの妥当性チェックを行います。
        /// </summary>
        /// <param name="parameters">パラメータのディクショナリ</param>
        /// <returns>入力パラメータが妥当である場合はtrueを、そうでない場合はfalseを返します。</returns>
        public bool ValidateArgs(Dictionary<string, object> parameters)
        {
            // Only the presence of the key is checked; its value is not inspected.
            if (!parameters.ContainsKey(CommandLineConst.POOLPATH))
            {
                ExitCode = EExitCode.CD_19;
                return false;
            }

            return true;
        }

        /// <summary>
        /// エージェントの設定情報の妥当性チェックを行います。
        /// </summary>
        /// <param name="config">エージェント設定情報</param>
        /// <returns>エージェントの設定情報が妥当である場合はtrueを、そうでない場合はfalseを返します。</returns>
        public bool ValidateAgentConfig(AgentConfig config)
        {
            // The device ID is checked before the MAC address, so when both are empty the code is
            // CD_35.
            if (string.IsNullOrEmpty(config.DeviceId))
            {
                ExitCode = EExitCode.CD_35;
                return false;
            }

            if (string.IsNullOrEmpty(config.MacAddress))
            {
                ExitCode = EExitCode.CD_36;
                return false;
            }

            return true;
        }

        /// <summary>
        /// アップローダーの設定情報の妥当性チェックを行います。
        /// </summary>
        /// <param name="config">アップローダーの設定情報</param>
        /// <returns>アップローダーの設定情報が妥当である場合はtrueを、そうでない場合はfalseを返します。</returns>
        public bool ValidateUploaderConfig(UploaderConfig config)
        {
            // Accepts any uploader configuration without inspecting it.
            return true;
        }

        /// <summary>
        /// API呼出しの結果の妥当性チェックを行います。
        /// </summary>
        /// <param name="response">APIレスポンス結果</param>
        /// <param name="statusCode">HTTPステータスコード</param>
        /// <param name="validator">API妥当性チェック実装クラス</param>
        /// <returns>レスポンスが妥当である場合はtrueを。そうでない場合はfalseを返します。</returns>
        public bool ValidateResponse(WebApiResult response, HttpStatusCode statusCode, IWebApiValidator validator)
        {
            bool result = false;
            // A 200 or 204 response is valid only if the API's validator accepts it.
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    result = validator.ValidateOk(response, statusCode);
                    ExitCode = validator.ExitCode;
                    break;

                case HttpStatusCode.NoContent:
                    result = validator.ValidateOk(response, statusCode);
                    ExitCode = validator.ExitCode;
                    break;

                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.NotFound:
                case HttpStatusCode.MethodNotAllowed:
                case HttpStatusCode.InternalServerError:
                    // For these error statuses the validator's return value is ignored and result
                    // stays false; only the exit code the validator sets is kept.
                    validator.ValidateNg(response, statusCode);
                    ExitCode = validator.ExitCode;
                    break;
                default:
                    // Any other status, such as 403, fails with CD_159 without calling the
                    // validator.
                    ExitCode = EExitCode.CD_159;
                    break;
            }

            return result;
        }
    }
}
