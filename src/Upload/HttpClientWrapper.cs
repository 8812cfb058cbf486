/*
 * Wraps HttpClient so callers send GET or POST requests through one path and get back only the
 * status code and body text. RequestPost and RequestGet each build a Requester delegate that
 * creates a fresh HttpClient, applies Timeout and every registered header, and passes it to
 * Request. Request stores the delegate in RequestHandler, and RequestAsync wraps the text as UTF-8
 * content with the JSON media type before invoking it. In debug mode Request skips all of this and
 * returns the dummy response instead.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EventUploader.Upload
{
    /// <summary>
    /// HttpClientのラップクラス
    /// </summary>
    public class HttpClientWrapper
    {
        /// <summary>
        /// HTTPリクエスト時のデフォルトタイムアウト値
        /// </summary>
        public const int DEFAULT_TIMEOUT = 30;

        /// <summary>
        /// HTTPリクエスト時のデフォルトのMIMEタイプ
        /// </summary>
        public const string DEFAULT_MIME_TYPE = @"application/json";

        /// <summary>
        /// HTTPリクエスト時のタイムアウト値
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// HTTPリクエスト時のヘッダ情報
        /// </summary>
        protected Dictionary<string, string> _RequestHeaders;

        /// <summary>
        /// HTTPプロキシの接続情報
        /// </summary>
        public ProxyConfig ProxyConfigParameter { get; set; }

        /// <summary>
        /// リクエスト時に呼び出される関数
        /// </summary>
        protected Requester RequestHandler { get; set; }

        /// <summary>
        /// When true, Request sends nothing and returns ResponseDummy, or an empty 200 response.
        /// </summary>
        public bool IsDebug { get; set; }

        /// <summary>
        /// The same instance is returned on every debug request, so changing it after creation
        /// changes all later results.
        /// </summary>
        public HttpResponseMessageWrapper ResponseDummy { get; set; }

        /// <summary>
        /// ラップしたrequestUrlにリクエストを送る為のデリゲート
        /// </summary>
        /// <param name="uri">リクエスト先のURI</param>
        /// <param name="content">リクエスト先に送信するコンテンツ</param>
        /// <returns>リクエスト結果</returns>
        public delegate Task<HttpResponseMessage> Requester(string uri, HttpContent content);

        /// <summary>
        /// 初期化
        /// </summary>
        public HttpClientWrapper()
        {
            // Seconds: the request delegates turn it into TimeSpan(0, 0, Timeout), so 30 gives a
            // 30-second limit.
            this.Timeout = DEFAULT_TIMEOUT;
            this._RequestHeaders = new Dictionary<string, string>();
        }

        /// <summary>
        /// リクエストに指定するヘッダ情報の登録
        /// </summary>
        /// <param name="key">キー名</param>
        /// <param name="value">値</param>
        /// <returns>登録結果　true.成功　false.失敗</returns>
        public bool AddRequestHeader(string key, string value)
        {
            bool ret = false;
            // The first value for a key wins: AddRequestHeader("Authorization", "a") and then
            // ("Authorization", "b") returns false and keeps "a"; there is no way to replace or
            // remove a header.
            if (this._RequestHeaders.ContainsKey(key) == false)
            {
                this._RequestHeaders.Add(key, value);
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// HTTPリクエスト実行メソッド
        /// </summary>
        /// <param name="requestUri">リクエストを送るURI</param>
        /// <param name="json">リクエストに含むJSON文字列</param>
        /// <param name="requestHandler">リクエスト方法</param>
        /// <returns>リクエスト結果</returns>
        public Task<HttpResponseMessageWrapper> Request(string requestUri, string json, Requester requestHandler)
        {
            // Checked before RequestHandler is stored, so the debug path never creates an
            // HttpClient.
            if (this.IsDebug)
            {
                return Task.Run(() => this.createDebugResponse());
            }

            this.RequestHandler = requestHandler;
            return this.RequestAsync(requestUri, json);
        }

        /// <summary>
        /// HTTPリクエストのPost処理
        /// </summary>
        /// <param name="requestUri">リクエストを送るURI</param>
        /// <param name="json">リクエストに含むJSON文字列</param>
        /// <returns>リクエスト結果</returns>
        public Task<HttpResponseMessageWrapper> RequestPost(string requestUri, string json)
        {
            Requester postRequest = (uri, content) =>
            {
                // A new client per request means each call sees the current Timeout, proxy and
                // header set.
                var client = this.createHttpClient();
                client.Timeout = new TimeSpan(0, 0, this.Timeout);

                foreach (var pair in this._RequestHeaders)
                {
                    // Headers are added without format validation, so values such as a SAS in
                    // Authorization are not rejected; a header that still cannot be added is
                    // skipped silently.
                    client.DefaultRequestHeaders.TryAddWithoutValidation(pair.Key, pair.Value);
                }

                // The content is the UTF-8 JSON StringContent built by RequestAsync.
                return client.PostAsync(uri, content);
            };

            return this.Request(requestUri, json, postRequest);

        }

        /// <summary>
        /// HTTPリクエストのGet処理
        /// </summary>
        /// <param name="requestUri">リクエストを送るURI</param>
        /// <returns>リクエスト結果</returns>
        public Task<HttpResponseMessageWrapper> RequestGet(string requestUri)
        {
            Requester getRequest = (uri, content) =>
            {
                var client = this.createHttpClient();
                client.Timeout = new TimeSpan(0, 0, this.Timeout);

                foreach (var pair in this._RequestHeaders)
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation(pair.Key, pair.Value);
                }

                // GET ignores the content argument; RequestGet passes String.Empty, so
                // RequestAsync builds an empty body that is never sent.
                return client.GetAsync(uri);
            };

            return this.Request(requestUri, String.Empty, getRequest);

        }


        /// <summary>
        /// HttpClientインスタンス生成処理（プロキシ対応）
        /// </summary>
        /// <returns>生成結果のHttpClientインスタンス</returns>
        private HttpClient createHttpClient()
        {
            HttpClient ret = null;
            // Without proxy settings the default handler is used; credentials are attached to the
            // proxy only when User is non-empty.
            if (this.ProxyConfigParameter == null)
            {
                ret = new HttpClient();
            }
            else
            {
                // プロキシ有効の場合
                HttpClientHandler handler = new HttpClientHandler();
                handler.Proxy = new System.Net.WebProxy(this.ProxyConfigParameter.Host, this.ProxyConfigParameter.Port);

                if (!string.IsNullOrEmpty(this.ProxyConfigParameter.User))
                {
                    handler.Proxy.Credentials = new System.Net.NetworkCredential(this.ProxyConfigParameter.User, this.ProxyConfigParameter.Password);
                }

                ret = new HttpClient(handler);
            }

            return ret;
        }

        /// <summary>
        /// HTTPリクエストのGet処理
        /// </summary>
        /// <param name="requestUri">リクエスト先のHTTPURI</param>
        /// <param name="json">リクエスト時に送信するJSON文字列</param>
        /// <returns>HTTPリクエスト結果</returns>
        private Task<HttpResponseMessageWrapper> RequestAsync(string requestUri, string json)
        {
            // Every request, POST or GET, goes through here with the application/json media type.
            return RequestAsync(requestUri, json, DEFAULT_MIME_TYPE);
        }

        /// <summary>
        /// HTTPリクエスト処理
        /// </summary>
        /// <param name="requestUri">リクエスト先のHTTPURI</param>
        /// <param name="text">リクエスト時に送信する文字列</param>
        /// <param name="mediaType"></param>
        /// <returns>HTTPリクエスト結果</returns>
        private async Task<HttpResponseMessageWrapper> RequestAsync(string requestUri, string text, string mediaType)
        {
            var content = new StringContent(text, Encoding.UTF8, mediaType);

            // Connection errors and timeouts surface as exceptions from the awaited task rather
            // than as a status code.
            var responseMessage = await this.RequestHandler(requestUri, content);
            // Every status, including 4xx and 5xx, comes back as a normal result; judging it is
            // left to the caller.
            var response = new HttpResponseMessageWrapper()
            {
                StatusCode = responseMessage.StatusCode,
                Content = responseMessage.Content.ReadAsStringAsync().Result
            };

            return response;
        }

        /// <summary>
        /// Debug用のレスポンスを作成する
        /// </summary>
        /// <returns></returns>
        private HttpResponseMessageWrapper createDebugResponse()
        {
            if (this.ResponseDummy != null)
            {
                return this.ResponseDummy;
            }
            else
            {
                // The body {} lets a caller that parses JSON get an empty object instead of
                // failing on an empty string.
                return new HttpResponseMessageWrapper()
                {
                    StatusCode = System.Net.HttpStatusCode.OK,
                    Content = @"{}"
                };
            }
        }

    }


    /// <summary>
    /// Result of every request: only the status code and the body text, without headers.
    /// </summary>
    public class HttpResponseMessageWrapper
    {

        /// <summary>
        /// ステータスコード
        /// </summary>
        public System.Net.HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// レスポンスの文字列
        /// </summary>
        public string Content { get; set; }


    }
}
