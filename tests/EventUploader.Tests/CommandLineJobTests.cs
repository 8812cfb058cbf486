/*
 * Runs the uploader through a WorkFolder and checks exit codes and console output for runs that
 * reach no server. These cover help, bad options, bad config files, an empty pool and silent mode.
 * In debug mode, files named in uploader.xml supply the status code and body of both APIs. xUnit
 * builds a new instance for each test and calls Dispose afterwards, so every test has its own
 * WorkFolder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using EventUploader.Utils;
using Xunit;

namespace EventUploader.Tests
{
    /// <summary>
    /// サーバーを必要としないジョブ：ヘルプ、引数と設定ファイルのチェック、空のプール、デバッグモード
    /// </summary>
    public class CommandLineJobTests : IDisposable
    {
        private const string DEVICE = "{\"device_id\":\"dev01\",\"mac_address\":\"00:11:22:33:44:55\"}";

        private readonly WorkFolder _work = new WorkFolder();

        public void Dispose() => _work.Dispose();

        [Fact]
        public void NoArguments_PrintsHelp()
        {
            Assert.Equal(0, _work.Run());
            Assert.Contains("タイトル：EventUploader", _work.Output);
            Assert.Contains("Ver 1.00", _work.Output);
            Assert.Contains("Copyright", _work.Output);
            Assert.Contains("--configpath", _work.Output);
        }

        [Fact]
        public void Info_PrintsHelpBeforeReadingConfig()
        {
            // config.iniが無くても、--infoは設定を読まずに終了する
            Assert.Equal(0, _work.Run("--info", "--poolpath", "pool", "--type", "REN"));
            Assert.Contains("Ver 1.00", _work.Output);
            // Because no config.ini exists, any message naming it would mean the config was read
            // before the help ended the run.
            Assert.DoesNotContain("config.ini", _work.Output);
        }

        [Fact]
        public void Help_ThenDispose_DoesNotThrow()
        {
            // 単一起動チェックの前に終わった実行でもDisposeできる
            var uploader = new global::EventUploader.EventUploader();
            // With no arguments Execute only prints help, so Dispose runs on an object that never
            // reached the single-instance check.
            uploader.Execute();
            uploader.Dispose();
        }

        [Fact]
        public void SecondStartCheck_SeesTheFirstStillRunning()
        {
            // The first call returns false and a later call in the same process returns true, so
            // the first call leaves behind whatever marks an instance as running.
            Assert.False(SingleInstanceUtil.IsExistsProcess());
            Assert.True(SingleInstanceUtil.IsExistsProcess());
        }

        [Theory]
        [InlineData(16, "--poolpath pool --rcount x")]
        [InlineData(17, "--poolpath pool --rseconds x")]
        [InlineData(18, "--poolpath pool --type MOVE")]
        [InlineData(19, "--poolpath nowhere")]
        [InlineData(19, "--type REN")]
        [InlineData(20, "--poolpath pool --configpath missing.ini")]
        public void BadOption_EndsWithItsExitCode(int exitCode, string args)
        {
            // A valid config is written so that only the option under test can fail. Both a pool
            // path that does not exist and a missing --poolpath end with 19, and a --configpath
            // naming a missing file ends with 20.
            _work.WriteConfig(DEVICE);
            Assert.Equal(exitCode, _work.Run(args));
        }

        [Theory]
        [InlineData(32, null)]
        [InlineData(33, "!not base64!")]
        [InlineData(34, "bm90IGpzb24=")]
        [InlineData(35, "eyJtYWNfYWRkcmVzcyI6ImFhIn0=")]
        [InlineData(36, "eyJkZXZpY2VfaWQiOiJkZXYwMSJ9")]
        public void BadConfig_EndsWithItsExitCode(int exitCode, string configText)
        {
            // A null case leaves config.ini absent, which ends with 32, while the other cases
            // write its text as given.
            if (configText != null)
            {
                File.WriteAllText(_work.File("config.ini"), configText);
            }
            Assert.Equal(exitCode, _work.Run("--poolpath", "pool"));
        }

        [Fact]
        public void LogLevelAll_WritesErrors()
        {
            // SimpleLog.Instance is shared by every test, so the listener and switch level are
            // restored in finally even if the assertion fails.
            var trace = SimpleLog.Instance.TraceHandler;
            var level = trace.Switch.Level;
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            trace.Listeners.Add(listener);
            try
            {
                trace.Switch.Level = SourceLevels.All;
                SimpleLog.Instance.Error("初期化処理に失敗しました。");
                Assert.Contains("[ERROR] 初期化処理に失敗しました。", writer.ToString());
            }
            finally
            {
                trace.Listeners.Remove(listener);
                trace.Switch.Level = level;
            }
        }

        [Fact]
        public void EmptyPool_WarnsAndEndsWith1()
        {
            _work.WriteConfig(DEVICE);
            // Port 1 has no listener, yet the run still ends with 1 and a warning. The pool holds
            // only a CE file and a .txt file, which the selector skips, so no request is made.
            _work.WriteUploaderConfig("http://127.0.0.1:1", "http://127.0.0.1:1/devices/dev01/messages/events", "saved-sas");
            _work.AddEvent("CE[1].json", "{}");
            _work.AddEvent("RE[1].txt", "{}");

            Assert.Equal(1, _work.Run("--poolpath", "pool"));
            Assert.Contains("[WARN] 送信対象ファイルが存在しません。", _work.Output);
        }

        [Fact]
        public void MessageHide_PrintsNothing()
        {
            _work.WriteConfig(DEVICE);
            _work.WriteUploaderConfig("http://127.0.0.1:1", "http://127.0.0.1:1/devices/dev01/messages/events", "saved-sas");

            // --messagehide silences every line, including the empty-pool warning the previous
            // test sees, while the exit code stays 1.
            Assert.Equal(1, _work.Run("--poolpath", "pool", "--messagehide"));
            Assert.Equal(string.Empty, _work.Output);
        }

        /// <summary>
        /// デバッグモード：uploader.xmlのDummyFileNameのJSONが各APIのステータスと応答ファイルを与える
        /// </summary>
        private void writeDebugReplies(string authStatus, string authReply)
        {
            _work.WriteConfig(DEVICE);
            File.WriteAllText(_work.File("auth.json"), authReply);
            File.WriteAllText(_work.File("empty.json"), string.Empty);
            // dummy.json maps each API to a status code and a reply file, and the send API gets
            // 204 with an empty body.
            File.WriteAllText(_work.File("dummy.json"), "{\"V1AuthStatusCode\":\"" + authStatus + "\",\"V1AuthContentFile\":\"auth.json\"," +
                "\"V1SendToIotHubStatusCode\":\"204\",\"V1SendToIotHubContentFile\":\"empty.json\"}");
            File.WriteAllText(_work.File("uploader.xml"),
                "<UploaderConfig><IsDebugStr>true</IsDebugStr><DummyFileName>dummy.json</DummyFileName></UploaderConfig>");
            _work.AddEvent("RE[1].json", "{\"dev_id\":\"dev01\"}");
        }

        [Fact]
        public void DebugMode_SavesSasAndDeletesSentFile()
        {
            writeDebugReplies("200", "{\"event_notification\":{\"request_uri\":\"https://hub.example/devices/dev01/messages/events\"," +
                "\"request_headers\":{\"Authorization\":\"SharedAccessSignature sig=abc\"}}}");

            // --rseconds 0 sets the retry interval to zero instead of the default 60.
            Assert.Equal(0, _work.Run("--poolpath", "pool", "--rseconds", "0"));

            var saved = File.ReadAllText(_work.File("uploader.xml"));
            // uploader.xml stores the SAS and the hub URI base64-encoded, and the pool ends empty
            // because the default action deletes the sent file.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("SharedAccessSignature sig=abc")), saved);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("https://hub.example/devices/dev01/messages/events")), saved);
            Assert.Empty(Directory.GetFiles(_work.Pool));
        }

        [Fact]
        public void DebugMode_AuthErrorIdGivesItsExitCode()
        {
            writeDebugReplies("400", "{\"error_id\":\"4016\"}");

            // A 400 reply carrying error_id 4016 maps to exit code 107, and the event file stays
            // in the pool for a later run.
            Assert.Equal(107, _work.Run("--poolpath", "pool", "--rseconds", "0"));
            Assert.Single(Directory.GetFiles(_work.Pool));
        }
    }
}
