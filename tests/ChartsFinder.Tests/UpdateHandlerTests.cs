/*
 * Tests UpdateHandler against a LocalServer that answers every request with the same JSON release,
 * whose name comes from LastVersionName. They check the version comparison, the parsed changelog
 * and download link, the request headers and path, and template validation.
 */
using System;
using System.Net;
using UpdateChecker;
using Xunit;

namespace ChartsFinder.Tests
{
    /// <summary>
    /// UpdateHandler contre une petite API de mises à jour servie sur 127.0.0.1.
    /// </summary>
    public class UpdateHandlerTests : IDisposable
    {
        /// <summary>
        /// The server callback reads this field at request time, so a test can change it before
        /// calling CheckNewUpdate.
        /// </summary>
        private string LastVersionName = "1.2.0";
        /// <summary>
        /// The server thread stores the last request here so tests can inspect the headers and path
        /// UpdateHandler sent.
        /// </summary>
        private HttpListenerRequest LastRequest;
        private readonly LocalServer Server;

        public UpdateHandlerTests()
        {
            Server = new LocalServer(request =>
            {
                LastRequest = request;
                return "{\"name\": \"" + LastVersionName + "\", " +
                    "\"changelog\": \"<p>Corrections &amp; nouveaut&eacute;s</p>\\n  <p>Fin</p>\", " +
                    "\"changelogEn\": \"<p>Fixes</p>\", " +
                    "\"downloadLink\": \"https://updates.example/chartsfinder-1.2.0.zip\"}";
            });
        }

        public void Dispose()
        {
            Server.Dispose();
        }

        private UpdateHandler NewHandler()
        {
            // The software name fills {0}, and the test expects it in lowercase in the path. 1.1.0
            // is the running version that is compared with the served name.
            return new UpdateHandler(Server.BaseUrl + "api/software/{0}", "ChartsFinder", "ancien", "1.1.0");
        }

        [Fact]
        public void NewerReleaseIsReportedWithItsChangelogAndLink()
        {
            UpdateHandler handler = NewHandler();
            handler.SetToken("jeton");

            // 1.2.0 is newer than 1.1.0, so an update is reported.
            Assert.True(handler.CheckNewUpdate());

            UpdateChecker.Version version = handler.GetLastVersion();
            Assert.Equal("1.2.0", version.tag);
            // The HTML changelog is expected as plain text: tags removed, entities decoded, and
            // the two paragraphs joined by the platform newline, with the JSON \n and indentation
            // gone.
            Assert.Equal("Corrections & nouveautés" + Environment.NewLine + "Fin", version.change_log);
            Assert.Equal("https://updates.example/chartsfinder-1.2.0.zip", version.url_download);
            // The token given to SetToken is sent as a Bearer Authorization header.
            Assert.Equal("Bearer jeton", LastRequest.Headers["Authorization"]);
            Assert.Equal("/api/software/chartsfinder", LastRequest.Url.AbsolutePath);
        }

        [Fact]
        public void SameReleaseIsNoUpdate()
        {
            // The served name equals the running version, so there is no update and no version
            // object.
            LastVersionName = "1.1.0";
            UpdateHandler handler = NewHandler();

            Assert.False(handler.CheckNewUpdate());
            Assert.Null(handler.GetLastVersion());
        }

        [Fact]
        public void TemplateWithAStrayBraceIsRefused()
        {
            // A stray brace after {0} must make the constructor throw with this exact message.
            var e = Assert.Throws<Exception>(() => new UpdateHandler(Server.BaseUrl + "api/software/{0}{", "ChartsFinder", "jeton", "1.1.0"));
            Assert.Equal("Le format du template n'est pas correct !", e.Message);
        }
    }
}
