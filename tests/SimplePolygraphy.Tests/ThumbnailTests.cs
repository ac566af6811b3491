/*
 * Checks that design and mockup thumbnails fit inside the asked width and height and keep the
 * aspect ratio. It also checks the Rendering call that answers one thumbnail URL per design. xUnit
 * builds a new instance for every test, so the constructor stores the same five templates again
 * each time. Unknown names give 404 and a zero size gives 400.
 */
using System.Drawing;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using static SimplePolygraphy.Tests.RenderingCalls;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class ThumbnailTests
    {
        private readonly Site _site;

        public ThumbnailTests(Site site)
        {
            _site = site;
            // Each call names a folder, the stored file name and a source file. The tests ask for
            // these by the stored name without its extension.
            PutTemplate(site, "designs", "thumb_psd.psd", "template.psd");
            PutTemplate(site, "designs", "thumb_idml.idml", "template.idml");
            PutTemplate(site, "designs", "thumb_png.png", "image.png");
            PutTemplate(site, "mockups", "thumb_psd.psd", "template.psd");
            PutTemplate(site, "mockups", "thumb_idml.idml", "template.idml");
        }

        /// <summary>
        /// Fails the test unless the answer is a PNG, then decodes it and returns its pixel size.
        /// The decoded image is disposed before returning.
        /// </summary>
        private Size Thumbnail(string url)
        {
            var response = _site.Client.GetAsync(url).Result;
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            using (var image = Image(response.Content.ReadAsByteArrayAsync().Result))
                return image.Size;
        }

        [Fact]
        public void DesignAndMockupThumbnailsFitTheAskedSize()
        {
            // PSD 120x80 pt (merged image or rendered product), IDML 200x100 pt, PNG 8x8 px (never enlarged).
            Assert.Equal(new Size(90, 60), Thumbnail("api/ProductTemplates/Designs/thumb_psd?width=90&height=90"));
            // Asking for mode=Design still gives 90x60, the same fit as the default PSD thumbnail:
            // a 0.75 scale of 120x80.
            Assert.Equal(new Size(90, 60), Thumbnail("api/ProductTemplates/Designs/thumb_psd?width=90&height=90&mode=Design"));
            // 200x100 into 60x60 uses the smaller scale, 0.3, which gives 60x30.
            Assert.Equal(new Size(60, 30), Thumbnail("api/ProductTemplates/Designs/thumb_idml?width=60&height=60"));
            // 8x8 into 4x6 uses a scale of min(0.5, 0.75) = 0.5, which gives 4x4.
            Assert.Equal(new Size(4, 4), Thumbnail("api/ProductTemplates/Designs/thumb_png?width=4&height=6"));
            // A 50x50 box would enlarge the 8x8 image, so it keeps its own size.
            Assert.Equal(new Size(8, 8), Thumbnail("api/ProductTemplates/Designs/thumb_png?width=50&height=50"));
            // 120x80 into 90x30 uses a scale of min(0.75, 0.375) = 0.375, which gives 45x30.
            Assert.Equal(new Size(45, 30), Thumbnail("api/ProductTemplates/Mockups/thumb_psd?width=90&height=30"));
            Assert.Equal(new Size(60, 30), Thumbnail("api/ProductTemplates/Mockups/thumb_idml?width=60&height=60"));

            Assert.Equal(HttpStatusCode.NotFound, _site.Client.GetAsync("api/ProductTemplates/Designs/none?width=9&height=9").Result.StatusCode);
            // A zero width is refused with 400 before any rendering.
            Assert.Equal(HttpStatusCode.BadRequest, _site.Client.GetAsync("api/ProductTemplates/Designs/thumb_psd?width=0&height=9").Result.StatusCode);
        }

        [Fact]
        public void PsdThumbnailsAnswerAUrlPerDesign()
        {
            // Each design goes as a repeated "files" parameter. The answer is a JSON object keyed
            // by design name, with a URL as each value.
            var urls = JObject.Parse(_site.Client.GetStringAsync("api/Rendering/GetPsdThumbnails?files=thumb_psd&files=thumb_idml&files=thumb_png&width=60&height=60").Result);

            // The keys come back in the order the files were asked for.
            Assert.Equal(new[] { "thumb_psd", "thumb_idml", "thumb_png" }, urls.Properties().Select(p => p.Name));
            // Each URL is fetched and measured. 120x80 becomes 60x40 and 200x100 becomes 60x30.
            // Here the 8x8 PNG comes back as 60x60, so this call enlarges, unlike the thumbnail
            // call.
            Assert.Equal(new[] { new Size(60, 40), new Size(60, 30), new Size(60, 60) }, urls.Properties().Select(p => ImageSize(_site, (string) p.Value)));

            // One unknown name makes the whole call answer 404.
            Assert.Equal(HttpStatusCode.NotFound, _site.Client.GetAsync("api/Rendering/GetPsdThumbnails?files=none&width=60&height=60").Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, _site.Client.GetAsync("api/Rendering/GetPsdThumbnails?files=thumb_psd&width=60&height=0").Result.StatusCode);
        }
    }
}
