/*
 * Tests the editor's HTML pages end to end over the shared test site. The first test builds an
 * iframe query string from a design folder and JSON-valued options, then checks the page's bundle
 * links, title and custom CSS link. It then pulls the bootstrap JSON out of the page's script and
 * checks where each option lands among the surface templates and the parameters. The second test
 * checks that a bad theme or design folder gives a 400 with the page's own HTML error heading.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimplePolygraphy.Tests
{
    /// <summary>
    /// xUnit gives every class in the "Site" collection the same Site instance and does not run
    /// these classes in parallel with each other.
    /// </summary>
    [Collection("Site")]
    public class EditorPageTests
    {
        private readonly Site _site;

        public EditorPageTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void QueryStringGoesIntoTheBootstrapDataUnderTheRoutesMaster()
        {
            // The design folder that PutDesigns fills holds the back and front designs that the
            // surface assertions below expect.
            var folder = EditorInitTests.PutDesigns(_site);
            // Only the text after the first '=' is escaped, so the JSON values survive the query
            // string. For example grid={"e":true,"sx":10} becomes
            // grid=%7B%22e%22%3Atrue%2C%22sx%22%3A10%7D, with the key and '=' left as they are.
            var query = string.Join("&", new[]
            {
                "designFolder=" + folder, "mockup=cover", "safetyLines=[{\"n\":\"bleed\",\"m\":5,\"c\":\"#ff0000\"}]",
                "foldingLines=[{\"iv\":true,\"m\":\"50%\"}]", "spines=[{\"w\":10,\"fc\":\"#00ff00\"}]", "grid={\"e\":true,\"sx\":10}",
                "rulers={\"e\":true,\"u\":\"cm\"}", "colorPickerPalette=[[\"#f00\",\"#0f0\"]]", "userInfo={\"name\":\"Ann\"}",
                "theme=MDLight", "lang=de", "header=Card", "customStyle=blue", "userId=ann", "iframeApi=true"
            }.Select(p => p.Substring(0, p.IndexOf('=') + 1) + Uri.EscapeDataString(p.Substring(p.IndexOf('=') + 1))));
            var page = _site.Client.GetStringAsync("Editor/iframe?" + query).Result;

            Assert.Contains("/Resources/Bundles/SPEditor/iframePageStyles", page);
            Assert.Contains("/Resources/Bundles/SPEditor/MDLight_styles", page);
            Assert.Contains("/Resources/Bundles/SPEditor/MDLight_scripts", page);
            Assert.Contains("<title>Card</title>", page);
            Assert.Contains("href=\"/Configuration/customCss/blue.css\"", page);
            // The regex captures the text between "var bootstrapConfig = " and ", appUrl = ".
            // Since '.' does not match a newline, that object must sit on one line of the page.
            var bootstrap = JObject.Parse(Regex.Match(page, "var bootstrapConfig = (.*), appUrl = ").Groups[1].Value);
            Assert.False((bool) bootstrap["useApp"]);
            // The parameters value is a JSON string inside the bootstrap JSON, so it is parsed a
            // second time.
            var parameters = JObject.Parse((string) bootstrap["parameters"]);
            var surfaces = parameters["surfaceTemplates"];
            // The surfaces come back in back-then-front order, which the next assertions depend on
            // when they index surfaces[1].
            Assert.Equal(new[] { folder + "/back", folder + "/front" }, surfaces.Select(s => (string) s["DesignFilename"]));
            // The mockup lands only on the first surface; the second has null.
            Assert.Equal(new[] { "cover", null }, surfaces.Select(s => (string) s["MockupFileNameDown"]));
            // The safety line reaches every surface, and its colour #ff0000 comes out with an r
            // channel of 255.
            Assert.All(surfaces, s => Assert.Equal(255, (int) s["SafetyLines"][0]["Color"]["r"]));
            Assert.Equal("50%", (string) surfaces[1]["FoldingLines"][0]["Margin"]);
            Assert.Equal(255, (int) surfaces[1]["Spines"][0]["FillColor"]["g"]);
            Assert.Equal(10, (float) parameters["Grid"]["Sx"]);
            Assert.Equal("cm", (string) parameters["Rulers"]["u"]);
            Assert.Equal("#0f0", (string) parameters["ColorPickerPalette"][0][1]);
            Assert.Equal("Ann", (string) parameters["UserInfo"]["name"]);
            // UserId, Lang and Theme are read in that order and compared to the query's values in
            // one assertion.
            Assert.Equal(new[] { "ann", "de", "MDLight" }, new[] { "UserId", "Lang", "Theme" }.Select(k => (string) parameters[k]));

            // The standalone route links the standalone styles, while the parameterized iframe
            // route links the same iframe styles as the plain iframe page.
            Assert.Contains("/Resources/Bundles/SPEditor/standalonePageStyles", _site.Client.GetStringAsync("Editor/standalone?design=a").Result);
            Assert.Contains("/Resources/Bundles/SPEditor/iframePageStyles", _site.Client.GetStringAsync("Editor/parameterizediframe?design=a").Result);
        }

        [Fact]
        public void AWrongParameterGivesThePagesError()
        {
            // An unknown theme is refused with 400 before any page is rendered; the body starts
            // with the error heading.
            var theme = _site.Client.GetAsync("Editor/standalone?theme=NoSuch").Result;
            Assert.Equal(HttpStatusCode.BadRequest, theme.StatusCode);
            Assert.StartsWith("<h1>Theme directory not found!</h1>", theme.Content.ReadAsStringAsync().Result);

            var folder = _site.Client.GetAsync("Editor/iframe?designFolder=NoSuch").Result;
            Assert.Equal(HttpStatusCode.BadRequest, folder.StatusCode);
            // The body is trimmed first, so trailing whitespace after the heading does not break
            // the EndsWith check.
            Assert.EndsWith("designs/NoSuch not found</h1>", folder.Content.ReadAsStringAsync().Result.Trim());
        }
    }
}
