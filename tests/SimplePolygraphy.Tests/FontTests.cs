/*
 * Tests font previews and the rich text editor's font endpoints through the shared site. The
 * preview test writes a renamed copy of DejaVu Sans into the site's font folder. It shows the
 * preview fails until UpdateLocalFonts is posted, then checks the PNG's size and ink and that a
 * repeat request is served from the file cache. In a finally block it removes the font and
 * refreshes the list again. The other tests post font requests through the Fonts helper and check
 * the @font-face CSS, the font file download and the refusal of unknown fonts.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class FontTests
    {
        /// <summary>
        /// The system DejaVu fonts are read from this fixed path, so the tests need them installed
        /// there.
        /// </summary>
        private const string DejaVu = "/usr/share/fonts/truetype/dejavu/";
        private readonly Site _site;

        public FontTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void AFontAddedToTheFolderIsPreviewedAfterUpdateLocalFontsAndThePreviewIsCached()
        {
            const string preview = "api/FontPreview?fontPsName=TestVuSans&fontSize=20&previewText=Hello&scale=2";
            var fontFile = Path.Combine(_site.SiteFolder, "App_Data/Fonts/TestVuSans.ttf");
            var fileCache = Path.Combine(_site.SiteFolder, "App_Data/FileCache");
            // Before the font file exists, the preview fails with a 500 and the exception name in
            // its text.
            var unknown = _site.Client.GetAsync(preview).Result;
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
            Assert.Equal("Sorry, System.ArgumentException error occurred on load font: TestVuSans.", unknown.Content.ReadAsStringAsync().Result);

            // A font of its own: DejaVu Sans renamed to TestVu Sans (PostScript name TestVuSans) in its name table.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            // Latin-1 maps each byte to exactly one char and back, so string replacement edits the
            // binary without corrupting other bytes. The second Replace catches the name stored
            // with a zero byte before each letter. "DejaVu" and "TestVu" are both six characters,
            // so every length and offset in the file stays the same.
            var font = latin1.GetString(File.ReadAllBytes(DejaVu + "DejaVuSans.ttf"))
                .Replace("DejaVu", "TestVu").Replace("\0D\0e\0j\0a\0V\0u", "\0T\0e\0s\0t\0V\0u");
            Directory.CreateDirectory(Path.GetDirectoryName(fontFile));
            File.WriteAllBytes(fontFile, latin1.GetBytes(font));
            try
            {
                // Adding the file alone does not make the font known; the preview still fails
                // until the local font list is updated.
                Assert.Equal(HttpStatusCode.InternalServerError, _site.Client.GetAsync(preview).Result.StatusCode);
                // The same update is refused with 403 from the bare client but accepted through
                // _site.Send.
                Assert.Equal(HttpStatusCode.Forbidden, _site.Client.PostAsync("api/FontPreview/UpdateLocalFonts", null).Result.StatusCode);
                Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Post, "api/FontPreview/UpdateLocalFonts").StatusCode);

                var response = _site.Client.GetAsync(preview).Result;
                Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
                var png = response.Content.ReadAsByteArrayAsync().Result;
                using (var image = new Bitmap(new MemoryStream(png)))
                {
                    Assert.Equal(new Size(334, 44), image.Size); // 167 x (size + 2), both times the scale
                    // Scans row 20 for any pixel with alpha above 128, proving some glyph ink was
                    // drawn rather than an empty image.
                    Assert.Contains(Enumerable.Range(0, image.Width), x => image.GetPixel(x, 20).A > 128);
                }

                // The number of cache files is counted before the repeat request. Identical bytes
                // with an unchanged count show the second preview came from the cache without
                // writing a new entry.
                var cached = Directory.GetFiles(fileCache).Length;
                Assert.Equal(png, _site.Client.GetByteArrayAsync(preview).Result);
                Assert.Equal(cached, Directory.GetFiles(fileCache).Length);
            }
            finally
            {
                // Runs even when an assertion fails, so the test font is gone and the site's list
                // is refreshed before other tests run.
                File.Delete(fontFile);
                _site.Send(HttpMethod.Post, "api/FontPreview/UpdateLocalFonts");
            }
        }

        [Fact]
        public void TheRichTextEditorGetsFontFacesWithoutTheKeyAndEachFontFileByItsKey()
        {
            // In simple mode exactly one @font-face is returned for the requested PostScript name.
            var simple = Fonts("DejaVuSans", false).Content.ReadAsStringAsync().Result;
            Assert.Single(Regex.Matches(simple, "@font-face"));
            Assert.Contains($"font-family: 'DejaVuSans'; src: url('http://127.0.0.1:{Site.Port}/api/CKEditor/GetFont?fontKey=DejaVuSans') format('truetype')", simple);
            // Advanced mode brings the family's other faces.
            Assert.Contains("font-family: 'DejaVuSans-Bold'", Fonts("DejaVuSans", true).Content.ReadAsStringAsync().Result);

            // The font URL is taken from the CSS itself; the file it serves must be byte-equal to
            // the system DejaVuSans.ttf.
            var file = _site.Client.GetAsync(Regex.Match(simple, @"url\('([^']+)'\)").Groups[1].Value).Result;
            Assert.Equal("font/ttf", file.Content.Headers.ContentType.MediaType);
            Assert.Equal(File.ReadAllBytes(DejaVu + "DejaVuSans.ttf"), file.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void UnknownFontsAreRefused()
        {
            // An unknown PostScript name gives a 500 with a plain-text message, both from the CSS
            // endpoint and from the file endpoint.
            var css = Fonts("NoSuchFont", false);
            Assert.Equal(HttpStatusCode.InternalServerError, css.StatusCode);
            Assert.Equal("Font NoSuchFont not found", css.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.InternalServerError, _site.Client.GetAsync("api/CKEditor/GetFont?fontKey=NoSuchFont").Result.StatusCode);
        }

        private HttpResponseMessage Fonts(string psName, bool advancedMode)
        {
            // bool.ToString gives "True" or "False", so it is lowercased to form valid JSON. For
            // example ("DejaVuSans", false) gives
            // {"requestedFontsByPsName":["DejaVuSans"],"advancedMode":false}.
            var json = $"{{\"requestedFontsByPsName\":[\"{psName}\"],\"advancedMode\":{advancedMode.ToString().ToLowerInvariant()}}}";
            // The request is sent with apiKey set to null.
            return _site.Send(HttpMethod.Post, "api/CKEditor/Fonts", Site.JsonBody(json), apiKey: null);
        }
    }
}
