/*
 * Converts sample designs from the TestData folder (PSD, IDML and PNG) through the container's
 * TemplateConverter. The tests check the resulting product: surface size, print-area bounds, item
 * types, order, names, fonts and geometry. Markers in angle brackets in the designs' layer and
 * frame names choose target containers and permissions, and the checks on names show the markers
 * are left out of the item Name. CopyWithConfig puts a copy of the PSD in a new temporary folder
 * beside a JSON file with the same base name, which the converter reads as per-frame config that
 * overrides markers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Autofac;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using Xunit;
using RgbColor = Aurigma.GraphicsMill.RgbColor;

namespace CustomersCanvas.Core.Tests
{
    /// <summary>
    /// Templates made by TestData/make_templates.py (the PSD at 144 dpi, two pixels a point), converted the way 008 does it.
    /// </summary>
    public class TemplateConverterTests
    {
        private static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData");

        /// <summary>
        /// TemplateConverter is registered without SingleInstance, so each use of this property
        /// resolves a new converter.
        /// </summary>
        private static TemplateConverter Converter => Program.Container.Resolve<TemplateConverter>();

        [Fact]
        public void PsdTemplateBecomesAProduct()
        {
            var product = Converter.Convert(Path.Combine(DataFolder, "template.psd"));

            var surface = Assert.Single(product.Surfaces);
            // The surface is named after the design file and measured in points, and its single
            // print area covers it from the origin.
            Assert.Equal("template.psd", surface.Name);
            Assert.Equal(new SizeF(120, 80), new SizeF(surface.Width, surface.Height));
            var printArea = Assert.Single(surface.PrintAreas);
            Assert.Equal(new RectangleF(0, 0, 120, 80), printArea.Bounds);

            var main = printArea.MainContainer.Items;
            // Main items keep the design's layer order. "Decor/Dot" shows that a layer inside a
            // group takes the group name as a prefix.
            Assert.Equal(new[] { "Picture", "Decor/Dot", "Name", "Slogan" }, main.Select(i => i.Name));
            var photo = (PlaceholderItem) main[0];
            // The placeholder and its image content differ: the content sits 5 points inside the
            // frame on each side. Its source is 80 pixels wide for 40 points, which is two pixels
            // a point.
            AssertRect(new RectangleF(5, 5, 50, 40), photo.GetTransformedRectangle().ToRectangleF());
            var picture = Assert.IsType<ImageItem>(photo.Content);
            AssertRect(new RectangleF(10, 10, 40, 30), picture.GetTransformedRectangle().ToRectangleF());
            Assert.Equal(80, picture.Source.Width);
            AssertRect(new RectangleF(100, 10, 10, 10), ((ImageItem) main[1]).GetTransformedRectangle().ToRectangleF());
            var name = Assert.IsType<PlainTextItem>(main[2]);
            Assert.Equal("Jane Doe", name.Text);
            Assert.Equal("ArialMT", name.Font.PostScriptName);
            Assert.Equal(12, name.Font.Size);
            // Only the left edge is pinned here; the next test checks how the width of point text
            // is measured.
            Assert.Equal(10, name.GetTransformedRectangle().ToRectangleF().X, 1);
            var slogan = Assert.IsType<BoundedTextItem>(main[3]);
            Assert.Contains("Hi there", slogan.Text);
            AssertRect(new RectangleF(65, 50, 50, 20), slogan.GetTransformedRectangle().ToRectangleF());
        }

        [Fact]
        public void PointTextInAFontOfTheMachineIsMeasuredAndDrawnInIt()
        {
            var product = Converter.Convert(Path.Combine(DataFolder, "mono.psd"));

            var name = (PlainTextItem) product.Surfaces[0].PrintAreas[0].MainContainer.Items.Single(i => i.Name == "Name");
            Assert.Equal("DejaVuSansMono", name.Font.PostScriptName);
            var bounds = name.GetTransformedRectangle().ToRectangleF();
            // eight letters of DejaVu Sans Mono, each 1233/2048 of the size, hinted to whole units (DejaVu Sans, the fallback, makes 54)
            Assert.Equal(8 * Math.Round(12 * 1233 / 2048.0), bounds.Width, 1);
            // The proof is 240 by 160 pixels for the 120 by 80 point surface, so point bounds are
            // doubled below to get pixel ranges.
            var path = ProductRenderer.RenderProofImage(product, RenderingConfig.GetDefault(), 0, 0, new Size(240, 160));
            using (var proof = new Bitmap(path))
            {
                // Counts pixels darker than half brightness inside the text box. More than 100
                // shows the glyphs were drawn and not only measured.
                var ink = Enumerable.Range((int) bounds.Left * 2, (int) bounds.Width * 2)
                    .Sum(x => Enumerable.Range((int) bounds.Top * 2, (int) bounds.Height * 2).Count(y => proof.GetPixel(x, y).GetBrightness() < 0.5f));
                Assert.True(ink > 100, ink + " text pixels");
            }
            File.Delete(path);
        }

        [Fact]
        public void IdmlTemplateBecomesAProduct()
        {
            var product = Converter.Convert(Path.Combine(DataFolder, "template.idml"));

            var surface = Assert.Single(product.Surfaces);
            Assert.Equal(new SizeF(200, 100), new SizeF(surface.Width, surface.Height));
            var main = Assert.Single(surface.PrintAreas).MainContainer.Items;
            // Three items: a text frame, an image, and the placeholder frame that the marker test
            // below checks.
            Assert.Equal(3, main.Count);
            var title = Assert.IsType<BoundedTextItem>(main[0]);
            Assert.Equal("Title", title.Name);
            Assert.Equal("Hello IDML", title.Text);
            Assert.Equal(18, title.Font.Size);
            Assert.Equal(new RgbColor(0, 0, 255), title.Color);
            AssertRect(new RectangleF(10, 10, 120, 30), title.GetTransformedRectangle().ToRectangleF());
            var photo = Assert.IsType<ImageItem>(main[1]);
            Assert.Equal("Photo", photo.Name);
            // The linked image's source is 8 pixels wide and ends up in the file cache; its frame
            // is 40 points wide, so the image is scaled.
            Assert.Equal(8, photo.Source.Width);
            Assert.True(Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.FileExists(photo.Source.StorageId));
            AssertRect(new RectangleF(150, 50, 40, 40), photo.GetTransformedRectangle().ToRectangleF());
        }

        [Fact]
        public void PlainImageBecomesABackgroundPlaceholder()
        {
            var product = Converter.Convert(Path.Combine(DataFolder, "image.png"));

            var printArea = Assert.Single(Assert.Single(product.Surfaces).PrintAreas);
            // A plain image gives no main items. The single background placeholder is 8 by 8 for
            // an 8-pixel image, and its content fills the print-area bounds.
            Assert.Empty(printArea.MainContainer.Items);
            var placeholder = Assert.IsType<PlaceholderItem>(Assert.Single(printArea.BgContainer.Items));
            var image = Assert.IsType<ImageItem>(placeholder.Content);
            Assert.Equal(8, image.Source.Width);
            AssertRect(new RectangleF(0, 0, 8, 8), placeholder.GetTransformedRectangle().ToRectangleF());
            AssertRect(printArea.Bounds, image.GetTransformedRectangle().ToRectangleF());
        }

        [Fact]
        public void NameMarkersPlaceItemsAndSetPermissions()
        {
            var printArea = Converter.Convert(Path.Combine(DataFolder, "template.psd")).Surfaces[0].PrintAreas[0];
            // ToDictionary throws on a duplicate key, so this line also requires unique names for
            // main items.
            var main = printArea.MainContainer.Items.Cast<Item>().ToDictionary(i => i.Name);

            // <BG>: a raster becomes a placeholder over the whole print area
            var paper = Assert.IsType<PlaceholderItem>(Assert.Single(printArea.BgContainer.Items));
            Assert.Equal("Paper", paper.Name);
            AssertRect(new RectangleF(0, 0, 120, 80), paper.GetTransformedRectangle().ToRectangleF());
            // <FG><VNP>
            var stamp = (Item) Assert.Single(printArea.FgContainer.Items);
            Assert.Equal("Stamp", stamp.Name);
            // NoPrint is set on the item, and the item sits in the foreground container.
            Assert.True(stamp.VisualizationPermissions.NoPrint);
            // <PH><PAEC_f> on the group: the group's raster and shape make one placeholder
            var photo = (PlaceholderItem) main["Picture"];
            Assert.False(photo.PlaceholderPermissions.AllowEditContent);
            // two markers in one name: <TACT_f><MAD_f>
            var name = (PlainTextItem) main["Name"];
            Assert.False(name.TextPermissions.AllowChangeText);
            Assert.False(name.ManipulationPermissions.AllowDelete);
            // Markers only clear the permissions they name, so horizontal moves stay allowed.
            Assert.True(name.ManipulationPermissions.AllowMoveHorizontal);
            // <MAMH_f>
            var slogan = (BoundedTextItem) main["Slogan"];
            Assert.False(slogan.ManipulationPermissions.AllowMoveHorizontal);
            Assert.True(slogan.TextPermissions.AllowChangeText);
        }

        [Fact]
        public void IdmlFrameNameMarkersMakeAPlaceholder()
        {
            var main = Converter.Convert(Path.Combine(DataFolder, "template.idml")).Surfaces[0].PrintAreas[0].MainContainer.Items;

            // <PH><MAR_f>
            var logo = Assert.IsType<PlaceholderItem>(main[2]);
            Assert.Equal("Logo", logo.Name);
            Assert.False(logo.ManipulationPermissions.AllowRotate);
            AssertRect(new RectangleF(10, 60, 20, 20), logo.GetTransformedRectangle().ToRectangleF());
            var content = Assert.IsType<ImageItem>(logo.Content);
            // The frame is 20 points square at (10, 60). Its image content is 16 points square and
            // shares the frame's top-left corner.
            AssertRect(new RectangleF(10, 60, 16, 16), content.GetTransformedRectangle().ToRectangleF());
            // main[1] is the IDML photo, which has no rotation marker, so rotation stays allowed.
            Assert.True(((Item) main[1]).ManipulationPermissions.AllowRotate);
        }

        [Fact]
        public void TemplateConfigFileBesideTheDesignOverridesMarkers()
        {
            // Config keys are frame names without markers. Name's entry overrides the marker that
            // forbade text changes. Decor's entry sends its layers to a new container named Gold
            // with a spot-colour preview.
            var design = CopyWithConfig("config", @"{ ""Frames"": {
                ""Name"": { ""TextPermissions"": { ""AllowChangeText"": true } },
                ""Decor"": { ""ContainerName"": ""Gold"", ""PreviewSpotColor"": ""#FFD700"" } } }");

            // A SurfaceTemplate with a Location moves the print area to that point. This overload
            // returns a tuple whose first item is the product.
            var template = new SurfaceTemplate { DesignFilename = design, Location = new PointF(100, 50) };
            var printArea = Converter.Convert(new[] { template }).Item1.Surfaces[0].PrintAreas[0];

            Assert.Equal(new PointF(100, 50), printArea.Bounds.Location);
            var name = (PlainTextItem) printArea.MainContainer.Items.Single(i => i.Name == "Name");
            Assert.True(name.TextPermissions.AllowChangeText);
            // The config replaces only the permission it sets, so the marker's ban on deletion
            // still holds.
            Assert.False(name.ManipulationPermissions.AllowDelete);
            var gold = Assert.IsType<SpotColorContainer>(printArea.Containers.Single(c => c.Name == "Gold"));
            // #FFD700 is read as red 255, green 215, blue 0.
            Assert.Equal(new RgbColor(255, 215, 0), gold.PreviewColor);
            Assert.Equal("Dot", Assert.Single(gold.Items).Name);
            // Decor's layer is moved and not copied: no main item ends with Dot any more, and in
            // Gold it is named plain Dot.
            Assert.DoesNotContain(printArea.MainContainer.Items, i => i.Name.EndsWith("Dot"));
        }

        [Fact]
        public void ForceRichTextInTheConfigMakesPointTextRich()
        {
            var design = CopyWithConfig("rich", @"{ ""Frames"": { ""Name"": { ""ForceRichText"": true } } }");

            var name = (BaseTextItem) Converter.Convert(design).Surfaces[0].PrintAreas[0].MainContainer.Items.Single(i => i.Name == "Name");

            Assert.True(name.IsRichText);
        }

        [Fact]
        public void ChannelContainerWithoutTextureOrColourIsRefused()
        {
            var design = CopyWithConfig("bad", @"{ ""Frames"": { ""Decor"": { ""ContainerName"": ""Gold"" } } }");

            // A container name with neither texture nor colour fails. The error arrives wrapped in
            // an AggregateException, and its inner exception names the copied design file.
            var error = Assert.Throws<AggregateException>(() => Converter.Convert(design));

            var parseError = Assert.IsType<TemplateParseException>(error.InnerException);
            Assert.Equal("bad.psd", parseError.DesignName);
        }

        /// <summary>
        /// Each call uses a new temporary folder, so the config files of different tests never
        /// share a folder.
        /// </summary>
        private static string CopyWithConfig(string name, string configJson)
        {
            var folder = Path.Combine(Path.GetTempPath(), "cc-templates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var design = Path.Combine(folder, name + ".psd");
            File.Copy(Path.Combine(DataFolder, "template.psd"), design);
            File.WriteAllText(Path.Combine(folder, name + ".json"), configJson);
            return design;
        }

        /// <summary>
        /// Precision 1 rounds both values to one decimal before comparing, which absorbs small
        /// float error from transforms.
        /// </summary>
        private static void AssertRect(RectangleF expected, RectangleF actual)
        {
            Assert.Equal(expected.X, actual.X, 1);
            Assert.Equal(expected.Y, actual.Y, 1);
            Assert.Equal(expected.Width, actual.Width, 1);
            Assert.Equal(expected.Height, actual.Height, 1);
        }
    }
}
