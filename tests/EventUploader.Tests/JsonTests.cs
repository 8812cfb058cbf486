/*
 * Checks JsonMessageBuilder and JsonFileSelector. The builder overwrites upld_name with WIUPLD and
 * appends upld_ver after the existing keys, whose order is kept. It writes escaped slashes as
 * plain ones and exposes dev_id. The selector hands out one matching pool file per SearchNext call
 * until it returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EventUploader.Upload;
using EventUploader.Utils;
using Xunit;

namespace EventUploader.Tests
{
    public class JsonTests : IDisposable
    {
        private readonly WorkFolder _work = new WorkFolder();

        public void Dispose() => _work.Dispose();

        [Fact]
        public void MessageBuilder_SetsUploaderNameAndVersionAndUnescapesSlashes()
        {
            var path = Path.Combine(_work.Pool, "RE[1].json");
            File.WriteAllText(path, "{\"dev_id\":\"dev01\",\"url\":\"http:\\/\\/a\\/b\",\"upld_name\":\"old\",\"n\":1}");
            var builder = new JsonMessageBuilder(path);

            Assert.Equal("{\"dev_id\":\"dev01\",\"url\":\"http://a/b\",\"upld_name\":\"WIUPLD\",\"n\":1,\"upld_ver\":\"1.00\"}", builder.ToJsonMessage());
            Assert.Equal("dev01", builder.Debug_dev_id);
        }

        [Fact]
        public void Selector_HandsOutOnlyMatchingFilesInIdOrder()
        {
            foreach (var name in new[] { "RE[1A].json", "RL[2].json", "RE[2].json", "RE[10].json",
                "RE[1a].json", "RX[1].json", "RE[123456789].json", "CE[3].json", "RE[3].txt" })
            {
                File.WriteAllText(Path.Combine(_work.Pool, name), "{}");
            }

            var selector = new JsonFileSelector(_work.Pool);
            var order = new List<string>();
            while (selector.SearchNext())
            {
                order.Add(Path.GetFileName(selector.CurrentTargetPath));
            }

            // Four of the nine files pass. The selector leaves out lower-case 1a, the nine-digit
            // id, the RX and CE prefixes and the .txt extension. Numeric ids come in number order,
            // with 2 before 10, and 1A follows them. RE[2] comes before RL[2].
            Assert.Equal(new[] { "RE[2].json", "RL[2].json", "RE[10].json", "RE[1A].json" }, order);
        }
    }
}
