/*
 * Builds in-memory product states for tests, each wrapped in an SpState. GetWarningProduct and
 * GetMultiselectionProduct build one 800×800 surface with a full-surface print area and attach
 * containers and items to it step by step. GetTransformedTextShiftedPrintAreaProduct only creates
 * two rotated, scaled text items and passes them to GetShiftedPrintAreaProduct. GetEmptyProduct
 * fills its collections first and hands them to the constructors. Image items register their
 * resource file through FileCache.AddFile under TestResourcesPath before the item is created from
 * the returned path.
 */
using System.Drawing;
using System.IO;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using ImageItem = CustomersCanvas.Core.ProductModel.Items.ImageItem;
using Item = CustomersCanvas.Core.ProductModel.Items.Item;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
using PointF = System.Drawing.PointF;
using Utils = CustomersCanvas.Core.Utils;

namespace SimplePolygraphy.Code
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    public static partial class TestStates
    {
        /// <summary>
        /// Places pairs of items just either side of each warning condition: out of region, safety
        /// lines, image resolution against hiResDpi, and bounded-text crop. Out-of-region warnings
        /// are switched off for the images and bounded texts, so those items test only their own
        /// condition.
        /// </summary>
        public static Serialization.LongTimeStorage.SpState GetWarningProduct(int hiResDpi)
        {
            var product = new CustomersCanvas.Core.Model.Product(
                null,
                "",
                null);
            var surface = new CustomersCanvas.Core.Model.Surface(800, 800, null, null);
            product.Surfaces.Add(surface);

            var printArea = new CustomersCanvas.Core.Model.PrintArea(
                new RectangleF?(new RectangleF(0, 0, surface.Width, surface.Height)),
                null,
                null,
                null);
            // The safety line sits on the same print area as every container, so the texts placed
            // near the top edge are the ones that can cross it.
            var safetyLineWarning = new CustomersCanvas.Core.Model.SafetyLine() { Margin = new CustomersCanvas.Core.Model.Margin(10, 70), StepPx = 3 };
            printArea.SafetyLines.Add(safetyLineWarning);
            surface.PrintAreas.Add(printArea);

            var bgCont = new CustomersCanvas.Core.Model.PrintAreaContainer { Name = Utils.BgContainerName };
            // The main container's region is only the top-right quadrant (x 400–800, y 0–400).
            // Items placed left of x = 400 or below y = 400 fall outside it.
            var nonWarningRegion = new RectangleF(400, 0, 400, 400);
            var mainCont = new CustomersCanvas.Core.Model.PrintAreaContainer { Name = Utils.MainContainerName, Region = nonWarningRegion };
            printArea.Containers.Add(bgCont);
            printArea.Containers.Add(mainCont);

            // The locked full-surface white rectangle and the CadetBlue rectangle over
            // nonWarningRegion make the valid region visible. Locking keeps these rectangles from
            // being selected or moved with the test items.
            bgCont.Items.Add(new RectangleItem { SourceRectangle = new RectangleF(0, 0, surface.Width, surface.Height), FillColor = RgbColor.White, Locked = true });
            bgCont.Items.Add(new RectangleItem { SourceRectangle = nonWarningRegion, FillColor = RgbColor.CadetBlue, Locked = true });

            var imgPath = FileCache.AddFile(System.IO.Path.Combine(TestResourcesPath, @"test2.png"));
            var img = new ImageItem(imgPath, new PointF(200, 500)) { ImagePermissions = { AllowChangeImage = false }, Name = "Image with warning", FrontendPermissions = new FrontendPermissions() { ShowOutOfRegionWarning = false} };
            // 72 × pixels / hiResDpi is the size in points at which the image reaches exactly
            // hiResDpi. For example, 1200 px at 300 dpi gives 288 pt. Widening to 289 pt drops the
            // effective resolution to about 299 dpi, just under the threshold, so this image gets
            // the warning.
            img.SetWidth((72f * img.Source.Width.Value / hiResDpi) + 1);
            img.SetHeight((72f * img.Source.Height.Value / hiResDpi) + 1);
            mainCont.Items.Add(img);

            var img2 = new ImageItem(imgPath, new PointF(400, 500)) { ImagePermissions = { AllowChangeImage = false }, Name = "Image without warning", FrontendPermissions = new FrontendPermissions() { ShowOutOfRegionWarning = false} };
            mainCont.Items.Add(img2);
            // Uses img.Source rather than img2.Source, which gives the same numbers because both
            // items load the same file. Shrinking to 287 pt in the 300 dpi example gives about 301
            // dpi, which stays above the threshold.
            img2.SetWidth((72f * img.Source.Width.Value / hiResDpi) - 1);
            img2.SetHeight((72f * img.Source.Height.Value / hiResDpi) - 1);

            // The baseline at x = 40 lies left of the region, and the second line of text is meant
            // to trigger the safety-line warning as well. Text and OriginalText differ here, so
            // the displayed text is not the original one.
            var text1 = new PlainTextItem() { Text = "With region warning\nWith safety lines warning", OriginalText = "With region warning", BaselineLocation = new PointF(40, 30), Font = { PostScriptName = "ArialMT", Size = 25 }, Color = RgbColor.Black };
            mainCont.Items.Add(text1);

            var text1_2 = new PlainTextItem() { Text = "With region warning", OriginalText = "Text without warning", BaselineLocation = new PointF(40, 150), Font = { PostScriptName = "ArialMT", Size = 25 }, Color = RgbColor.Black };
            mainCont.Items.Add(text1_2);

            // The baseline at x = 410 is inside the region, so only the safety-line check near the
            // top edge applies.
            var text2 = new PlainTextItem() { Text = "With safety lines warning", OriginalText = "Text with warning", BaselineLocation = new PointF(410, 30), Font = { PostScriptName = "ArialMT", Size = 25 }, Color = RgbColor.Black };
            mainCont.Items.Add(text2);

            // Inside the region and lower down at y = 150, this text is the control case with no
            // warning.
            var text3 = new PlainTextItem() { Text = "Text without warning", OriginalText = "Text without warning", BaselineLocation = new PointF(410, 150), Font = { PostScriptName = "ArialMT", Size = 25 }, Color = RgbColor.Black };
            mainCont.Items.Add(text3);

            // A 300 × 30 box at size 25 cannot fit this padded string, so with CheckTextCrop on,
            // the text is cropped and flagged. text4_2 uses the same box with shorter text that
            // fits.
            var text4 = new BoundedTextItem() { Text = "Text with crop warning          !!!!!!!!!!!!!!!!!!!!!", TextRectangle = new RectangleF(40, 300, 300, 30), Font = { PostScriptName = "ArialMT", Size = 25 }, CheckTextCrop = true, FrontendPermissions = new FrontendPermissions() { ShowOutOfRegionWarning = false} };
            mainCont.Items.Add(text4);

            var text4_2 = new BoundedTextItem() { Text = "Text without crop warning", TextRectangle = new RectangleF(40, 350, 300, 30), Font = { PostScriptName = "ArialMT", Size = 25 }, CheckTextCrop = true, FrontendPermissions = new FrontendPermissions() { ShowOutOfRegionWarning = false} };
            mainCont.Items.Add(text4_2);

            return new Serialization.LongTimeStorage.SpState()
            {
                Product = product
            };
        }

        /// <summary>
        /// Mixes selectable items in two states: one image and one text keep default permissions,
        /// while their counterparts get permission objects built with false. Multiselection can
        /// then be checked against both kinds at once.
        /// </summary>
        public static Serialization.LongTimeStorage.SpState GetMultiselectionProduct()
        {
            var product = new CustomersCanvas.Core.Model.Product(
                null,
                "",
                null);
            var surface = new CustomersCanvas.Core.Model.Surface(800, 800, null, null);
            product.Surfaces.Add(surface);

            var printArea = new CustomersCanvas.Core.Model.PrintArea(
                new RectangleF?(new RectangleF(0, 0, surface.Width, surface.Height)),
                null,
                null,
                null);
            surface.PrintAreas.Add(printArea);

            var cont = new CustomersCanvas.Core.Model.PrintAreaContainer { Name = Utils.MainContainerName };
            printArea.Containers.Add(cont);

            var imgPath = FileCache.AddFile(System.IO.Path.Combine(TestResourcesPath, @"test1.jpg"));
            var img = new ImageItem(imgPath, new PointF(200, 500), 200) { Name = "Permissions = true" };
            cont.Items.Add(img);

            // Both shape and item permissions are disabled, so this image differs from the first
            // in permissions and position only.
            var img2 = new ImageItem(imgPath, new PointF(500, 500), 200) { ShapePermissions = new ShapePermissions(false), ItemPermissions = new ItemPermissions(false), Name = "Permissions = false" };
            cont.Items.Add(img2);

            var text1 = new PlainTextItem() { Text = "Permissions = true", OriginalText = "Permissions = true", BaselineLocation = new PointF(10, 30), Font = { PostScriptName = "ArialMT", Size = 25 }, Color = RgbColor.Black };
            cont.Items.Add(text1);

            // Text and item permissions are both disabled, matching the disabled image.
            var text2 = new PlainTextItem() { Text = "Permissions = false", OriginalText = "Permissions = false", BaselineLocation = new PointF(60, 90), Font = { PostScriptName = "ArialMT", Size = 25 }, Color = RgbColor.Black, TextPermissions = new TextPermissions(false), ItemPermissions = new ItemPermissions(false) };
            cont.Items.Add(text2);

            return new Serialization.LongTimeStorage.SpState()
            {
                Product = product
            };
        }

        /// <summary>
        /// Pairs a multi-line plain text rotated −90° with a curved text rotated 345°, both with
        /// non-uniform scale. The shifted-print-area builder receives them with offsets 100 and
        /// 100, a product name and a true flag.
        /// </summary>
        public static Serialization.LongTimeStorage.SpState GetTransformedTextShiftedPrintAreaProduct()
        {
            //item 1
            var textItem = new PlainTextItem()
            {
                Text = "Lorem ipsum dolor sit amet,\nconsectetur adipisicing elit,\nsed do eiusmod tempor incididunt\nut labore et dolore magna aliqua",
                BaselineLocation = new PointF(120, 320),
                Font = { PostScriptName = "ArialMT", Size = 45 },
                VerticalScale = 1.5f,
                HorizontalScale = 0.9f,
                Transform = { Angle = -90 },
                Name = "plainText"
            };

            //item 2
            var pathString = new Path();
            pathString.MoveTo(20, 40);
            // A quadratic curve from (20, 40) through control point (20, 375) to (775, 40) sags
            // downward across nearly the full 800 px width, giving the curved text a long
            // asymmetric path.
            pathString.QuadraticTo(20, 375, 775, 40);

            var curvedTextItem = new CurvedTextItem()
            {
                Text = "Lorem ipsum dolor sit amet",
                TextPath = pathString,
                Font = { PostScriptName = "ArialMT", Size = 45 },
                VerticalScale = 1.5f,
                HorizontalScale = 0.9f,
                Transform = { Angle = 345 },
                Name = "curvedText"
            };

            return GetShiftedPrintAreaProduct(100, 100, new Item[] { textItem, curvedTextItem}, "TransformedTextShiftedPrintAreaProduct", true);
        }

        /// <summary>
        /// Unlike the other builders, this one gives the product an id and a 1000 × 1000 surface.
        /// The print area covers only its top-left 800 × 800, and the single main container is left
        /// without items.
        /// </summary>
        public static Serialization.LongTimeStorage.SpState GetEmptyProduct()
        {
            string productId = "EmptyProduct";
            string productImage = "";
            Collection<CustomersCanvas.Core.Model.Surface> productSurfaces = new Collection<CustomersCanvas.Core.Model.Surface>();

            Collection<CustomersCanvas.Core.Model.PrintArea> surfacePrintAreas = new Collection<CustomersCanvas.Core.Model.PrintArea>();
            Collection<CustomersCanvas.Core.Model.PrintAreaContainer> printAreaContainers = new Collection<CustomersCanvas.Core.Model.PrintAreaContainer>();
            printAreaContainers.Add(new CustomersCanvas.Core.Model.PrintAreaContainer { Name = Utils.MainContainerName });
            // Containers are supplied through the constructor rather than added afterwards, so the
            // collection must be filled before this call.
            surfacePrintAreas.Add(new CustomersCanvas.Core.Model.PrintArea(new RectangleF?(new RectangleF(0, 0, 800, 800)), printAreaContainers, null, null));

            productSurfaces.Add(new CustomersCanvas.Core.Model.Surface(1000, 1000, null, surfacePrintAreas));

            var product = new CustomersCanvas.Core.Model.Product(productId, productImage, productSurfaces);
            // Passes the product to the SpState constructor instead of setting Product in an
            // initializer as the other builders do.
            var spState = new Serialization.LongTimeStorage.SpState(product);
            return spState;
        }
    }
}
