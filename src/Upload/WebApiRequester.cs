/*
 * Defines a base for calls to a web API and one GET call built on it. The constructor resolves the
 * HTTP client, timeout, retry settings and proxy from the global context. The public Request
 * applies the proxy when a host is set and then hands control to RequestApi in the subclass. In
 * debug mode, a JSON file can replace the real client with a dummy that returns a fixed status and
 * body, and each subclass may choose its own fields in that file. WebApiV1Auth builds the URI,
 * sets the authorization header, retries failed sends, and parses the body into a result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using Codeplex.Data;
using EventUploader.Config;
using EventUploader.Const;
using EventUploader.Core;
using EventUploader.Exceptions;

namespace EventUploader.Upload
{
    /// <summary>
    /// T is the parsed result type that each subclass's RequestApi returns.
    /// </summary>
    public abstract class WebApiRequester<T>
    {
        private const string DEFAULT_SCHEME = "https://";

        private string _Hostname { get; set; }
        protected string HostnameWithScheme
        {
            get
            {
                var hostname = _Hostname;
                hostname = hostname.TrimEnd('/');

                if (!isEnableScheme(_Hostname))
                {
                    hostname = hostname.Insert(0, DEFAULT_SCHEME);
                }

                return hostname;
            }
        }
        private static readonly List<string> SCHEMES = new List<string> { "http://", "https://" };

        protected HttpClientWrapper _HttpClient { get; set; }

        public int Timeout { get; set; }

        public int RetryCount { get; set; }

        /// <summary>
        /// Given in seconds; the retry loop multiplies it by 1000 for Thread.Sleep.
        /// </summary>
        public int RetryInterval { get; set; }

        public ProxyConfig ProxyConfigParameter { get; set; }

        /// <summary>
        /// When left empty, WebApiV1Auth fills it on the first request, and later requests on the
        /// same instance reuse that value.
        /// </summary>
        public string Authorization { get; set; }

        /// <summary>
        /// Holds the raw response from the most recent successful send, for callers that need more
        /// than the parsed result.
        /// </summary>
        public HttpResponseMessageWrapper RequestResult { get; protected set; }

        protected WebApiRequester(string hostname)
        {
            _Hostname = hostname;
            // Called before the context null check below, so CreateHttpClient reads the context on
            // its own.
            _HttpClient = CreateHttpClient();

            Timeout = Properties.Settings.Default.HttpTimeout;

            var context = ContextHolder.Instance.Context;
            if (context == null)
            {
                throw new SystemException("コンテキストが初期化されていません。");
            }
            RetryCount = context.SendRetryCount;
            RetryInterval = context.SendRetryInterval;
            if (context.AgentConfig != null)
            {
                var agentConfig = context.AgentConfig;
                ProxyConfigParameter = new ProxyConfig
                    {
                        Host = agentConfig.ProxyHost,
                        Port = agentConfig.ProxyPort,
                        User = agentConfig.ProxyUser,
                        Password = agentConfig.ProxyPassword
                    };
            }
            else
            {
                // An empty config leaves Host empty, so Request skips the proxy.
                ProxyConfigParameter = new ProxyConfig();
            }
        }

        public T Request()
        {
            return Request(null);
        }

        public T Request(Action<HttpResponseMessageWrapper> responseHandler)
        {
            // The proxy is copied onto the client only when a host is configured; otherwise the
            // client keeps its own setting.
            if (!string.IsNullOrEmpty(ProxyConfigParameter.Host))
            {
                _HttpClient.ProxyConfigParameter = ProxyConfigParameter;
                Utils.SimpleLog.Instance.Info("Proxy設定を使用します。");
            }

            return RequestApi(responseHandler);
        }

        /// <summary>
        /// Subclasses send the request here, pass the raw response to the handler if one is given,
        /// and return the parsed result.
        /// </summary>
        protected abstract T RequestApi(Action<HttpResponseMessageWrapper> responseHandler);

        private bool isEnableScheme(string hostname)
        {
            var isEnable = true;
            // Find returns null when no scheme in SCHEMES is a prefix, and IsNullOrEmpty turns
            // that into false.
            if (string.IsNullOrEmpty(SCHEMES.Find(s => hostname.StartsWith(s))))
            {
                isEnable = false;
            }

            return isEnable;
        }

        /// <summary>
        /// Write-only, and replaces the client set up by the constructor.
        /// </summary>
        public HttpClientWrapper DummyHttpClient
        {
            set { _HttpClient = value; }
        }

        /// <summary>
        /// The dummy is used only when UploaderConfig exists, IsDebug is on and DummyFileName
        /// exists. Any failure while building it is logged, and the real HttpClientWrapper is
        /// returned instead.
        /// </summary>
        protected virtual HttpClientWrapper CreateHttpClient()
        {
            var config = ContextHolder.Instance.Context.UploaderConfig;
            if (config != null && config.IsDebug && File.Exists(config.DummyFileName))
            {
                try
                {
                    var json = DynamicJson.Parse(File.ReadAllText(config.DummyFileName));
                    var content = string.Empty;
                    // When the subclass's own field is missing or unreadable, the default field is
                    // used; an error in the default then goes to the outer catch.
                    try
                    {
                        content = GetDummyContent(json);
                    }
                    catch (Exception)
                    {
                        content = GetDefaultDummyContent(json);
                    }
                    var statusCode = HttpStatusCode.OK;
                    try
                    {
                        statusCode = GetDummyStatusCode(json);
                    }
                    catch (Exception)
                    {
                        statusCode = GetDefaultDummyStatusCode(json);
                    }

                    Utils.SimpleLog.Instance.Info("ダミーHTTPクライアントを有効にします。");
                    return DummyHttpClientFactory.Create(statusCode, content);
                }
                catch (Exception e)
                {
                    Utils.SimpleLog.Instance.Write(e);
                }
            }
            return new HttpClientWrapper();
        }

        protected virtual HttpStatusCode GetDummyStatusCode(dynamic json)
        {
            return GetDefaultDummyStatusCode(json);
        }

        protected HttpStatusCode GetDefaultDummyStatusCode(dynamic json)
        {
            // The JSON value is parsed as an int string and cast, so "404" gives NotFound.
            return (HttpStatusCode)int.Parse(json.DefaultStatusCode);
        }

        protected virtual string GetDummyContent(dynamic json)
        {
            return GetDefaultDummyContent(json);
        }

        protected string GetDefaultDummyContent(dynamic json)
        {
            // The JSON holds a path to a file, not the response body itself.
            return File.ReadAllText(json.DefaultContentFile);
        }
    }

    public class WebApiV1Auth : WebApiRequester<WebApiV1AuthResult>
    {
        private const string URI_FORMAT = "{0}/v1/devices/{1}/auth";

        public string DeviceId { get; set; }
        public string MacAddress { get; set; }

        public WebApiV1Auth(string hostname, string deviceId, string macAddress) : base(hostname)
        {
            DeviceId = deviceId;
            MacAddress = macAddress;
        }

        protected override WebApiV1AuthResult RequestApi(Action<HttpResponseMessageWrapper> responseHandler)
        {
            var requestUri = string.Format(URI_FORMAT, HostnameWithScheme, DeviceId);
            // Timeout and the header are set once before the loop, and every attempt reuses them.
            _HttpClient.Timeout = Timeout;

            if (string.IsNullOrEmpty(Authorization))
            {
                Authorization = createFirstAuthorization();
            }
            _HttpClient.AddRequestHeader(RequestHeaderConst.AUTHORIZATION, Authorization);

            // Only an AggregateException from the task triggers a retry. With RetryCount = 2 there
            // are up to three sends and two sleeps, and then UploaderException is thrown.
            var count = 0;
            while (true)
            {
                try
                {
                    // Cleared so that a failed attempt does not leave an earlier response in
                    // place.
                    RequestResult = null;
                    var task = _HttpClient.RequestGet(requestUri);
                    RequestResult = task.Result;
                    break;
                }
                catch (AggregateException e)
                {
                    Utils.SimpleLog.Instance.Error("SASキー発行サーバーへのリクエスト中にエラーが発生しました。");
                    Utils.SimpleLog.Instance.Write(e);
                }

                if (count >= RetryCount)
                {
                    Utils.SimpleLog.Instance.Error("SASキー発行サーバーへのリクエストがリトライオーバーしました。");
                    throw new UploaderException(EExitCode.CD_64);
                }
                else
                {
                    count++;
                    Utils.SimpleLog.Instance.Info("{0}/{1}回目の再送信まで{2}秒待機します。", count, RetryCount, RetryInterval);
                    Thread.Sleep(RetryInterval * 1000);
                    Utils.SimpleLog.Instance.Info("再送信を開始します。");
                }
            }

            WebApiV1AuthResult result = null;

            // The handler sees the response before parsing and no matter what status code came
            // back.
            if (responseHandler != null)
            {
                responseHandler.Invoke(RequestResult);
            }

            try
            {
                result = WebApiV1AuthResult.Parse(RequestResult.Content);
            }
            catch (SerializationException e)
            {
                Utils.SimpleLog.Instance.Error("SASキー発行サーバーからのレスポンスの解析に失敗しました。ステータスコード=[{0}], レスポンス=[{1}]", RequestResult.StatusCode, RequestResult.Content);
                Utils.SimpleLog.Instance.Write(e);
                throw new HttpResponseException(EExitCode.CD_159, RequestResult.StatusCode);
            }

            return result;
        }

        private string createFirstAuthorization()
        {
            return AuthorizationCreator.Create(DeviceId, MacAddress);
        }

        /// <summary>
        /// Reads this API's own fields in the dummy JSON; if one is missing, the base falls back to
        /// the default fields.
        /// </summary>
        protected override HttpStatusCode GetDummyStatusCode(dynamic json)
        {
            return (HttpStatusCode)int.Parse(json.V1AuthStatusCode);
        }

        protected override string GetDummyContent(dynamic json)
        {
            return File.ReadAllText(json.V1AuthContentFile);
        }
    }
}
