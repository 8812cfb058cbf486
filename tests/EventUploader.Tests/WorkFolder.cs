/*
 * Creates a throwaway temp folder holding the uploader's config files and an event pool, runs the
 * built executable under mono inside it, and deletes the folder on dispose. Tests write config.ini
 * and uploader.xml, drop event files into the pool, call Run, and then check Output, the exit code
 * or the reread uploader.xml.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EventUploader.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EventUploader.Tests
{
    /// <summary>
    /// 一時的な作業フォルダ（config.ini, uploader.xml, pool）と、そこでのEventUploader.exeの実行
    /// </summary>
    internal sealed class WorkFolder : IDisposable
    {
        public string Root { get; }
        public string Pool { get; }

        /// <summary>直前の実行でコンソールに出力された内容</summary>
        public string Output { get; private set; }

        public WorkFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each instance gets its own
            // folder name.
            Root = Path.Combine(Path.GetTempPath(), "uploader-" + Guid.NewGuid().ToString("N"));
            Pool = Path.Combine(Root, "pool");
            // This also creates Root, because CreateDirectory builds every missing parent.
            Directory.CreateDirectory(Pool);
        }

        public string File(string name) => Path.Combine(Root, name);

        /// <summary>
        /// config.ini holds the JSON as Base64 of its UTF-8 bytes, not as plain text.
        /// </summary>
        public void WriteConfig(string json) =>
            System.IO.File.WriteAllText(File("config.ini"), Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));

        public void WriteUploaderConfig(string authHost, string iotHubHost = "", string sas = "") =>
            new UploaderConfig { AuthHost = authHost, IotHubHost = iotHubHost, Sas = sas }.Save(File("uploader.xml"));

        public UploaderConfig ReadUploaderConfig() => UploaderConfig.Load(File("uploader.xml"));

        public void AddEvent(string name, string json) => System.IO.File.WriteAllText(Path.Combine(Pool, name), json);

        /// <summary>
        /// EventUploader.exeをmonoで別プロセスとして実行し、終了コードを返す
        /// </summary>
        public int Run(params string[] args)
        {
            var exe = typeof(Program).Assembly.Location;
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all makes Mono tolerate case and separator differences in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Stdout is read to the end before waiting, so the child cannot stall on a full
                // pipe.
                Output = process.StandardOutput.ReadToEnd();
                // 120000 ms is two minutes; on timeout the assertion fails the test.
                Assert.True(process.WaitForExit(120000), "EventUploader did not end");
                return process.ExitCode;
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port, which is read back and released for
            // the test to reuse.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => Directory.Delete(Root, true);
    }
}
