/*
 * Tests the font listing of CcFontService and the substitution of FontSubstitutionService against
 * DejaVu fonts. Listing tests copy font files from the system folder into the configured fonts
 * folder and rescan it, and Dispose deletes the copies and rescans after every test. Each test
 * builds a small product from text items and a TestConfiguration that chooses whether requested
 * names are PostScript names or families and whether missing fonts are replaced by DejaVuSans.
 * Substitution is checked both on the plain font of an item and on the spans of rich text markup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using Xunit;
using FontSubstitution = CustomersCanvas.Core.FontSubstitutionService.FontSubstitutionService;

namespace CustomersCanvas.Core.Tests
{
    public class FontServiceTests : IDisposable
    {
        /// <summary>
        /// The tests need the DejaVu TrueType fonts installed in this folder; CopyFont copies from
        /// here into the fonts folder under test.
        /// </summary>
        private const string SystemFonts = "/usr/share/fonts/truetype/dejavu/";
        /// <summary>
        /// CopyFont writes into this folder and Dispose deletes what was written.
        /// </summary>
        private readonly string _fontsFolder = Configuration.Instance.FontsFolder;
        private readonly List<string> _copied = new List<string>();

        public FontServiceTests()
        {
            // The container is evaluated and discarded only to make sure it has been created
            // before each test.
            _ = Program.Container;
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test; the copied font files are deleted first, then a
            // new service rescans the folder without them.
            _copied.ForEach(File.Delete);
            new CcFontService(new TestConfiguration { SubstitutionFontPostScriptName = "DejaVuSans" }).UpdateLocalFonts();
        }

        [Fact]
        public void FontsOfTheFolderAreListedByPostScriptNameAndARescanFindsANewFile()
        {
            var service = new CcFontService(new TestConfiguration { SubstitutionFontPostScriptName = "DejaVuSans" });
            var product = Product(new PlainTextItem("Hi", new PointF(10, 10), "DejaVuSansMono", 12) { Name = "Title" });
            // The font is copied before the rescan, so the first listing already includes it.
            CopyFont("DejaVuSansMono.ttf");
            service.UpdateLocalFonts();

            // "*" asks for every font; the single face of DejaVu Sans Mono comes from the copied
            // file, so it is not a system font, and it is marked as default.
            var fonts = service.CreateProductAvailableFonts(product, new[] { "*" }, null, "DejaVuSansMono");
            var mono = Assert.Single(fonts["DejaVu Sans Mono"]);
            Assert.Equal("DejaVuSansMono", mono.PostScriptName);
            Assert.False(mono.System);
            Assert.True(mono.Default);
            Assert.False(fonts.ContainsKey("DejaVu Serif"));

            // The serif file is copied without a rescan: the next listing must not contain it,
            // showing that listings come from the last scan rather than from the disk.
            CopyFont("DejaVuSerif-Bold.ttf");
            Assert.False(service.CreateProductAvailableFonts(product, new[] { "*" }, null, "DejaVuSansMono").ContainsKey("DejaVu Serif"));
            service.UpdateLocalFonts();

            fonts = service.CreateProductAvailableFonts(product, new[] { "*" }, null, "DejaVuSansMono");
            // After the rescan the bold face is listed with its style and is not a system font,
            // both in the family list and in the lookup by PostScript name.
            var serif = Assert.Single(fonts["DejaVu Serif"]);
            Assert.Equal("DejaVuSerif-Bold", serif.PostScriptName);
            Assert.Equal("Bold", serif.Style);
            Assert.False(serif.System);
            Assert.False(service.AllFontsByPsName["DejaVuSerif-Bold"].System);
        }

        [Fact]
        public void RequestedFontsAreTakenByPostScriptNameOrByFamilyAsConfigured()
        {
            var product = Product(new PlainTextItem("Hi", new PointF(10, 10), "DejaVuSans", 12) { Name = "Title" });

            // Without LoadFontListAsPostScriptNames set to false the requested names are
            // PostScript names: the unknown NoSuchFont is dropped, only the bold serif face is
            // taken, and DejaVu Sans appears with its regular face marked as default, giving two
            // families.
            var byPsName = new CcFontService(new TestConfiguration { SubstitutionFontPostScriptName = "DejaVuSans" }).CreateProductAvailableFonts(product, new[] { "DejaVuSerif-Bold", "NoSuchFont" }, "DejaVuSans");
            Assert.Equal(new[] { "DejaVuSerif-Bold" }, byPsName["DejaVu Serif"].Select(f => f.PostScriptName));
            Assert.Equal(new[] { "DejaVuSans" }, byPsName["DejaVu Sans"].Select(f => f.PostScriptName));
            Assert.True(byPsName["DejaVu Sans"].Single().Default);
            Assert.Equal(2, byPsName.Count);

            // With LoadFontListAsPostScriptNames false the names are families and each brings its
            // faces: DejaVu Serif yields the regular and bold faces, and DejaVu Sans comes with
            // its bold face too.
            var byFamily = new CcFontService(new TestConfiguration { LoadFontListAsPostScriptNames = false, SubstitutionFontPostScriptName = "DejaVuSans" }).CreateProductAvailableFonts(product, new[] { "DejaVu Serif" }, "DejaVuSans");
            Assert.Contains("DejaVuSerif-Bold", byFamily["DejaVu Serif"].Select(f => f.PostScriptName));
            Assert.Contains("DejaVuSerif", byFamily["DejaVu Serif"].Select(f => f.PostScriptName));
            Assert.Contains("DejaVuSans-Bold", byFamily["DejaVu Sans"].Select(f => f.PostScriptName));
        }

        [Fact]
        public void AMissingFontOfTheProductDoesNotStopTheFontListByFamily()
        {
            // The product's only font exists neither on disk nor among the system fonts.
            var product = Product(new PlainTextItem("Hi", new PointF(10, 10), "NoSuchFont-Regular", 12) { Name = "Title" });

            // The listing must still succeed, and the missing name does not become a family key.
            var byFamily = new CcFontService(new TestConfiguration { LoadFontListAsPostScriptNames = false, SubstitutionFontPostScriptName = "DejaVuSans" }).CreateProductAvailableFonts(product, new[] { "DejaVu Serif" }, "DejaVuSans");

            Assert.Contains("DejaVuSerif", byFamily["DejaVu Serif"].Select(f => f.PostScriptName));
            Assert.False(byFamily.ContainsKey("NoSuchFont-Regular"));
        }

        [Fact]
        public void MissingFontsAreSubstitutedAsConfigured()
        {
            // The items cover a missing PostScript name, a present one, an item with no PostScript
            // name but a family and style, and rich text whose span names an absent font.
            var missing = new PlainTextItem("a", new PointF(0, 0), "NoSuchFont-Regular", 12) { Name = "Missing" };
            var present = new PlainTextItem("b", new PointF(0, 20), "DejaVuSerif", 12) { Name = "Present" };
            var byStyle = new PlainTextItem("c", new PointF(0, 40), "", 12) { Name = "ByStyle" };
            byStyle.Font.Family = "DejaVu Serif";
            byStyle.Font.Style = "Bold";
            var rich = new PlainTextItem("<p><span style=\"font-name:GoneFont;font-size:12\">d</span></p>", new PointF(0, 60), "DejaVuSans", 12) { Name = "Rich", IsRichText = true };
            var product = Product(missing, present, byStyle, rich);
            var configuration = new TestConfiguration { FontSubstitutionEnabled = true, SubstitutionFontPostScriptName = "DejaVuSans" };
            // The substitution service gets its own font service with substitution on and
            // DejaVuSans as the replacement.
            var service = new FontSubstitution(new CcFontService(configuration), configuration);

            // SubstituteFonts returns the missing names; their order is not fixed, so they are
            // sorted before comparing.
            var reported = service.SubstituteFonts(product);

            Assert.Equal(new[] { "GoneFont", "NoSuchFont-Regular" }, reported.OrderBy(f => f));
            Assert.Equal("DejaVuSans", missing.Font.PostScriptName);
            Assert.Equal("DejaVuSerif", present.Font.PostScriptName);
            // Family and style resolve to the bold serif face, and the family is then cleared so
            // the PostScript name is the only font reference left.
            Assert.Equal("DejaVuSerif-Bold", byStyle.Font.PostScriptName);
            Assert.Null(byStyle.Font.Family);
            // Inside rich text the span's font-name is rewritten to the replacement, after which
            // every font of the item counts as available.
            Assert.Contains("font-name:DejaVuSans;", rich.Text);
            Assert.True(service.AllFontsAvalible(rich));
        }

        [Fact]
        public void WithSubstitutionOffAMissingFontIsReportedAndKept()
        {
            var missing = new PlainTextItem("a", new PointF(0, 0), "NoSuchFont-Regular", 12) { Name = "Missing" };
            var configuration = new TestConfiguration { FontSubstitutionEnabled = false, SubstitutionFontPostScriptName = "DejaVuSans" };
            var service = new FontSubstitution(new CcFontService(configuration), configuration);

            // With substitution off the missing font is still detected and reported, but the item
            // keeps it.
            Assert.False(service.AllFontsAvalible(missing));
            Assert.Equal(new[] { "NoSuchFont-Regular" }, service.SubstituteFonts(missing));
            Assert.Equal("NoSuchFont-Regular", missing.Font.PostScriptName);
        }

        [Fact]
        public void WithSubstitutionOffAMissingFamilyAndStyleOfARichTextSpanAreKept()
        {
            var rich = new PlainTextItem("<p><span style=\"font-family:Gone Family;font-style:Bold;font-size:12\">d</span></p>", new PointF(0, 0), "DejaVuSans", 12) { Name = "Rich", IsRichText = true };
            var configuration = new TestConfiguration { FontSubstitutionEnabled = false, SubstitutionFontPostScriptName = "DejaVuSans" };
            var service = new FontSubstitution(new CcFontService(configuration), configuration);

            // The span names an absent family and style; with substitution off both values stay in
            // the markup unchanged.
            service.SubstituteFonts(rich);

            Assert.Contains("font-family:Gone Family;", rich.Text);
            Assert.Contains("font-style:Bold;", rich.Text);
        }

        /// <summary>
        /// Copies one file from the system folder, overwriting an earlier copy, and records it for
        /// Dispose.
        /// </summary>
        private void CopyFont(string file)
        {
            Directory.CreateDirectory(_fontsFolder);
            var target = System.IO.Path.Combine(_fontsFolder, file);
            File.Copy(SystemFonts + file, target, true);
            _copied.Add(target);
        }

        /// <summary>
        /// Builds a product of one 400 by 300 surface with a single print area covering it, whose
        /// main container holds the given items.
        /// </summary>
        private static Product Product(params BaseItem[] items)
        {
            var main = new PrintAreaContainer(items) { Name = Utils.MainContainerName };
            var surface = new Surface(400, 300, null, new Collection<PrintArea> { new PrintArea(new RectangleF(0, 0, 400, 300), new Collection<PrintAreaContainer> { main }) });
            return new Product(null, "Card", new Collection<Surface> { surface });
        }
    }
}
