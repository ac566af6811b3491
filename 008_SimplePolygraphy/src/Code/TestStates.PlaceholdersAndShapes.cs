/*
 * Builds sample SpState products for tests. One product holds four kinds of text placeholders in a
 * single print area container. Two others each wrap one shape, whose path comes either from an
 * inline SVG string or from a file under the test resources folder. Every call constructs new
 * objects.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using System;
using System.Drawing;
using PointF = System.Drawing.PointF;
using Utils = CustomersCanvas.Core.Utils;

namespace SimplePolygraphy.Code
{
    public static partial class TestStates
    {
        /// <summary>
        /// Resolved once, when the class is initialised. The CC_TESTRESOURCES_PATH environment
        /// variable wins; otherwise the first non-null result of the two helpers is used, relative
        /// to the web application and then to the executing assembly.
        /// </summary>
        public static string TestResourcesPath = Environment.GetEnvironmentVariable("CC_TESTRESOURCES_PATH")
                                                          ?? CombineWithWebAppPath(@"..\TestResources")
                                                          ?? CombineWithExecutionAssemblyPath(@"..\..\..\TestResources");


        public static SpState GetTextsPlaceholdersProduct()
        {
            // Every item goes into the container named Utils.MainContainerName, which is the only
            // container of the single print area built below.
            var mainContainer = new PrintAreaContainer { Name = Utils.MainContainerName };
            var items = mainContainer.Items;
            // Vertical, rotated by -10 degrees and scaled unevenly; its text is placed by a
            // baseline point rather than by a rectangle.
            items.Add(new PlainTextItem
            {
                Text = "Lorem ipsum dolor\n sit amet",
                BaselineLocation = new PointF(100f, 400f),
                Font = { PostScriptName = "ArialMT", Size = 30f },
                VerticalScale = 1.5f,
                HorizontalScale = 0.9f,
                Transform = { Angle = -10 },
                IsVertical = true,
                Name = "plainText",
                IsTextPlaceholder = true
            });
            items.Add(new BoundedTextItem
            {
                Text = "Lorem ipsum dolor sit amet",
                SourceRectangle = new RectangleF(300, 100, 100, 500),
                Font = { PostScriptName = "ArialMT", Size = 45f },
                VerticalScale = 0.8f,
                HorizontalScale = 1.2f,
                Transform = { Angle = 20 },
                IsTextPlaceholder = true,
                Name = "boundedText"
            });
            // Right-aligned text with an explicit line break, inside a 400 by 300 rectangle.
            items.Add(new AutoScaledTextItem("")
            {
                Text = "Lorem ip\nsum",
                SourceRectangle = new RectangleF(550, 100, 400, 300),
                Font = { PostScriptName = "ArialMT", Size = 45 },
                IsTextPlaceholder = true,
                Alignment = TextAlignment.Right,
                Name = "autoScaledText"
            });
            // A closed pentagon with five distinct vertices; the final LineTo returns to the
            // starting point. The item's transform shifts it by 500 on both axes, so its
            // coordinates of about 33 to 271 end up at about 533 to 771.
            var boundingPath = new Path();
            boundingPath.MoveTo(261.326f, 240.005f);
            boundingPath.LineTo(114.476f, 277.984f);
            boundingPath.LineTo(32.977f, 150.058f);
            boundingPath.LineTo(129.457f, 33.016f);
            boundingPath.LineTo(270.583f, 88.606f);
            boundingPath.LineTo(261.326f, 240.005f);
            items.Add(new PathBoundedTextItem("")
            {
                Text = "Lorem ipsum dolor sit amet",
                BoundingPaths = new[] { boundingPath },
                Font = { PostScriptName = "ArialMT", Size = 26f },
                IsTextPlaceholder = true,
                Transform =
                {
                    TranslateX = 500,
                    TranslateY = 500
                },
                Name = "pathBoundedText"
            });

            // One 1000 by 1000 surface, with a single print area covering all of it.
            var product = new Product(null, "VerticalTextsProduct", new Collection<Surface>
            {
                new Surface(1000, 1000, null, new Collection<PrintArea>
                {
                    new PrintArea(new RectangleF(0, 0, 1000, 1000), new Collection<PrintAreaContainer> {mainContainer} )
                })
            });
            return new SpState { Product = product };
        }

        /// <summary>
        /// The path is defined inline: one move, three cubic curves and a close.
        /// </summary>
        public static SpState GetShortPathShapeItemProduct()
        {
            return CreateSingleItemProduct(
                new ShapeItem(
                    Path.FromSvgString("M 117.3542 60.79129 C 117.3542 49.75529 100.1641 40.80905 78.9608 40.80905 C 57.75585 40.80905 40.56581 49.75529 40.56581 60.79129 C 101.4073 80.10604 117.3542 71.41891 117.3542 60.79129 Z")
                ), "ShortPathProduct");
        }
        /// <summary>
        /// Reads path.txt from TestResourcesPath on every call; File.ReadAllText throws if the
        /// folder or the file does not exist.
        /// </summary>
        public static SpState GetLongPathShapeItemProduct()
        {
            return CreateSingleItemProduct(
                new ShapeItem(
                    Path.FromSvgString(
                        System.IO.File.ReadAllText(System.IO.Path.Combine(TestResourcesPath, "path.txt"))
                        )
                ), "LongPathProduct");
        }
    }
}
