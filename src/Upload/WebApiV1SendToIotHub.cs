/*
 * Sends one JSON file to the IoT hub API. SendFile stores the path and calls the inherited
 * Request. RequestApi sets the timeout and the authorization header, builds the message from the
 * file, posts it with retries, passes the raw response to an optional handler, and then parses the
 * body. The two GetDummy overrides read a status code string and a content file path from a
 * dynamic JSON object.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Codeplex.Data;
using EventUploader.Config;
using EventUploader.Const;
using EventUploader.Core;
using EventUploader.Exceptions;
using EventUploader.Utils;

namespace EventUploader.Upload
{
    /// <summary>
    /// v1/SendToIotHub呼出し機能クラス
    /// </summary>
    public class WebApiV1SendToIotHub : WebApiRequester<WebApiResultEmpty>
    {
        /// <summary>
        /// SendFile sets this and RequestApi reads it, so it must hold a path before the request
        /// runs.
        /// </summary>
        public string SendFilePath { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="uri">リクエスト送信先URI</param>
        /// <param name="authorization">認証情報</param>
        public WebApiV1SendToIotHub(string uri, string authorization) : base(uri)
        {
            Authorization = authorization;
        }

        /// <summary>
        /// http通信を行いファイルをJsonメッセージにして送る
        /// </summary>
        /// <param name="sendFilePath">送信対象とするJsonファイルパス</param>
        /// <returns>成功したならWebApiResult 失敗した場合はnull</returns>
        public WebApiResultEmpty SendFile(string sendFilePath)
        {
            SendFilePath = sendFilePath;

            return Request();
        }

        protected override WebApiResultEmpty RequestApi(Action<HttpResponseMessageWrapper> responseHandler)
        {
            var hostname = HostnameWithScheme;
            _HttpClient.Timeout = Timeout;
            // The header value is the authorization string given to the constructor.
            _HttpClient.AddRequestHeader(RequestHeaderConst.AUTHORIZATION, Authorization);

            // jsonファイルをjsonメッセージに変換
            var builder = new JsonMessageBuilder(SendFilePath);
            // Building the message can throw JsonFileException before any network call, and that
            // failure is not retried.
            var jsonStr = builder.ToJsonMessage();

            // IotHubに対してリクエスト（送信失敗時はリトライ処理を行う）
            var retryCount = 0;
            while (true)
            {
                try
                {
                    // Cleared before each attempt so that a failed try never leaves a stale
                    // response from an earlier one.
                    RequestResult = null;
                    var task = _HttpClient.RequestPost(hostname, jsonStr);
                    // Reading Result blocks until the post completes. A failure inside the task
                    // surfaces as AggregateException, the only type caught here, so any other
                    // exception leaves the loop at once.
                    RequestResult = task.Result;
                    break;
                }
                catch (AggregateException ex)
                {
                    SimpleLog.Instance.Error("IotHub送信APIへのリクエスト中にエラーが発生しました。");
                    SimpleLog.Instance.Write(ex);
                }

                // The first post is not counted. With RetryCount 3 there are up to four posts
                // before the CD_72 exception, and with 0 a single failure throws.
                if (retryCount >= RetryCount)
                {
                    SimpleLog.Instance.Error("IotHub送信APIへのリクエストがリトライオーバーしました。");
                    throw new UploaderException(EExitCode.CD_72);
                }
                retryCount++;
                SimpleLog.Instance.Info("{0}/{1}回目の再送信まで{2}秒待機します。", retryCount, RetryCount, RetryInterval);
                // RetryInterval is in seconds, so a value of 5 gives a 5000 ms pause.
                Thread.Sleep(RetryInterval * 1000);
                SimpleLog.Instance.Info("再送信を開始します。");
            }

            // ハンドラ処理を適用
            if (responseHandler != null)
            {
                responseHandler.Invoke(RequestResult);
            }

            // レスポンスを処理
            WebApiResultEmpty result;
            try
            {
                // Empty content parses to null, and that null is returned as the result.
                result = WebApiResultEmpty.Parse(RequestResult.Content);
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                SimpleLog.Instance.Error("IotHub送信APIからのレスポンスの解析に失敗しました。ステータスコード=[{0}], レスポンス=[{1}]", RequestResult.StatusCode, RequestResult.Content);
                SimpleLog.Instance.Write(ex);
                // A body that cannot be parsed becomes an HttpResponseException that carries the
                // response status code.
                throw new HttpResponseException(EExitCode.CD_159, RequestResult.StatusCode);
            }

            // ログに出力
            var uploaderConfig = ContextHolder.Instance.Context.UploaderConfig;
            if (uploaderConfig != null && uploaderConfig.IsDebug)
            {
                SimpleLog.Instance.Info("json file sent. dev_id: {0}", builder.Debug_dev_id);
            }

            return result;
        }
        
        protected override HttpStatusCode GetDummyStatusCode(dynamic json)
        {
            return (HttpStatusCode)int.Parse(json.V1SendToIotHubStatusCode);
        }

        protected override string GetDummyContent(dynamic json)
        {
            return File.ReadAllText(json.V1SendToIotHubContentFile);
        }
    }
}
