/*
 * Checks the configuration classes and ContextFactory. AgentConfig saves only in debug mode and
 * reads its values back. UploaderConfig writes the auth host as plain text and the SAS
 * base64-encoded, and reads both back. Saving UploaderConfig into a missing folder throws
 * ConfigFileException with CD_40. ContextFactory fills in option defaults and gives an empty
 * UploaderConfig when the file is missing, but null when the file is malformed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EventUploader.Config;
using EventUploader.Const;
using EventUploader.Core;
using EventUploader.Exceptions;
using Xunit;

namespace EventUploader.Tests
{
    public class ConfigTests : IDisposable
    {
        private readonly WorkFolder _work = new WorkFolder();

        public void Dispose() => _work.Dispose();

        [Fact]
        public void AgentConfig_SavesOnlyInDebugModeAndLoadsBack()
        {
            var path = _work.File("config.ini");
            var config = new AgentConfig { DeviceId = "dev01", MacAddress = "aa", ProxyHost = "proxy", ProxyPortStr = "x" };
            // IsDebug is still false here, so Save throws instead of writing.
            Assert.Throws<NotImplementedException>(() => config.Save(path));

            config.IsDebug = true;
            config.Save(path);
            var loaded = AgentConfig.Load(path);

            Assert.Equal("dev01", loaded.DeviceId);
            Assert.Equal("aa", loaded.MacAddress);
            Assert.Equal("proxy", loaded.ProxyHost);
            // ProxyPortStr "x" is not a number, and the loaded ProxyPort is 80.
            Assert.Equal(80, loaded.ProxyPort);
        }

        [Fact]
        public void UploaderConfig_SavesHubAndSasAsBase64AndLoadsBack()
        {
            var path = _work.File("uploader.xml");
            new UploaderConfig { AuthHost = "http://auth", IotHubHost = "http://hub/events", Sas = "sig=1" }.Save(path);

            var xml = File.ReadAllText(path);
            Assert.Contains("<auth_host>http://auth</auth_host>", xml);
            Assert.Contains("<shared_access_signature>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("sig=1")) + "</shared_access_signature>", xml);
            var loaded = UploaderConfig.Load(path);
            Assert.Equal("http://hub/events", loaded.IotHubHost);
            Assert.Equal("sig=1", loaded.Sas);
            Assert.Equal("http://auth", loaded.AuthHost);
        }

        [Fact]
        public void UploaderConfig_SaveFailureEndsWith40()
        {
            var e = Assert.Throws<ConfigFileException>(() => new UploaderConfig().Save(_work.File("missing/uploader.xml")));
            Assert.Equal(EExitCode.CD_40, e.ExitCode);
        }

        [Fact]
        public void Context_TakesDefaultsAndAnEmptyUploaderConfigOnlyWhenTheFileIsMissing()
        {
            new AgentConfig { DeviceId = "dev01", MacAddress = "aa", IsDebug = true }.Save(_work.File("config.ini"));
            var factory = new ContextFactory
            {
                Parameters = new Dictionary<string, object>
                {
                    { "--poolpath", _work.Pool },
                    { "--configpath", _work.File("config.ini") },
                    { TestingConst.UPLOADERCONFIGPATH, _work.File("uploader.xml") },
                }
            };

            // With no --rcount, --rseconds or --type options, the context takes 1 retry, a
            // 60-second interval and the DEL action. uploader.xml does not exist yet, so the
            // context gets an empty-SAS config that still carries the file name to save to.
            var context = factory.CreateContext();
            Assert.Equal(1, context.SendRetryCount);
            Assert.Equal(60, context.SendRetryInterval);
            Assert.Equal("DEL", context.ActionType);
            Assert.Equal(_work.File("uploader.xml"), context.UploaderConfig.Filename);
            Assert.Equal(string.Empty, context.UploaderConfig.Sas);

            // A malformed file gives null rather than the empty config used for a missing file.
            File.WriteAllText(_work.File("uploader.xml"), "<broken");
            Assert.Null(factory.CreateContext().UploaderConfig);
        }
    }
}
