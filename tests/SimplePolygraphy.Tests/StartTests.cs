/*
 * Checks that the started site serves its pages and logs its start, and that the token list needs
 * the API key.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class StartTests
    {
        private readonly Site _site;

        public StartTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void PagesAnswerAndTheStartIsLogged()
        {
            var index = _site.Client.GetStringAsync("Index.aspx").Result;
            // The index page holds the user's token as a 36-char string of hex digits and dashes.
            // The second request through the same client must show the same token.
            var token = Regex.Match(index, "ccToken = \"([0-9a-f-]{36})\"").Groups[1].Value;
            Assert.NotEmpty(token);
            // The default user's token is reused, not made anew.
            Assert.Contains(token, _site.Client.GetStringAsync("Index.aspx").Result);

            var trial = _site.Client.GetAsync("TrialDemo.aspx").Result;
            // The client doesn't follow redirects, so the 302 and its Location are seen.
            Assert.Equal(HttpStatusCode.Found, trial.StatusCode);
            Assert.EndsWith("/Index.aspx", trial.Headers.Location.ToString());
            // With a referrer set, the trial page answers with its license error.
            var withReferrer = new HttpRequestMessage(HttpMethod.Get, "TrialDemo.aspx");
            withReferrer.Headers.Referrer = new System.Uri("http://example.com/");
            Assert.Contains("Invalid license key.", _site.Client.SendAsync(withReferrer).Result.Content.ReadAsStringAsync().Result);

            foreach (var page in new[] { "Editor/standalone", "Editor/iframe", "Examples/demo" })
                Assert.Contains("var bootstrapConfig = {", _site.Client.GetStringAsync(page).Result);
            // An unknown editor page is not found.
            Assert.Equal(HttpStatusCode.NotFound, _site.Client.GetAsync("Editor/unknown").Result.StatusCode);

            var logs = Directory.GetFiles(Path.Combine(_site.SiteFolder, "App_Data/logs"));
            Assert.Contains(logs, f => File.ReadAllText(f).Contains("Startup"));
        }

        [Fact]
        public void TokensNeedTheApiKey()
        {
            // The plain client sends no API key header and is refused; Send adds the key.
            Assert.Equal(HttpStatusCode.Forbidden, _site.Client.GetAsync("api/Auth/Tokens?userId=default").Result.StatusCode);

            var response = _site.Send(HttpMethod.Get, "api/Auth/Tokens?userId=default");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"Tokens\":[", response.Content.ReadAsStringAsync().Result);
        }
    }
}
