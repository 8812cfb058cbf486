// スタブ：SAS発行API（認証API）とIoT Hubの代替サーバー。
// 本物のサーバーはここでは利用できないため、アップローダーが呼び出す2つのAPIだけを
// 127.0.0.1 上の HttpListener で実装している。
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace ServiceStub
{
    /// <summary>
    /// 代替サーバーの起動クラス
    /// </summary>
    public class Program
    {
        /// <summary>
        /// 起動引数: --port N, --device ID=MAC (複数可), --sas-seconds N, --out FILE
        /// </summary>
        public static void Main(string[] args)
        {
            var port = 8080;
            var sasSeconds = 3600;
            var outFile = "events.jsonl";
            var devices = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--device":
                        var pair = args[i + 1].Split(new[] { '=' }, 2);
                        devices[pair[0]] = pair[1];
                        break;
                    case "--sas-seconds":
                        sasSeconds = int.Parse(args[i + 1]);
                        break;
                    case "--out":
                        outFile = args[i + 1];
                        break;
                }
            }

            using (var server = new StubServer(port, devices, sasSeconds, outFile))
            {
                server.Start();
                Console.WriteLine("http://127.0.0.1:{0}/ で待ち受けています。受信したイベント: {1}", port, outFile);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// SAS発行APIとIoT Hubのイベント受信を行うサーバー
    /// </summary>
    public class StubServer : IDisposable
    {
        private static readonly Regex AUTH_PATH = new Regex(@"^/v1/devices/([^/]+)/auth$");
        private static readonly Regex EVENTS_PATH = new Regex(@"^/devices/([^/]+)/messages/events$");
        private static readonly Regex FIRST_AUTHORIZATION = new Regex(@"^([0-9a-f]{64})&se=([0-9]+)$");

        private readonly HttpListener _listener = new HttpListener();
        private readonly int _port;
        private readonly IDictionary<string, string> _devices;
        private readonly int _sasSeconds;
        private readonly string _outFile;

        /// <summary>
        /// 発行済みSASと、その機器IDおよび有効期限
        /// </summary>
        private readonly Dictionary<string, Tuple<string, DateTime>> _issued = new Dictionary<string, Tuple<string, DateTime>>();

        /// <summary>
        /// 受け付けたSAS発行リクエストの件数
        /// </summary>
        public int AuthRequestCount { get; private set; }

        public StubServer(int port, IDictionary<string, string> devices, int sasSeconds, string outFile)
        {
            _port = port;
            _devices = devices;
            _sasSeconds = sasSeconds;
            _outFile = outFile;
        }

        public void Start()
        {
            // The server listens over plain HTTP on the loopback address, while the real IoT Hub
            // accepts only HTTPS.
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", _port));
            _listener.Start();
            new Thread(listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // 停止された
                    return;
                }

                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                var authorization = context.Request.Headers["Authorization"];
                var auth = AUTH_PATH.Match(path);
                var events = EVENTS_PATH.Match(path);
                lock (_issued)
                {
                    if (context.Request.HttpMethod == "GET" && auth.Success)
                    {
                        this.issueSas(context.Response, auth.Groups[1].Value, authorization);
                    }
                    else if (context.Request.HttpMethod == "POST" && events.Success)
                    {
                        this.receiveEvent(context, events.Groups[1].Value, authorization);
                    }
                    else
                    {
                        reply(context.Response, HttpStatusCode.NotFound, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// SAS発行API: 初回は機器ID・MACアドレス・UNIX時刻のハッシュ、再取得は発行済みのSASで認証する
        /// </summary>
        private void issueSas(HttpListenerResponse response, string deviceId, string authorization)
        {
            this.AuthRequestCount++;

            string macAddress;
            Tuple<string, DateTime> issued;
            var first = FIRST_AUTHORIZATION.Match(authorization ?? string.Empty);
            string errorId = null;
            if (string.IsNullOrEmpty(authorization))
            {
                errorId = "4014";
            }
            else if (!_devices.TryGetValue(deviceId, out macAddress))
            {
                errorId = "4016";
            }
            else if (first.Success)
            {
                if (hash(string.Format("{0}-{1}-{2}", deviceId, macAddress, first.Groups[2].Value).ToLower()) != first.Groups[1].Value)
                {
                    errorId = "4012";
                }
            }
            else if (!_issued.TryGetValue(authorization, out issued) || issued.Item1 != deviceId)
            {
                errorId = "4015";
            }

            if (errorId != null)
            {
                reply(response, HttpStatusCode.BadRequest, "{\"error_id\":\"" + errorId + "\"}");
                return;
            }

            var random = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(random);
            }
            var expiry = DateTime.UtcNow.AddSeconds(_sasSeconds);
            // The sig part is 32 random bytes in hex, and the server checks it only by finding the
            // whole string in _issued. A real IoT Hub SAS carries an HMAC-SHA256 signature that
            // the hub verifies against the device key.
            var sas = string.Format("SharedAccessSignature sr=127.0.0.1:{0}/devices/{1}&sig={2}&se={3}",
                _port, deviceId, BitConverter.ToString(random).Replace("-", ""), (long)(expiry - new DateTime(1970, 1, 1)).TotalSeconds);
            _issued[sas] = Tuple.Create(deviceId, expiry);

            reply(response, HttpStatusCode.OK, string.Format(
                "{{\"event_notification\":{{\"request_uri\":\"http://127.0.0.1:{0}/devices/{1}/messages/events\",\"request_headers\":{{\"Authorization\":\"{2}\"}}}}}}",
                _port, deviceId, sas));
        }

        /// <summary>
        /// IoT Hub: 有効なSASで送られたJSONを出力ファイルに1行ずつ追記する
        /// </summary>
        private void receiveEvent(HttpListenerContext context, string deviceId, string authorization)
        {
            Tuple<string, DateTime> issued;
            if (authorization == null || !_issued.TryGetValue(authorization, out issued)
                || issued.Item1 != deviceId || issued.Item2 < DateTime.UtcNow)
            {
                reply(context.Response, HttpStatusCode.Unauthorized, string.Empty);
                return;
            }

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            try
            {
                using (var json = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body), XmlDictionaryReaderQuotas.Max))
                {
                    XElement.Load(json);
                }
            }
            catch (XmlException)
            {
                reply(context.Response, HttpStatusCode.BadRequest, string.Empty);
                return;
            }

            // JSONの文字列中の改行はエスケープされているため、改行を除くと1行になる
            var line = body.Replace("\r", string.Empty).Replace("\n", string.Empty);
            File.AppendAllText(_outFile, line + "\n");
            Console.WriteLine(line);
            reply(context.Response, HttpStatusCode.NoContent, string.Empty);
        }

        private static string hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }

        private static void reply(HttpListenerResponse response, HttpStatusCode statusCode, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = (int)statusCode;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
