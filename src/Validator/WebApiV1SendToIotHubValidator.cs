/*
 * Judges IoT hub send responses. Every response passed to ValidateOk passes without its body being
 * read. ValidateNg always fails, with CD_160 for 401 and CD_161 for any other status.
 */
using System.Net;
using EventUploader.Const;
using EventUploader.Upload;
using EventUploader.Utils;

namespace EventUploader.Validator
{
    /// <summary>
    /// v1/SendToIotHub呼出しに対するレスポンスの妥当性チェック機能クラス
    /// </summary>
    public class WebApiV1SendToIotHubValidator : IWebApiValidator
    {
        public EExitCode ExitCode { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WebApiV1SendToIotHubValidator()
        {
            ExitCode = EExitCode.CD_0;
        }

        public bool ValidateOk(WebApiResult response, HttpStatusCode statusCode)
        {
            // 正常終了時はチェック不要
            return true;
        }

        public bool ValidateNg(WebApiResult response, HttpStatusCode statusCode)
        {

            // 401の場合、トークンエラーと判断し、戻り値を変える（リトライ処理を入れるため）
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                // When called from ValidatorImpl, this method is reached for 400, 401, 404, 405
                // and 500. Only 401 is logged as a warning rather than an error.
                SimpleLog.Instance.Warn("JSONファイル送信時に認証エラーが発生しました。StatusCode=[{0}]", statusCode);
                ExitCode = EExitCode.CD_160;
            }
            else
            {
                SimpleLog.Instance.Error("JSONファイル送信時にその他のエラーが発生しました。StatusCode=[{0}]", statusCode);
                ExitCode = EExitCode.CD_161;
            }

            return false;
        }
    }
}
