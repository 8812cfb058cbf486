/*
 * Checks parts of the upload path without running it. ValidatorImpl, paired with the auth or send
 * validator, turns a status code and parsed body into pass or fail plus an exit code. RenameAction
 * derives the renamed path, ProxyConfig's text omits the password, and AuthorizationCreator builds
 * the first-time auth header.
 */
using System.Net;
using EventUploader.Const;
using EventUploader.Upload;
using EventUploader.Validator;
using Xunit;

namespace EventUploader.Tests
{
    public class UploadRuleTests
    {
        [Theory]
        [InlineData(HttpStatusCode.OK, "{\"event_notification\":{\"request_uri\":\"u\",\"request_headers\":{\"Authorization\":\"s\"}}}", true, EExitCode.CD_0)]
        [InlineData(HttpStatusCode.OK, "{}", false, EExitCode.CD_159)]
        [InlineData(HttpStatusCode.InternalServerError, "{\"error_id\":\"5001\"}", false, EExitCode.CD_129)]
        [InlineData(HttpStatusCode.NotFound, "{\"error_id\":\"9999\"}", false, EExitCode.CD_159)]
        [InlineData(HttpStatusCode.BadRequest, "{}", false, EExitCode.CD_159)]
        [InlineData(HttpStatusCode.Forbidden, "{\"error_id\":\"4001\"}", false, EExitCode.CD_159)]
        public void AuthResponse_GivesItsExitCode(HttpStatusCode statusCode, string json, bool valid, EExitCode exitCode)
        {
            // Per the cases, a 200 with event_notification passes with CD_0. A 200 lacking it
            // fails with CD_159, as do a missing error_id, the unlisted 9999 and 4001 under 403,
            // while 5001 under 500 gives CD_129.
            var validator = new ValidatorImpl();

            Assert.Equal(valid, validator.ValidateResponse(WebApiV1AuthResult.Parse(json), statusCode, new WebApiV1AuthValidator()));
            Assert.Equal(exitCode, validator.ExitCode);
        }

        [Theory]
        [InlineData(HttpStatusCode.NoContent, true, EExitCode.CD_0)]
        [InlineData(HttpStatusCode.Unauthorized, false, EExitCode.CD_160)]
        [InlineData(HttpStatusCode.InternalServerError, false, EExitCode.CD_161)]
        public void SendResponse_GivesItsExitCode(HttpStatusCode statusCode, bool valid, EExitCode exitCode)
        {
            // The send validator passes only 204 here; 401 gives CD_160 and 500 gives CD_161.
            var validator = new ValidatorImpl();

            Assert.Equal(valid, validator.ValidateResponse(WebApiResultEmpty.Parse(string.Empty), statusCode, new WebApiV1SendToIotHubValidator()));
            Assert.Equal(exitCode, validator.ExitCode);
        }

        [Theory]
        [InlineData("pool/RE[1A].json", "pool/CE[1A].json")]
        [InlineData("pool/CE[1A].json", "pool/CE[1A].json")]
        [InlineData("", "")]
        public void RenameAction_ReplacesOnlyALeadingR(string sentFilePath, string destFilePath)
        {
            // Only an R starting the file name becomes C, so a CE path and an empty path come back
            // unchanged.
            Assert.Equal(destFilePath, new RenameAction { SentFilePath = sentFilePath }.DestFilePath);
        }

        [Fact]
        public void ProxyConfig_DoesNotShowThePassword()
        {
            // The user shows in brackets, but the password text does not appear.
            var text = new ProxyConfig { Host = "proxy", Port = 8080, User = "pu", Password = "secretpw" }.ToString();

            Assert.Contains("[pu]", text);
            Assert.DoesNotContain("secretpw", text);
        }

        /// <summary>
        /// Inputs are lower-cased before hashing, as the upper-case arguments show, and "&amp;se="
        /// plus the time follows the hex hash. This is the form StubServer's FIRST_AUTHORIZATION
        /// pattern accepts.
        /// </summary>
        [Fact]
        public void Authorization_IsTheSha256OfLowerCasedIdMacAndTime()
        {
            // printf 'dev01-aa:bb:cc:dd:ee:ff-1700000000' | sha256sum
            Assert.Equal("363b0c8e6bc871d7caeb6fa2ec08e0e3c3835a3892763adf3cb5273d0dbbed70&se=1700000000",
                AuthorizationCreator.Create("DEV01", "AA:BB:CC:DD:EE:FF", "1700000000"));
        }
    }
}
