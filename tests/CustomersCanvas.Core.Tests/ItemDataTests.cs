/*
 * Tests that item data and themes land on the right items of a product built in memory. Each test
 * builds a fresh card with MakeProduct. The card holds a text "Title", a rectangle "Box" and two
 * placeholders, "Photo" and "Code". The test then passes JSON, deserialized into ItemsData or
 * ProductThemeConfig, to ProductHandler and finds the changed items by name through Item<T>. The
 * constructor writes a 40x30 PNG into a temporary folder that serves as both gallery folders, and
 * Dispose deletes that folder after each test.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Validators;
using Newtonsoft.Json;
using Xunit;
using Configuration = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;
using SystemBitmap = System.Drawing.Bitmap;
using VoPath = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;

namespace CustomersCanvas.Core.Tests
{
    public class ItemDataTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format makes the folder name unique, and xUnit creates a new instance
        /// per test, so each test gets its own gallery and tests cannot clash.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "cc-itemdata-" + Guid.NewGuid().ToString("N"));
        private readonly string _gallery;

        public ItemDataTests()
        {
            _gallery = Path.Combine(_root, "gallery");
            Directory.CreateDirectory(_gallery);
            // The 40x30 size is what the first test expects back as the loaded image's Width and
            // Height, so it must change together with those assertions.
            using (var bitmap = new SystemBitmap(40, 30))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(System.Drawing.Color.CornflowerBlue);
                bitmap.Save(Path.Combine(_gallery, "photo.png"), ImageFormat.Png);
            }
            // The value is discarded, so the read is there only so that evaluating
            // Program.Container happens before any handler runs.
            _ = Program.Container;
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the gallery subfolder and any file a
            // test copied into the root.
            Directory.Delete(_root, true);
        }

        [Fact]
        public void TextImageAndBarcodeDataLandInTheNamedItems()
        {
            var product = MakeProduct();
            // Top-level keys are item names, and each object holds the data for that item;
            // "public:" paths are looked up in the gallery folders passed to ApplyProductData.
            var itemsData = JsonConvert.DeserializeObject<ItemsData>(@"{
                ""Title"": { ""text"": ""Hello Ann"", ""color"": ""rgb(0,128,0)"" },
                ""Photo"": { ""image"": ""public:photo.png"" },
                ""Code"": { ""barcodeData"": { ""url"": ""https://example.com/a"" } }
            }");

            var renderingConfig = RenderingConfig.GetDefault();
            // This DPI sets the barcode raster size: the 100 pt Code frame at 150 dpi is 100 / 72
            // * 150 = 208.3 px, which the test expects as 209.
            renderingConfig.DefaultHiResOuputRendering.Dpi = 150;

            ProductHandler.ApplyProductData(product, itemsData, _gallery, _gallery, null, renderingConfig);

            var title = Item<BoundedTextItem>(product, "Title");
            Assert.Equal("Hello Ann", title.Text);
            Assert.Equal(new RgbColor(0, 128, 0), title.Color);

            var photo = (ImageItem) Item<PlaceholderItem>(product, "Photo").Content;
            Assert.Equal(40, photo.Source.Width);
            Assert.Equal(30, photo.Source.Height);
            Assert.True(Configuration.FileCache.FileExists(photo.Source.StorageId));
            // a 40x30 picture fitted into the 200x100 frame
            Assert.Equal(new RectangleF(0, 100, 200, 100), photo.SourceRectangle);
            // The source rectangle is stretched to the 200x100 frame, and the transform restores
            // the picture's 4:3 shape: 200 * 2/3 = 133.3 wide by 100 tall, which is 40x30 scaled
            // by 3.33.
            Assert.Equal(2 / 3f, photo.Transform.ScaleX, 4);
            Assert.Equal(1f, photo.Transform.ScaleY, 4);

            var code = Item<PlaceholderItem>(product, "Code");
            var barcode = Assert.IsType<BarcodeItem>(code.Content);
            Assert.Equal(ZXing.BarcodeFormat.QR_CODE, barcode.BarcodeFormat);
            Assert.Equal("https://example.com/a", barcode.BarcodeContent);
            Assert.True(Configuration.FileCache.FileExists(barcode.Source.StorageId));
            Assert.Equal(209, barcode.Source.Width); // the 100 pt frame at the print area's 150 dpi
            Assert.False(code.IsStubContent);
        }

        [Fact]
        public void ThemeReadFromJsonColoursAndStylesTheBoundItems()
        {
            var product = MakeProduct();
            var title = Item<BoundedTextItem>(product, "Title");
            // Theme bindings name keys of the theme JSON below: "main" and "accent" are colours,
            // and "heading" is a style carrying font and tracking.
            title.ThemeBinding = new ThemeBinding { Text = "main", Styles = new[] { "heading" } };
            var box = Item<RectangleItem>(product, "Box");
            box.ThemeBinding = new ThemeBinding { Fill = "accent", Border = "main" };
            var photo = Item<PlaceholderItem>(product, "Photo");
            photo.Content = new ImageItem(new PointF(0, 100), 200, 100);
            photo.ThemeBinding = new ThemeBinding { Img = "accent", Border = "main" };

            // The colours come in two notations, hex and rgb(); both must parse to the same
            // RgbColor form, as the assertions below show.
            var theme = JsonConvert.DeserializeObject<ProductThemeConfig>(@"{
                ""main"": ""#112233"",
                ""accent"": ""rgb(250,200,0)"",
                ""heading"": { ""font"": { ""postScriptName"": ""DejaVuSans-Bold"", ""size"": 31 }, ""tracking"": 20 }
            }");

            ProductHandler.ApplyProductTheme(product, theme, RenderingConfig.GetDefault());

            Assert.Equal(new RgbColor(0x11, 0x22, 0x33), title.Color);
            Assert.Equal("DejaVuSans-Bold", title.Font.PostScriptName);
            Assert.Equal(31f, title.Font.Size);
            Assert.Equal(20f, title.Tracking);
            Assert.Equal(new RgbColor(250, 200, 0), box.FillColor);
            Assert.Equal(new RgbColor(0x11, 0x22, 0x33), box.BorderColor);
            Assert.Equal(new RgbColor(250, 200, 0), ((ImageItem) photo.Content).OverlayColor);
            Assert.Equal(new RgbColor(0x11, 0x22, 0x33), photo.BorderColor);
        }

        [Fact]
        public void MissingImagesAndBadBarcodesAreReportedByTheValidators()
        {
            var product = MakeProduct();
            // EAN-13 encodes only digits, so the barcode value with a letter must fail validation
            // for this format.
            Item<PlaceholderItem>(product, "Code").BarcodeFormat = ZXing.BarcodeFormat.EAN_13;
            var itemsData = JsonConvert.DeserializeObject<ItemsData>(@"{
                ""Photo"": { ""image"": ""public:missing.png"" },
                ""Code"": { ""barcodeData"": { ""barcodeValue"": ""12345678901A"" } },
                ""Title"": { ""text"": ""Unchanged?"" }
            }");

            // Both faults must come back together in one exception instead of stopping at the
            // first one.
            var error = Assert.Throws<ItemsDataValidationException>(() =>
                ProductHandler.ApplyProductData(product, itemsData, _gallery, _gallery, null));

            var image = Assert.Single(error.ValidationResults.OfType<ItemDataImageNotFoundValidationResult>());
            Assert.Equal("Photo", image.ItemName);
            Assert.Equal("public:missing.png", image.ImagePath);
            var barcode = Assert.Single(error.ValidationResults.OfType<BarcodeDataValidationResult>());
            Assert.Equal("Code", barcode.ItemName);
            Assert.Equal("BarcodePlaceholder", barcode.ItemVariableType);
            // Title still holds the text it was built with, so the failed validation left every
            // item unchanged, including items whose own data was valid.
            Assert.Equal("Title", Item<BoundedTextItem>(product, "Title").Text);
        }

        [Fact]
        public void AGalleryPathOutsideTheGalleryIsNotFound()
        {
            var product = MakeProduct();
            File.Copy(Path.Combine(_gallery, "photo.png"), Path.Combine(_root, "outside.png"));
            // The "../" climbs out of the gallery to a file that really exists (copied just
            // above), so the not-found error shows that the path is refused and not merely absent.
            var handler = new ItemDataHandler(new ItemData { Image = "public:../outside.png" }, _gallery, _gallery);

            // Visiting the item with the handler directly, without ProductHandler, raises the
            // single not-found exception instead of an aggregated validation error.
            Assert.Throws<Exceptions.ItemDataImageNotFoundException>(() => Item<PlaceholderItem>(product, "Photo").Accept(handler));
        }

        [Fact]
        public void SizeAndLocationMoveAPlaceholderWithoutContent()
        {
            var product = MakeProduct();
            var itemsData = JsonConvert.DeserializeObject<ItemsData>(@"{
                ""Photo"": { ""location"": { ""x"": 20, ""y"": 110 }, ""size"": { ""width"": 100, ""height"": 50 } }
            }");

            ProductHandler.ApplyProductData(product, itemsData, _gallery, _gallery, null);

            var photo = Item<PlaceholderItem>(product, "Photo");
            Assert.Null(photo.Content);
            // The frame began at (0,100,200,100); location and size replace both its corner and
            // its extent, even though there is no content to carry along.
            Assert.Equal(new RectangleF(20, 110, 100, 50), photo.GetTransformedPath().GetBounds());
        }

        [Fact]
        public void AMistypedWebAddressIsReportedAsAMissingImage()
        {
            var product = MakeProduct();
            var itemsData = JsonConvert.DeserializeObject<ItemsData>(@"{ ""Photo"": { ""image"": ""http//example.com/a.png"" } }");

            // The missing colon makes the path neither a web address nor a gallery file, so even
            // with a remote loader it is reported as an unfound image.
            var error = Assert.Throws<ItemsDataValidationException>(() =>
                ProductHandler.ApplyProductData(product, itemsData, _gallery, _gallery, new ItemHandlers.RemoteImageLoader()));

            Assert.Equal("http//example.com/a.png", Assert.Single(error.ValidationResults.OfType<ItemDataImageNotFoundValidationResult>()).ImagePath);
        }

        [Fact]
        public void InStringPlaceholdersAreFilledByName()
        {
            var product = MakeProduct();
            var title = Item<BoundedTextItem>(product, "Title");
            title.Text = "Dear {{Name}}, see {{Missing}}";
            var itemsData = JsonConvert.DeserializeObject<ItemsData>(@"{ ""placeholders"": { ""Name"": ""Bob"" } }");

            ProductHandler.ApplyProductData(product, itemsData, _gallery, _gallery, null);
            // A placeholder with no matching entry stays as literal braces until
            // RemoveEmptyInterpolationPlaceholders is called.
            Assert.Equal("Dear Bob, see {{Missing}}", title.Text);

            ProductHandler.RemoveEmptyInterpolationPlaceholders(product);
            // Only the placeholder is cut, so the space before it stays.
            Assert.Equal("Dear Bob, see ", title.Text);
        }

        [Fact]
        public void DataForANamedSurfaceWinsOverTheRootData()
        {
            var product = MakeProduct();
            product.Surfaces[0].Name = "Front";
            var itemsData = JsonConvert.DeserializeObject<ItemsData>(@"{
                ""Title"": { ""text"": ""Root"", ""tracking"": 5 },
                ""surfaces"": { ""Front"": { ""title"": { ""text"": ""Front"" } }, ""Back"": { ""Title"": { ""text"": ""Back"" } } }
            }");

            // The surface key "Front" matches the renamed surface, and the lowercase "title" still
            // reaches the item "Title". The "Back" entry matches no surface and must be ignored.
            ProductHandler.ApplyProductData(product, itemsData, _gallery, _gallery, null);

            var title = Item<BoundedTextItem>(product, "Title");
            Assert.Equal("Front", title.Text);
            // Surface data overrides the root only per property: tracking, which is set only at
            // the root, still applies.
            Assert.Equal(5f, title.Tracking);
        }

        private static T Item<T>(Product product, string name) where T : BaseItem
        {
            // Single throws when no item, or more than one item, of type T has the name, so
            // duplicate names in MakeProduct would break every test.
            return product.AllItems.OfType<T>().Single(i => i.Name == name);
        }

        private static Product MakeProduct()
        {
            // The text is built equal to its name, which is what the validation test checks to
            // prove the text was not changed.
            var text = new BoundedTextItem("Title", new RectangleF(10, 20, 300, 40), "DejaVuSans", 14) { Name = "Title" };
            var box = new RectangleItem { SourceRectangle = new RectangleF(5, 5, 50, 60), Name = "Box" };
            // Photo's 200x100 frame at (0,100) drives the image-fitting numbers in the first test.
            var photo = new PlaceholderItem { SourcePath = VoPath.CreateRectanglePath(new RectangleF(0, 100, 200, 100)), Name = "Photo" };
            // Code is 100 pt square, which gives the 209 px barcode width at 150 dpi. Its QR
            // format can be overridden per test before data is applied.
            var code = new PlaceholderItem { SourcePath = VoPath.CreateRectanglePath(new RectangleF(200, 100, 100, 100)), Name = "Code", BarcodeFormat = ZXing.BarcodeFormat.QR_CODE };
            var main = new PrintAreaContainer(new BaseItem[] { box, text, photo, code }) { Name = Utils.MainContainerName };
            // One 400x300 surface with a single print area covering all of it.
            var surface = new Surface(400, 300, null, new Collection<PrintArea> { new PrintArea(new RectangleF(0, 0, 400, 300), new Collection<PrintAreaContainer> { main }) });
            return new Product(null, "Card", new Collection<Surface> { surface });
        }
    }
}
