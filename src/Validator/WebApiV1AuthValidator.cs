/*
 * Judges auth API responses for ValidatorImpl. On success it requires the event notification and
 * its request headers to be present. On error it maps the response's error ID to an exit code
 * through a fixed table and falls back to CD_159. Both paths report through ExitCode, which starts
 * at CD_0.
 */
using System.Collections.Generic;
using System.Net;
using EventUploader.Const;
using EventUploader.Upload;
using EventUploader.Utils;

namespace EventUploader.Validator
{
    /// <summary>
    /// v1/Auth呼出しに対するレスポンスの妥当性チェック機能クラス
    /// </summary>
    public class WebApiV1AuthValidator : IWebApiValidator
    {
        public EExitCode ExitCode { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WebApiV1AuthValidator()
        {
            // Stays CD_0 when ValidateOk passes, because that path writes ExitCode only on
            // failure.
            ExitCode = EExitCode.CD_0;
        }

        public bool ValidateOk(WebApiResult response, HttpStatusCode statusCode)
        {
            // The caller must pass a WebApiV1AuthResult; any other WebApiResult subtype makes this
            // cast throw InvalidCastException.
            var result = (WebApiV1AuthResult)response;
            // Only presence is checked, so an empty request_uri or Authorization value still
            // passes.
            if(result.EventNotification == null || result.EventNotification.RequestHeaders == null)
            {
                ExitCode = EExitCode.CD_159;
                return false; //返却されたレスポンスが期待の値でない場合はNG
            }
            return true;
        }

        public bool ValidateNg(WebApiResult response, HttpStatusCode statusCode)
        {
            if (string.IsNullOrEmpty(response.ErrorId))
            {
                // エラーIDがない場合は、レスポンスが受け取れなかったと判断する
                // コマンドラインで-rが指定されていない場合にこのエラーになる
                ExitCode = EExitCode.CD_159;
            }
            else if (_ErrorIdDictionary.ContainsKey(response.ErrorId))
            {
                // For example, the key ErrorId.ERRORID_4012 maps to CD_104. The lookup uses the
                // dictionary's default comparison, which is exact and case-sensitive.
                ExitCode = _ErrorIdDictionary[response.ErrorId];
            }
            else
            {
                // 区分表にないエラーIDだった場合はその他エラー
                ExitCode = EExitCode.CD_159;
            }
            // Logged for every outcome, including unknown or missing IDs, before returning false.
            SimpleLog.Instance.Error("SASキー発行時にエラーが発生しました。StatusCode=[{0}], error_id=[{1}]", statusCode, response.ErrorId);
            return false;
        }
        /// <summary>
        /// Keys are the error ID strings from ErrorId. An ID not listed here falls back to CD_159
        /// in ValidateNg.
        /// </summary>
        private static readonly Dictionary<string, EExitCode> _ErrorIdDictionary = new Dictionary<string, EExitCode>()
        {
            { ErrorId.ERRORID_4000, EExitCode.CD_96 }//レスポンス：400、API提供側エラーID：4000
            , { ErrorId.ERRORID_4001, EExitCode.CD_97 }//レスポンス：400、API提供側エラーID：4001
            , { ErrorId.ERRORID_4002, EExitCode.CD_98 }//レスポンス：400、API提供側エラーID：4002
            , { ErrorId.ERRORID_4004, EExitCode.CD_99 }//レスポンス：400、API提供側エラーID：4004
            , { ErrorId.ERRORID_4012, EExitCode.CD_104 }//レスポンス：400、API提供側エラーID：4012
            , { ErrorId.ERRORID_4014, EExitCode.CD_105 }//レスポンス：400、API提供側エラーID：4014
            , { ErrorId.ERRORID_4015, EExitCode.CD_106 }//レスポンス：400、API提供側エラーID：4015
            , { ErrorId.ERRORID_4016, EExitCode.CD_107 }//レスポンス：400、API提供側エラーID：4016
            , { ErrorId.ERRORID_4017, EExitCode.CD_108 }//レスポンス：400、API提供側エラーID：4017
            , { ErrorId.ERRORID_404, EExitCode.CD_112 }//レスポンス：404、API提供側エラーID：404
            , { ErrorId.ERRORID_405, EExitCode.CD_120 }//レスポンス：405、API提供側エラーID：405
            , { ErrorId.ERRORID_5000, EExitCode.CD_128 }//レスポンス：500、API提供側エラーID：5000
            , { ErrorId.ERRORID_5001, EExitCode.CD_129 }//レスポンス：500、API提供側エラーID：5001
            , { ErrorId.ERRORID_5002, EExitCode.CD_130 }//レスポンス：500、API提供側エラーID：5002
        };
    }
}
