/*
 * Runs the uploader end to end against StubServer on a free loopback port. Each test checks the
 * exit code and some of: the lines in the stub's output file, the values saved in uploader.xml and
 * the files left in the pool. startStub also writes the device config and an uploader.xml naming
 * only the auth host, so the first run must fetch a SAS. run adds --poolpath pool and --rseconds 0
 * to every call. Tests without a stub leave the port unlistened or use port 1 so a host is
 * unreachable, and the proxy test answers on the port with a raw TcpListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ServiceStub;
using Xunit;

namespace EventUploader.Tests
{
    /// <summary>
    /// アップロードのジョブ：stubs/ServiceStub の認証APIとIoT Hubを相手に、EventUploader.exeを実行する
    /// </summary>
    public class UploadJobTests : IDisposable
    {
        private const string DEVICE = "{\"device_id\":\"dev01\",\"mac_address\":\"00:11:22:33:44:55\"}";

        private readonly WorkFolder _work = new WorkFolder();
        /// <summary>
        /// Each test has its own port, which is taken by the stub, taken by the proxy listener or
        /// left unlistened so that connections fail.
        /// </summary>
        private readonly int _port = WorkFolder.FreePort();
        private StubServer _stub;

        private string Events => _work.File("events.jsonl");

        public void Dispose()
        {
            _stub?.Dispose();
            _work.Dispose();
        }

        private void startStub(int sasSeconds = 3600)
        {
            // The stub knows dev01 with this MAC, so the first-time hash the uploader sends
            // matches StubServer's check.
            _stub = new StubServer(_port, new Dictionary<string, string> { { "dev01", "00:11:22:33:44:55" } }, sasSeconds, Events);
            _stub.Start();
            _work.WriteConfig(DEVICE);
            _work.WriteUploaderConfig("http://127.0.0.1:" + _port);
        }

        private int run(params string[] args) => _work.Run(new[] { "--poolpath", "pool", "--rseconds", "0" }.Concat(args).ToArray());

        [Fact]
        public void FirstUpload_SendsInIdOrderSavesSasAndRenames()
        {
            startStub();
            _work.AddEvent("RE[1A].json", "{\"dev_id\":\"dev01\",\"seq\":\"1A\"}");
            _work.AddEvent("RL[2].json", "{\"dev_id\":\"dev01\",\"seq\":\"2\"}");

            // The selector hands out RL[2] before RE[1A], so the output file shows that order.
            // --type REN then renames each sent file from R to C.
            Assert.Equal(0, run("--type", "REN"));

            Assert.Equal(new[]
            {
                "{\"dev_id\":\"dev01\",\"seq\":\"2\",\"upld_name\":\"WIUPLD\",\"upld_ver\":\"1.00\"}",
                "{\"dev_id\":\"dev01\",\"seq\":\"1A\",\"upld_name\":\"WIUPLD\",\"upld_ver\":\"1.00\"}",
            }, File.ReadAllLines(Events));
            var saved = _work.ReadUploaderConfig();
            Assert.Equal("http://127.0.0.1:" + _port + "/devices/dev01/messages/events", saved.IotHubHost);
            Assert.NotEmpty(saved.Sas);
            Assert.Equal(new[] { "CE[1A].json", "CL[2].json" }, Directory.GetFiles(_work.Pool).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void SecondRun_ReusesSavedSasAndDeletesByDefault()
        {
            startStub();
            _work.AddEvent("RE[1].json", "{}");
            Assert.Equal(0, run());
            _work.AddEvent("RE[2].json", "{}");
            Assert.Equal(0, run());

            // Across the two runs the second one reuses the SAS saved in uploader.xml, so the stub
            // sees a single auth request. The default action empties the pool.
            Assert.Equal(1, _stub.AuthRequestCount);
            Assert.Equal(2, File.ReadAllLines(Events).Length);
            Assert.Empty(Directory.GetFiles(_work.Pool));
        }

        [Fact]
        public void ExpiredSas_IsRenewedAndTheFileSentAgain()
        {
            // The SAS lives 3 seconds and the sleep is 3.5, so the second send is refused with
            // 401. issueSas accepts an issued SAS as Authorization without checking its expiry, so
            // the renewal succeeds and the stub counts two auth requests.
            startStub(sasSeconds: 3);
            _work.AddEvent("RE[1].json", "{}");
            Assert.Equal(0, run());
            var expired = _work.ReadUploaderConfig().Sas;
            Thread.Sleep(3500);
            _work.AddEvent("RE[2].json", "{}");

            Assert.Equal(0, run());

            Assert.Contains("SASの再取得が完了しました。", _work.Output);
            Assert.Equal(2, _stub.AuthRequestCount);
            Assert.NotEqual(expired, _work.ReadUploaderConfig().Sas);
            Assert.Equal(2, File.ReadAllLines(Events).Length);
        }

        [Fact]
        public void WrongMacAddress_IsRefusedWith104()
        {
            startStub();
            // The stub finds dev01 but the hash of ID, this MAC and time differs, so it answers
            // 4012, which ends the run with 104 before anything reaches the hub.
            _work.WriteConfig("{\"device_id\":\"dev01\",\"mac_address\":\"66:77:88:99:aa:bb\"}");
            _work.AddEvent("RE[1].json", "{}");

            Assert.Equal(104, run());
            Assert.False(File.Exists(Events));
        }

        [Fact]
        public void AuthHostNotListening_EndsWith64AfterRetries()
        {
            // No stub is started, so nothing listens on _port. With --rcount 2 both retries are
            // logged and the run ends with 64.
            _work.WriteConfig(DEVICE);
            _work.WriteUploaderConfig("http://127.0.0.1:" + _port);
            _work.AddEvent("RE[1].json", "{}");

            Assert.Equal(64, run("--rcount", "2"));
            Assert.Contains("2/2回目の再送信", _work.Output);
        }

        [Fact]
        public void HubNotListening_EndsWith72AndKeepsTheFile()
        {
            _work.WriteConfig(DEVICE);
            // Because a SAS and hub URI are saved, no auth call is made. The send to the
            // unlistened _port fails, ending with 72 and keeping the file.
            _work.WriteUploaderConfig("http://127.0.0.1:1", "http://127.0.0.1:" + _port + "/devices/dev01/messages/events", "saved-sas");
            _work.AddEvent("RE[1].json", "{}");

            Assert.Equal(72, run());
            Assert.Single(Directory.GetFiles(_work.Pool));
        }

        [Fact]
        public void PoolFileNotJson_EndsWith192AndStays()
        {
            startStub();
            _work.AddEvent("RE[1].json", "not json");

            // A pool file that is not JSON ends the run with 192 and is neither renamed nor
            // deleted.
            Assert.Equal(192, run());
            Assert.True(File.Exists(Path.Combine(_work.Pool, "RE[1].json")));
        }

        [Fact]
        public async Task Proxy_CarriesTheRequestWithItsCredentials()
        {
            _work.WriteConfig("{\"device_id\":\"dev01\",\"mac_address\":\"00:11:22:33:44:55\",\"proxy_host\":\"127.0.0.1\"," +
                "\"proxy_port\":\"" + _port + "\",\"proxy_user\":\"puser\",\"proxy_password\":\"ppass\"}");
            // Names under .invalid never resolve, so the request can only arrive through the proxy
            // set in the config at _port with user and password.
            _work.WriteUploaderConfig("http://auth.invalid");
            _work.AddEvent("RE[1].json", "{}");
            var proxy = new TcpListener(IPAddress.Loopback, _port);
            proxy.Start();
            try
            {
                // The proxy loop runs on another task while the uploader runs on this one, and the
                // test awaits the request line and credentials it records.
                var seen = Task.Run(() => answerAsProxy(proxy));

                // 4017の応答がプロキシ経由で届く
                Assert.Equal(108, run("--rcount", "0"));
                var request = await seen;
                // Through an HTTP proxy the request line carries the absolute URI, not just the
                // path.
                Assert.Equal("GET http://auth.invalid/v1/devices/dev01/auth HTTP/1.1", request[0]);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("puser:ppass")), request[1]);
            }
            finally
            {
                proxy.Stop();
            }
        }

        /// <summary>
        /// プロキシ役：認証情報の無いリクエストには407で要求し、認証情報付きのリクエストの行と認証情報を返す
        /// </summary>
        private static string[] answerAsProxy(TcpListener proxy)
        {
            while (true)
            {
                // Each reply ends with Connection: close, so the client resends on a new
                // connection. The first request, without credentials, gets a 407 Basic challenge,
                // and the resend with Proxy-Authorization gets the 400 whose 19-byte body matches
                // Content-Length.
                using (var client = proxy.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = reader.ReadLine();
                    string credentials = null;
                    // Headers are read up to the empty line that ends them; the GET request has no
                    // body to read.
                    for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                    {
                        if (line.StartsWith("Proxy-Authorization: "))
                        {
                            credentials = line.Substring("Proxy-Authorization: ".Length);
                        }
                    }
                    var reply = Encoding.ASCII.GetBytes(credentials == null
                        ? "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                        : "HTTP/1.1 400 Bad Request\r\nContent-Type: application/json\r\nContent-Length: 19\r\nConnection: close\r\n\r\n{\"error_id\":\"4017\"}");
                    stream.Write(reply, 0, reply.Length);
                    if (credentials != null)
                    {
                        return new[] { requestLine, credentials };
                    }
                }
            }
        }
    }
}
