/*
 * Tests ProductRenderer's proof images, hi-res output and thumbnails by reading back the files it
 * writes. MakeProduct builds a 400x300 pt card with a red square at the top left, black text, and
 * a blue picture at the bottom right. The picture is loaded from a 20x10 PNG that the constructor
 * writes into a temporary folder. The tests check file signatures, pixel size, resolution and PDF
 * page layout. They also sample colours at points that map back into the red or blue areas, within
 * AssertColor's tolerance. Each test deletes the files it got, and Dispose removes the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using Xunit;
using Gdi = System.Drawing;
using ImageItem = CustomersCanvas.Core.ProductModel.Items.ImageItem;

namespace CustomersCanvas.Core.Tests
{
    public class ProductRendererTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "renderer-" + Guid.NewGuid().ToString("N"));
        private readonly string _imagePath;

        public ProductRendererTests()
        {
            // The value is discarded, so the read is there only so that evaluating
            // Program.Container happens before any rendering.
            _ = Program.Container;
            Directory.CreateDirectory(_folder);
            _imagePath = Path.Combine(_folder, "dot.png");
            // The 20x10 blue PNG is stretched into the 100x100 picture at (300,200), so samples
            // anywhere in that square should read blue.
            using (var image = new Gdi.Bitmap(20, 10))
            {
                using (var g = Gdi.Graphics.FromImage(image))
                    g.Clear(Gdi.Color.FromArgb(255, 0, 0, 255));
                image.Save(_imagePath, ImageFormat.Png);
            }
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>A 400x300 pt card: a red rectangle at the top left, a text, and a blue picture at the bottom right.</summary>
        private Product MakeProduct()
        {
            // The red square spans 0..100 pt on both axes, and every red sample below is chosen to
            // fall inside it after scaling.
            var shape = new RectangleItem { SourceRectangle = new RectangleF(0, 0, 100, 100), Name = "Box", FillColor = new RgbColor(255, 0, 0) };
            var text = new BoundedTextItem("Hello", new RectangleF(120, 20, 200, 40), "ArialMT", 14) { Name = "Title", Color = new RgbColor(0, 0, 0) };
            var image = new ImageItem(new FileInfo(_imagePath), new PointF(300, 200), 100, 100) { Name = "Picture" };
            var main = new PrintAreaContainer(new BaseItem[] { shape, text, image }) { Name = Utils.MainContainerName };
            var surface = new Surface(400, 300, null, new Collection<PrintArea> { new PrintArea(new RectangleF(0, 0, 400, 300), new Collection<PrintAreaContainer> { main }) });
            return new Product(null, "Card", new Collection<Surface> { surface });
        }

        /// <summary>
        /// Image.FromFile keeps the file open until disposed, so working on a copy lets the tests
        /// delete the file. The copy's resolution is set explicitly so that DPI assertions see the
        /// file's values.
        /// </summary>
        private static Gdi.Bitmap Read(string path)
        {
            using (var image = Gdi.Image.FromFile(path))
            {
                var copy = new Gdi.Bitmap(image);
                copy.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                return copy;
            }
        }

        private static void AssertColor(Gdi.Color expected, Gdi.Color actual)
        {
            // A tolerance under 40 per channel absorbs antialiasing, resampling and JPEG loss
            // while still telling red, blue, lime and white apart.
            Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 && Math.Abs(expected.B - actual.B) < 40,
                string.Format("expected {0}, got {1}", expected, actual));
        }

        [Fact]
        public void ProofImageIsAPngOfTheSurfaceFittedToTheMaximumSize()
        {
            // Merge layers this partial config over the defaults, so only the proof format
            // changes.
            var config = RenderingConfig.Merge(RenderingConfig.GetDefault(),
                new RenderingConfig { DefaultProofRendering = new RenderingConfig.ProofImageRendering { FileFormat = FileFormat.Png } });

            var path = ProductRenderer.RenderProofImage(MakeProduct(), config, 0, 0, new Gdi.Size(200, 200), ResizeMode.MaxSizeMaintainingAspectRatio);

            // The first four bytes are the start of the PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(path).Take(4));
            using (var image = Read(path))
            {
                // 400x300 fitted inside 200x200 with its aspect kept gives a scale of 0.5 and
                // 200x150. Pixel (10,10) maps to (20,20) pt in the red square, and (180,130) maps
                // to (360,260) pt in the picture.
                Assert.Equal(new Gdi.Size(200, 150), image.Size);
                AssertColor(Gdi.Color.Red, image.GetPixel(10, 10));
                AssertColor(Gdi.Color.Blue, image.GetPixel(180, 130));
            }
            File.Delete(path);
        }

        /// <summary>
        /// Size is points / 72 * dpi: at 144 dpi 400x300 pt becomes 800x600, and at 36 dpi it
        /// becomes 200x150. The byte arrays are the PNG and JPEG signatures.
        /// </summary>
        [Theory]
        [InlineData(FileFormat.Png, 144, new byte[] { 0x89, 0x50, 0x4E, 0x47 }, 800, 600)]
        [InlineData(FileFormat.Jpeg, 36, new byte[] { 0xFF, 0xD8, 0xFF }, 200, 150)]
        public void HiResOutputOfAPrintAreaHasTheFormatAndDpiOfTheConfig(FileFormat format, float dpi, byte[] magic, int width, int height)
        {
            var config = RenderingConfig.Merge(RenderingConfig.GetDefault(), new RenderingConfig
            {
                DefaultHiResOuputRendering = new RenderingConfig.HiResOutputRendering { FileFormat = format, Dpi = dpi }
            });

            var path = ProductRenderer.RenderHiResOutput(MakeProduct(), config, 0, 0);

            Assert.Equal(magic, File.ReadAllBytes(path).Take(magic.Length));
            using (var image = Read(path))
            {
                Assert.Equal(new Gdi.Size(width, height), image.Size);
                Assert.Equal(dpi, image.HorizontalResolution, 1);
                Assert.Equal(dpi, image.VerticalResolution, 1);
                // One eighth of the width and one sixth of the height is (50,50) pt, inside the
                // red square. Seven eighths and five sixths is (350,250) pt, inside the picture,
                // whatever the DPI.
                AssertColor(Gdi.Color.Red, image.GetPixel(width / 8, height / 6));
                AssertColor(Gdi.Color.Blue, image.GetPixel(width * 7 / 8, height * 5 / 6));
            }
            File.Delete(path);
        }

        [Fact]
        public void HiResPdfHasAPagePerPrintAreaOfItsSizeAndTheConfiguredMetadata()
        {
            var product = MakeProduct();
            var surface = product.Surfaces[0];
            // The second print area has an empty main container, yet it must still produce its own
            // page.
            surface.PrintAreas.Add(new PrintArea(new RectangleF(0, 0, 200, 100), new Collection<PrintAreaContainer> { new PrintAreaContainer { Name = Utils.MainContainerName } }));
            var config = RenderingConfig.Merge(RenderingConfig.GetDefault(), new RenderingConfig
            {
                DefaultHiResOuputRendering = new RenderingConfig.HiResOutputRendering
                {
                    FileFormat = FileFormat.Pdf, Dpi = 144, PdfMetadata = new RenderingConfig.PdfMeta { Title = "Card", Author = "Tests" }
                }
            });

            // With no print area index, the PDF holds a page per print area of the surface.
            var path = ProductRenderer.RenderHiResOutput(product, config, 0);

            Assert.Equal("%PDF-", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 5));
            using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                Assert.Equal(2, pdf.PageCount);
                // Page sizes in points equal the print areas' bounds, while the embedded raster
                // follows the DPI: 144 / 72 = 2 px per pt.
                Assert.Equal(400, pdf.Pages[0].Width.Point, 1);
                Assert.Equal(300, pdf.Pages[0].Height.Point, 1);
                Assert.Equal(200, pdf.Pages[1].Width.Point, 1);
                Assert.Equal(100, pdf.Pages[1].Height.Point, 1);
                Assert.Equal(new[] { 800, 600 }, PageImageSize(pdf.Pages[0]));
                Assert.Equal(new[] { 400, 200 }, PageImageSize(pdf.Pages[1]));
                Assert.Equal("Card", pdf.Info.Title);
                Assert.Equal("Tests", pdf.Info.Author);
            }
            File.Delete(path);
        }

        [Fact]
        public void HiResOutputTakesThePartialConfigOfItsSurface()
        {
            var product = MakeProduct();
            product.Surfaces[0].Name = "Front";
            var config = RenderingConfig.GetDefault();
            // The key is lowercase while the surface is named "Front", so the lookup of
            // per-surface configs must ignore case. "printArea_0" addresses the first print area.
            config.PerSurfacePartialConfigs["front"] = new RenderingConfig.SurfaceRendering
            {
                HiResOutput = { ["printArea_0"] = new RenderingConfig.HiResOutputRendering { FileFormat = FileFormat.Png, Dpi = 36 } }
            };

            // The State overload takes the product and config from the State object.
            var path = ProductRenderer.RenderHiResOutput(new State { Product = product, RenderingConfig = config }, 0, 0);

            Assert.Equal(".png", Path.GetExtension(path));
            using (var image = Read(path))
            {
                // 400x300 pt at 36 dpi is 200x150 px.
                Assert.Equal(new Gdi.Size(200, 150), image.Size);
                Assert.Equal(36, image.HorizontalResolution, 1);
            }
            File.Delete(path);

            // A partial config that sets only the format, or names an unknown one, keeps the global DPI and format.
            foreach (var format in new[] { "Png", "webp" })
            {
                // The global setting is PNG at 36 dpi, and the surface config gives only a format,
                // once valid and once unknown. Neither case may reset the DPI, and the unknown
                // name must fall back to the global PNG.
                config = RenderingConfig.Merge(RenderingConfig.GetDefault(), RenderingConfig.Deserialize(
                    "{\"DefaultHiResOuputRendering\": {\"FileFormat\": \"Png\", \"Dpi\": 36}, \"PerSurfacePartialConfigs\": {\"front\": {\"HiResOutput\": {\"printArea_0\": {\"FileFormat\": \"" + format + "\"}}}}}"));
                path = ProductRenderer.RenderHiResOutput(new State { Product = product, RenderingConfig = config }, 0, 0);
                Assert.Equal(".png", Path.GetExtension(path));
                using (var image = Read(path))
                {
                    Assert.Equal(new Gdi.Size(200, 150), image.Size);
                    Assert.Equal(36, image.HorizontalResolution, 1);
                }
                File.Delete(path);
            }
        }

        [Fact]
        public void SpotColorContainerStaysInEveryRenderOfTheSameProduct()
        {
            var product = MakeProduct();
            var spot = new SpotColorContainer { Name = "Gold", PreviewColor = new RgbColor(0, 255, 0) };
            // The spot rectangle covers 150..250 by 120..180 pt, and its black fill should appear
            // as the container's lime preview colour in a proof.
            spot.Items.Add(new RectangleItem { SourceRectangle = new RectangleF(150, 120, 100, 60), FillColor = new RgbColor(0, 0, 0) });
            product.Surfaces[0].PrintAreas[0].Containers.Add(spot);
            var config = RenderingConfig.Merge(RenderingConfig.GetDefault(), new RenderingConfig
            {
                DefaultProofRendering = new RenderingConfig.ProofImageRendering { FileFormat = FileFormat.Png },
                DefaultHiResOuputRendering = new RenderingConfig.HiResOutputRendering { FileFormat = FileFormat.Pdf, Dpi = 72 }
            });

            // Hi-res twice, then the proof, as the editor's finish does: each keeps the spot colour page or its preview colour.
            foreach (var path in new[] { ProductRenderer.RenderHiResOutput(product, config, 0), ProductRenderer.RenderHiResOutput(product, config, 0) })
            {
                // Two pages: the print area's page plus one for the spot colour container. The
                // second render still finding two pages shows the first render left the container
                // in the product.
                using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                    Assert.Equal(2, pdf.PageCount);
                File.Delete(path);
            }
            var proof = ProductRenderer.RenderProofImage(product, config, 0, 0, new Gdi.Size(400, 300), ResizeMode.MaxSizeMaintainingAspectRatio);
            using (var image = Read(proof))
                AssertColor(Gdi.Color.Lime, image.GetPixel(200, 150));
            File.Delete(proof);
        }

        /// <summary>Pixel width and height of the one image drawn on the page.</summary>
        private static int[] PageImageSize(PdfSharp.Pdf.PdfPage page)
        {
            // Single throws unless the page's resources hold exactly one XObject, which is how the
            // test checks that each page is one raster image.
            var images = page.Resources.Elements.GetDictionary("/XObject");
            // The entry is an indirect reference, so it is resolved to the image's dictionary
            // before its /Width and /Height are read.
            var image = (PdfSharp.Pdf.PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)images.Elements.Values.Single()).Value;
            return new[] { image.Elements.GetInteger("/Width"), image.Elements.GetInteger("/Height") };
        }

        [Fact]
        public void ThumbnailIsAPngFittingTheRequestedSizeOnWhite()
        {
            var path = ProductRenderer.RenderThumbnail(MakeProduct(), RenderingConfig.GetDefault(), 0, new Gdi.Size(100, 100));

            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(path).Take(4));
            using (var image = Read(path))
            {
                // 400x300 fitted into 100x100 gives a scale of 0.25 and 100x75. Pixel (10,10) maps
                // to (40,40) pt in the red square.
                Assert.Equal(new Gdi.Size(100, 75), image.Size);
                AssertColor(Gdi.Color.Red, image.GetPixel(10, 10));
                // Pixel (50,60) maps to (200,240) pt, where no item is drawn, so it shows the
                // background, which must be opaque white and not transparent.
                AssertColor(Gdi.Color.White, image.GetPixel(50, 60));
                Assert.Equal(255, image.GetPixel(50, 60).A);
            }
            File.Delete(path);
        }

        /// <summary>
        /// With a square 100x100 target, both aspect-keeping modes give 100x75 for the 4:3 card,
        /// while AllowDistortion stretches to exactly 100x100.
        /// </summary>
        [Theory]
        [InlineData(ResizeMode.MaxSizeMaintainingAspectRatio, 100, 75)]
        [InlineData(ResizeMode.MinSizeMaintainingAspectRatio, 100, 75)]
        [InlineData(ResizeMode.AllowDistortion, 100, 100)]
        public void ProofImageSizeFollowsTheResizeMode(ResizeMode mode, int width, int height)
        {
            var path = ProductRenderer.RenderProofImage(MakeProduct(), RenderingConfig.GetDefault(), 0, 0, new Gdi.Size(100, 100), mode);

            using (var image = Read(path))
                Assert.Equal(new Gdi.Size(width, height), image.Size);
            File.Delete(path);
        }

        [Fact]
        public void ProofImageWithoutSizeIsLimitedToTheDefaultMaximum()
        {
            var path = ProductRenderer.RenderProofImage(new State { Product = MakeProduct(), RenderingConfig = RenderingConfig.GetDefault() });

            using (var image = Read(path))
                Assert.Equal(new Gdi.Size(500, 375), image.Size);
            File.Delete(path);
        }

        [Fact]
        public void ProofImageCarriesTheWatermarkWhenTheProductAsksForIt()
        {
            var config = RenderingConfig.Merge(RenderingConfig.GetDefault(),
                new RenderingConfig { DefaultProofRendering = new RenderingConfig.ProofImageRendering { FileFormat = FileFormat.Png } });
            var plain = MakeProduct();
            var marked = MakeProduct();
            // Opacity 1 makes the text fully opaque, so the marked proof differs clearly from the
            // plain one.
            marked.WatermarkConfig = new WatermarkConfig
            {
                Text = new WatermarkConfig.WatermarkTextConfig { Text = "SAMPLE", Opacity = 1, FontSettings = { PostScriptName = "ArialMT", Size = 35 } }
            };

            var plainPath = ProductRenderer.RenderProofImage(plain, config, 0, 0, new Gdi.Size(400, 300), ResizeMode.MaxSizeMaintainingAspectRatio);
            var markedPath = ProductRenderer.RenderProofImage(marked, config, 0, 0, new Gdi.Size(400, 300), ResizeMode.MaxSizeMaintainingAspectRatio);

            using (var plainImage = Read(plainPath))
            using (var markedImage = Read(markedPath))
            {
                // Sizes must match first, since the loop below indexes both bitmaps with the same
                // coordinates.
                Assert.Equal(plainImage.Size, markedImage.Size);
                var changed = 0;
                for (var y = 0; y < plainImage.Height; y++)
                for (var x = 0; x < plainImage.Width; x++)
                {
                    if (plainImage.GetPixel(x, y) != markedImage.GetPixel(x, y))
                        changed++;
                }
                // More than 500 differing pixels out of 120000 shows that watermark text was
                // drawn, not just a few stray pixels.
                Assert.True(changed > 500, changed + " pixels changed");
            }
            File.Delete(plainPath);
            File.Delete(markedPath);
        }

        [Fact]
        public void ProofImageOfASurfaceWithAMockupHasTheMockupSizeAndPlacesThePrintAreaOnIt()
        {
            var product = MakeProduct();
            var surface = product.Surfaces[0];
            // The print area sits at (100,100) on the 600x500 mockup, so its contents shift by 100
            // pt both ways in the proof.
            surface.PrintAreas[0].Bounds = new RectangleF(100, 100, 400, 300);
            var frame = new RectangleItem { SourceRectangle = new RectangleF(0, 0, 600, 500), FillColor = new RgbColor(0, 255, 0) };
            surface.Mockup = new SurfaceMockup(new Collection<MockupContainer> { new MockupContainer(new BaseItem[] { frame }) { Size = new SizeF(600, 500) } });
            var config = RenderingConfig.Merge(RenderingConfig.GetDefault(),
                new RenderingConfig { DefaultProofRendering = new RenderingConfig.ProofImageRendering { FileFormat = FileFormat.Png } });

            var path = ProductRenderer.RenderProofImage(product, config, 0, 0, new Gdi.Size(600, 600), ResizeMode.MaxSizeMaintainingAspectRatio);

            using (var image = Read(path))
            {
                // The output takes the mockup's 600x500 size. It fits the 600x600 limit, so it is
                // not scaled.
                Assert.Equal(new Gdi.Size(600, 500), image.Size);
                // (50,50) lies outside the print area and shows the green mockup. (150,150) maps
                // to (50,50) pt in the print area, inside the red square, and (450,350) maps to
                // (350,250) pt, inside the picture.
                AssertColor(Gdi.Color.Lime, image.GetPixel(50, 50));
                AssertColor(Gdi.Color.Red, image.GetPixel(150, 150));
                AssertColor(Gdi.Color.Blue, image.GetPixel(450, 350));
            }
            File.Delete(path);
        }

        [Fact]
        public void ProofImageIsCroppedToTheSafetyLineNamedInTheConfig()
        {
            var product = MakeProduct();
            // The test relies on the default config naming this "bleed" line as the proof crop.
            product.Surfaces[0].PrintAreas[0].SafetyLines.Add(new SafetyLine("bleed", 50, RgbColor.White, RgbColor.Black, 10, 1));

            var path = ProductRenderer.RenderProofImage(product, RenderingConfig.GetDefault(), 0, 0, new Gdi.Size(400, 300));

            using (var image = Read(path))
            {
                // 400 - 2 * 50 = 300 and 300 - 2 * 50 = 200. Pixel (10,10) is (60,60) pt on the
                // card, in red, and (290,190) is (340,240) pt, in the picture.
                Assert.Equal(new Gdi.Size(300, 200), image.Size);
                AssertColor(Gdi.Color.Red, image.GetPixel(10, 10));
                AssertColor(Gdi.Color.Blue, image.GetPixel(290, 190));
            }
            File.Delete(path);
        }

        [Fact]
        public void RenderingRefusesASurfaceOrSizeOutOfRange()
        {
            var config = RenderingConfig.GetDefault();
            // The card has a single surface, so index 1 is out of range, as is a second index of
            // 1.
            Assert.Throws<ArgumentOutOfRangeException>(() => ProductRenderer.RenderProofImage(MakeProduct(), config, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => ProductRenderer.RenderProofImage(MakeProduct(), config, 0, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => ProductRenderer.RenderHiResOutput(MakeProduct(), config, 0, 1));
            // Assert.Throws matches the exact type, so a negative surface index or a zero-width
            // thumbnail must throw ArgumentException itself and not a derived type.
            Assert.Throws<ArgumentException>(() => ProductRenderer.RenderHiResOutput(MakeProduct(), config, -1, 0));
            Assert.Throws<ArgumentException>(() => ProductRenderer.RenderThumbnail(MakeProduct(), config, 0, new Gdi.Size(0, 10)));
        }
    }
}
