/*
 * Checks ArgParser.Parse. Option names are lower-cased and surrounding double quotes are stripped.
 * A name followed directly by another name maps to an empty string, and a token that follows no
 * name is dropped. A missing, negative or too-large number for --rcount or --rseconds throws
 * CommandLineException carrying CD_16 or CD_17.
 */
using System.Collections.Generic;
using EventUploader.Const;
using EventUploader.Core;
using EventUploader.Exceptions;
using Xunit;

namespace EventUploader.Tests
{
    public class ArgParserTests
    {
        [Fact]
        public void Parse_LowersNamesStripsQuotesAndSkipsUnknownTokens()
        {
            var result = ArgParser.Parse(new[] { "\"--RCount\"", "\"3\"", "stray", "--MessageHide", "--type", "REN" });

            Assert.Equal(new Dictionary<string, object> { { "--rcount", "3" }, { "--messagehide", "" }, { "--type", "REN" } }, result);
        }

        [Theory]
        [InlineData(EExitCode.CD_16, "--rcount")]
        [InlineData(EExitCode.CD_16, "--rcount -1")]
        [InlineData(EExitCode.CD_17, "--rseconds 99999999999")]
        public void Parse_RejectsAMissingNegativeOrOverflowingNumber(EExitCode exitCode, string args)
        {
            // 99999999999 is larger than Int32.MaxValue (2147483647).
            var e = Assert.Throws<CommandLineException>(() => ArgParser.Parse(args.Split(' ')));
            Assert.Equal(exitCode, e.ExitCode);
        }
    }
}
