/*
 * Tests hi-res output, proof images and the finishing endpoint, using the static helpers of
 * RenderingCalls. The constructor copies a PSD template, an IDML template and the picture the IDML
 * links into the site's designs. xUnit builds a new instance for each test, so every test finds
 * these files in place. Definition names both designs as surfaces. The tests check the PDF's page
 * sizes with a tolerance, proof sizes, raster outputs at a set dpi and format, and that a state
 * saved by FinishProductDesign renders again by its id.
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
    public class HiResTests
    {
        private readonly Site _site;

        public HiResTests(Site site)
        {
            _site = site;
            PutTemplate(site, "designs", "hires.psd", "template.psd");
            PutTemplate(site, "designs", "hires_idml.idml", "template.idml");
            PutTemplate(site, "designs", "image.png", "image.png"); // the picture the IDML links
        }

        /// <summary>Two surfaces: the PSD (120x80 pt) and the IDML page (200x100 pt).</summary>
        private static readonly object Definition = new
        {
            surfaces = new[] { "hires", "hires_idml" }.Select(design => new { printAreas = new[] { new { designFile = design } } })
        };

        private static void AssertPages(byte[] pdf)
        {
            // Pages are sorted by width, so the 120 pt PSD page comes first whatever order the PDF
            // uses.
            var pages = PdfPages(pdf).OrderBy(p => p.Width).ToArray();
            Assert.Equal(2, pages.Length);
            // The four page dimensions are compared at once, each allowed within 0.5 pt.
            Assert.Equal(new[] { 120f, 80, 200, 100 }, new[] { pages[0].Width, pages[0].Height, pages[1].Width, pages[1].Height },
                new ToleranceComparer(0.5f));
        }

        /// <summary>
        /// Lets Assert.Equal compare floats within a tolerance.
        /// </summary>
        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            private readonly float _tolerance;
            public ToleranceComparer(float tolerance) => _tolerance = tolerance;
            public bool Equals(float x, float y) => System.Math.Abs(x - y) <= _tolerance;
            /// <summary>
            /// A constant hash keeps values that Equals calls equal in the same hash bucket, which
            /// a tolerance comparer needs.
            /// </summary>
            public int GetHashCode(float obj) => 0;
        }

        [Fact]
        public void HiResSavesTheStateAndRendersAPdfOfThePrintAreasWithProofs()
        {
            // The first product's result is used. Proof rendering is turned on so ProofImageUrls
            // is filled.
            var result = PostJson(_site, "api/HiRes/GenerateHiRes", new { productDefinitions = new[] { Definition }, hiResOptions = new { renderProofImages = true } })[0];

            // Both surfaces come out as one PDF, so there is a single hi-res URL.
            AssertPages(Download(_site, (string) result["HiResUrls"].Single()));
            var proofs = result["ProofImageUrls"].Select(surface => ImageSize(_site, (string) surface.Single())).ToArray();
            // Proofs fit the default maximum size, 500x500.
            Assert.Equal(new[] { new Size(500, 333), new Size(500, 250) }, proofs);
            // The state is saved: it previews by its id.
            Assert.Equal(2, PostJson(_site, "api/Preview/GeneratePreview", new { productDefinitions = new[] { (string) result["StateId"] } })[0].Count());
        }

        /// <summary>
        /// Renders both surfaces as raster files at 144 dpi in the given format. Without the proof
        /// option no proof URLs come back.
        /// </summary>
        private Bitmap[] HiResFiles(string fileFormat)
        {
            var result = PostJson(_site, "api/HiRes/GenerateHiRes", new
            {
                productDefinitions = new[] { Definition },
                hiResOptions = new { renderingConfig = new { defaultHiResOuputRendering = new { fileFormat, dpi = 144 } } }
            })[0];
            Assert.Null(result["ProofImageUrls"]);
            return result["HiResUrls"].Select(url => Image(Download(_site, (string) url))).ToArray();
        }

        [Fact]
        public void HiResOutputsFollowTheRenderingConfig()
        {
            var files = HiResFiles("Png");
            // At 144 dpi a point is two pixels: 120x80 pt becomes 240x160 and 200x100 pt becomes
            // 400x200.
            Assert.Equal(new[] { new Size(240, 160), new Size(400, 200) }, files.Select(f => f.Size));
            // The stored resolution is compared to 144 at zero decimal places.
            Assert.All(files, f => Assert.Equal(144, f.HorizontalResolution, 0));
            // The IDML's placeholder "Logo" (10,60)-(30,80) pt holds its picture at this dpi; the page's empty corner stays transparent.
            Assert.Equal(255, files[1].GetPixel(40, 140).A);
            Assert.Equal(0, files[1].GetPixel(390, 10).A);
            // JPEG has no alpha: that corner is white.
            var jpeg = HiResFiles("Jpeg")[1].GetPixel(390, 10);
            // A bound of 245 rather than 255 leaves room for small JPEG deviations, and the
            // failure message shows the colour found.
            Assert.True(jpeg.R > 245 && jpeg.G > 245 && jpeg.B > 245, jpeg.ToString());
        }

        [Fact]
        public void EditorFinishRendersTheEditorsStateUnderItsId()
        {
            // EditorInit turns the definition into the state that FinishProductDesign takes.
            var state = PostJson(_site, "api/EditorInit", new { productDefinition = Definition })["state"];

            var finish = PostJson(_site, "api/Rendering/FinishProductDesign", new { userId = "finisher", stateId = "finished-card", state });
            Assert.Equal("finished-card", (string) finish["stateId"]);
            AssertPages(Download(_site, (string) finish["hiResOutputUrls"].Single()));
            // Without a request for proofs, proofImageUrls is a JSON null rather than absent.
            Assert.Equal(JTokenType.Null, finish["proofImageUrls"].Type);

            var again = PostJson(_site, "api/Rendering/FinishProductDesign",
                new { userId = "finisher", stateId = "finished-card", state, options = new { forceProofImages = true, maxWidth = 100, maxHeight = 100 } });
            Assert.Equal("finished-card", (string) again["stateId"]);
            Assert.Equal(new Size(100, 50), ImageSize(_site, (string) again["proofImageUrls"][1].Single()));
            // The saved state gives the same output through the hi-res API.
            var hiRes = PostJson(_site, "api/HiRes/GenerateHiRes", new { userId = "finisher", productDefinitions = new[] { "finished-card" } })[0];
            AssertPages(Download(_site, (string) hiRes["HiResUrls"].Single()));

            // A request with only a stateId is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Post(_site, "api/Rendering/FinishProductDesign", new { stateId = "x" }).StatusCode);
        }
    }
}
