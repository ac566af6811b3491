/*
 * Tests the EditorInit API, which turns a product definition, a list of saved states or a legacy
 * query string into an editor state. PutDesigns copies a PSD and an IDML design into the site for
 * it to read. Items flattens the answer into item names per surface, through print areas and
 * containers, so whole designs compare at once. The tests cover inline and legacy requests, a
 * state saved through FinishProductDesign and loaded again, demo mode's session-based user, and
 * the messages for missing input.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class EditorInitTests
    {
        /// <summary>
        /// Expected item names of the PSD and IDML designs, in the order Items returns them.
        /// </summary>
        private static readonly string[] PsdItems = { "Paper", "Picture", "Decor/Dot", "Name", "Slogan", "Stamp" };
        private static readonly string[] IdmlItems = { "Title", "Photo", "Logo" };
        /// <summary>
        /// Two surfaces: the PSD design on the front and the IDML design on the back.
        /// </summary>
        private const string TwoSurfaces = "\"surfaces\":[{\"printAreas\":[{\"designFile\":\"EditorTests/front\"}]},{\"printAreas\":[{\"designFile\":\"EditorTests/back\"}]}]";
        private readonly Site _site;

        public EditorInitTests(Site site)
        {
            _site = site;
        }

        /// <summary>Puts a PSD (front) and an IDML (back) design into the site's design folder EditorTests.</summary>
        internal static string PutDesigns(Site site)
        {
            var folder = Directory.CreateDirectory(Path.Combine(site.SiteFolder, "ProductTemplates/designs/EditorTests")).FullName;
            // The designs come from the core library's test data, found relative to the site
            // folder.
            var data = Path.Combine(site.SiteFolder, "../../../tests/CustomersCanvas.Core.Tests/TestData");
            File.Copy(Path.Combine(data, "template.psd"), Path.Combine(folder, "front.psd"), true);
            File.Copy(Path.Combine(data, "template.idml"), Path.Combine(folder, "back.idml"), true);
            return "EditorTests";
        }

        private JToken Post(string url, string body)
        {
            return JToken.Parse(_site.Send(HttpMethod.Post, url, Site.JsonBody(body)).Content.ReadAsStringAsync().Result);
        }

        private static string[][] Items(JToken answer)
        {
            return answer["state"]["Product"]["surfaces"].Select(s => s["printAreas"].SelectMany(p => p["containers"])
                .SelectMany(c => c["items"]).Select(i => (string) i["name"]).ToArray()).ToArray();
        }

        [Fact]
        public void TwoDesignsOfTwoSurfacesEachBecomeProducts()
        {
            PutDesigns(_site);
            // Only German has a translation, so the "Hallo" checked below shows that
            // defaultLanguage de was applied.
            File.WriteAllText(Path.Combine(_site.SiteFolder, "Configuration/translations.json"), "{\"en\":{},\"de\":{\"Hello\":\"Hallo\"}}");
            // The logo file has no extension, to match a URL that names no format. Its SVG content
            // should come back as a vector image.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_site.SiteFolder, "PublicGalleryFolder/EditorTests")).FullName, "logo"), TestFiles.Svg);

            // The iframe API's product definition, with colours, the config from the API, user info (a web image whose URL
            // names no format) and thumbnails; asked twice, so that the second product comes from the product cache.
            var request = "{\"userId\":\"ann\",\"userInfo\":{\"name\":\"Ann\",\"logo\":\"" + _site.Client.BaseAddress + "api/Gallery/Public/Files/EditorTests/logo\"}," +
                "\"configFromApi\":{\"defaultLanguage\":\"de\"}," +
                "\"maxThumbnailWidth\":40,\"maxThumbnailHeight\":40,\"productDefinition\":{\"defaultSafetyLines\":[{\"name\":\"bleed\",\"margin\":5,\"color\":\"rgb(255,0,0)\"}]," +
                "\"surfaces\":[{\"printAreas\":[{\"designFile\":\"EditorTests/front\",\"containers\":[{\"name\":\"Gold\",\"previewColor\":\"#ffd700\"}]}]}," +
                "{\"printAreas\":[{\"designFile\":\"EditorTests/back\"}]}]}}";
            Post("api/EditorInit", request);
            // The first call fills the product cache, and only the second answer is checked.
            var inline = Post("api/EditorInit", request);
            Assert.Equal("ann", (string) inline["userId"]);
            Assert.Equal(new[] { PsdItems, IdmlItems }, Items(inline));
            var printArea = inline["state"]["Product"]["surfaces"][0]["printAreas"][0];
            // rgb(255,0,0) gives red 255. #ffd700 gives green 0xd7 = 215 below.
            Assert.Equal(255, (int) printArea["safetyLines"].Single()["color"]["r"]);
            Assert.Equal(215, (int) printArea["containers"].Single(c => (string) c["name"] == "Gold")["previewColor"]["g"]);
            Assert.Equal("Ann", (string) inline["state"]["UiConfig"]["UserInfo"]["name"]);
            Assert.True((bool) inline["state"]["UiConfig"]["UserInfo"]["logo"]["IsVector"]);
            Assert.Equal("Hallo", (string) inline["translations"]["Hello"]);
            // One thumbnail URL per surface.
            Assert.Equal(2, inline["surfaceThumbnailUrls"].Count());

            // The legacy form: the editor page's query string.
            var legacy = Post("api/EditorInit", "{\"queryString\":\"designFolder=EditorTests&lang=de&safetyLines=[{\\\"m\\\":2,\\\"c\\\":\\\"#0000ff\\\"}]\"}");
            // Taken from the whole design folder, the surfaces come IDML first, then PSD: the
            // reverse of the inline request.
            Assert.Equal(new[] { IdmlItems, PsdItems }, Items(legacy));
            var safetyLine = legacy["state"]["Product"]["surfaces"][1]["printAreas"][0]["safetyLines"][0];
            // #0000ff gives blue 255.
            Assert.Equal(255, (int) safetyLine["color"]["b"]);
            // The margin goes through QueryParameters' own JSON (capitalised keys) and back.
            Assert.Equal(new[] { 2f, 2f, 2f, 2f }, new[] { "left", "top", "right", "bottom" }.Select(side => (float) safetyLine["margin"][side]));
            Assert.Equal("de", (string) legacy["state"]["UiConfig"]["DefaultLanguage"]);
        }

        [Fact]
        public void AStateSavedAtTheFinishComesBack()
        {
            PutDesigns(_site);
            var state = Post("api/EditorInit", "{\"userId\":\"bea\",\"productDefinition\":{" + TwoSurfaces + "}}")["state"];
            // Removing the back surface before finishing lets the reloaded state be told apart
            // from a fresh one, since it holds only the PSD surface.
            state["Product"]["surfaces"][1].Remove();
            var stateId = (string) Post("api/Rendering/FinishProductDesign", new JObject { ["userId"] = "bea", ["state"] = state }.ToString())["stateId"];

            var loaded = Post("api/EditorInit", "{\"userId\":\"bea\",\"states\":[\"" + stateId + "\"]}");
            Assert.Equal(stateId, (string) loaded["stateId"]);
            Assert.Equal(new[] { PsdItems }, Items(loaded));
            // The legacy stateId query parameter loads the same state.
            Assert.Equal(new[] { PsdItems }, Items(Post("api/EditorInit", "{\"queryString\":\"userId=bea&stateId=" + stateId + "\"}")));
        }

        [Fact]
        public void InDemoModeACallWithAVisitsSessionCookieWorksAsThatVisitsUser()
        {
            PutDesigns(_site);
            _site.Restart(config => Site.SetAppSettings(config, "DemoModeEnabled", "true"));
            try
            {
                var handler = new HttpClientHandler();
                var visitor = new HttpClient(handler) { BaseAddress = _site.Client.BaseAddress };
                visitor.GetAsync("Index.aspx").Wait();
                // A demo user is named demo_ plus the session id from the cookie.
                var user = "demo_" + handler.CookieContainer.GetCookies(visitor.BaseAddress)["ASP.NET_SessionId"].Value;
                string UserId(HttpClient client) => (string) JToken.Parse(_site.Send(HttpMethod.Post, "api/EditorInit",
                    Site.JsonBody("{\"productDefinition\":{" + TwoSurfaces + "}}"), client: client).Content.ReadAsStringAsync().Result)["userId"];

                Assert.Equal(user, UserId(visitor));
                // A client without the cookie is given some other user.
                Assert.NotEqual(user, UserId(new HttpClient { BaseAddress = visitor.BaseAddress }));
            }
            finally
            {
                // Restarting without a change brings back the original settings, so demo mode does
                // not reach later tests.
                _site.Restart();
            }
        }

        [Fact]
        public void WhatIsMissingIsNamed()
        {
            PutDesigns(_site);
            // Errors come back as an array, and the first entry's message is read.
            string Error(string body) => (string) Post("api/EditorInit", body)[0]["message"];

            Assert.Equal("Design EditorTests/none not found", Error("{\"productDefinition\":{\"surfaces\":[{\"printAreas\":[{\"designFile\":\"EditorTests/none\"}]}]}}"));
            Assert.Equal("The specified state file cannot be found.", Error("{\"userId\":\"bea\",\"states\":[\"none\"]}"));
            Assert.Equal("ProductDefinition or States is required.", Error("{\"userId\":\"bea\"}"));
        }
    }
}
