/*
 * Builds a sample product state for tests: a product with one rotated 2500 by 1000 surface, a
 * single print area spanning it, background, main and foreground containers, a mix of vector items
 * with many non-default properties, and per-surface rendering settings. Most items in the main
 * container are placed by a closure that reads the bounds of whichever item was added last, so
 * each placement depends on the insertion order above it. The forClient flag drops the grid, the
 * polyline and the two empty path-bounded texts, which also moves items placed relative to them.
 * Image, barcode and PDF files are registered in the file cache first, and the returned storage
 * ids are passed to the items.
 */
namespace SimplePolygraphy.Code
{
    using Aurigma.GraphicsMill;
    using Aurigma.GraphicsMill.AdvancedDrawing;
    using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
    using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
    using Aurigma.GraphicsMill.Codecs;
    using Aurigma.GraphicsMill.Transforms;
    using CustomersCanvas.Core.Model;
    using CustomersCanvas.Core.ProductModel.Items;
    using static CustomersCanvas.Core.RenderingConfig;
    using SimplePolygraphy.Code.Serialization.LongTimeStorage;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using ZXing;
    using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
    using PointF = System.Drawing.PointF;

    public static partial class TestStates
    {
        /// <summary>
        /// Returns a new state on each call, because the product id comes from a fresh GUID and the
        /// test files are added to the cache again; passing true leaves out four items and so
        /// changes the layout of those placed after them.
        /// </summary>
        public static SpState GetSampleState(bool forClient = false)
        {
            // File cache used to register the test resources; each AddFile call returns the
            // storage id that an image, placeholder content or barcode item then references.
            var fc = Configuration.FileCache;
            // A fresh GUID per call, so states built by separate calls differ in product id.
            var uid = Guid.NewGuid();
            var spState = new SpState(
                new Product(uid.ToString(), "Тестовый продукт", null)
            );
            spState.Product.Tags.Add("tag_name", "tag_value");
            
            // Width 2500 and height 1000 are reused below to size the print area and background
            // and to place items by fractions, such as 0.075 × 2500 = 187.5.
            var surface = new Surface(2500, 1000)
            {
                Name = "surface1",
                RotateAngle = 90
            };
            spState.Product.Surfaces.Add(surface);

            // Bounds equal the whole surface, 0,0 with size 2500 by 1000, so the print area and
            // the background rectangle cover the same extent.
            var printArea = new PrintArea(bounds: new RectangleF(0, 0, surface.Width, surface.Height))
            {
                Name = "main_printarea"
            };

            // One safety line with a margin of 15, a main and an alternate colour, a step of 5 and
            // a width of 2 pixels, bound to the PDF crop box.
            printArea.SafetyLines.Add(
                new SafetyLine(
                    name: "test",
                    margin: 15,
                    color: RgbColor.Aqua,
                    altColor: RgbColor.Beige,
                    stepPx: 5,
                    widthPx: 2)
                {
                    PdfBox = PdfBox.Crop,
                }
            );

            surface.PrintAreas.Add(printArea);

            // Names come from the shared utility constants rather than literals, so the three
            // containers carry the names the core library defines for background, main and
            // foreground.
            var bgContainer = new PrintAreaContainer { Name = CustomersCanvas.Core.Utils.BgContainerName };
            // The main region is inset 100 on every side: origin 100,100 with size 2500 - 200 =
            // 2300 by 1000 - 200 = 800.
            var mainContainer = new PrintAreaContainer
            {
                Name = CustomersCanvas.Core.Utils.MainContainerName,
                Region = new RectangleF(100, 100, surface.Width - 200, surface.Height - 200),
            };
            var fgContainer = new PrintAreaContainer { Name = CustomersCanvas.Core.Utils.FgContainerName };

            // Containers are added background, main, foreground in that order; only the red
            // "OnTop" square and the locked background rectangle live outside the main container.
            printArea.Containers.Add(bgContainer);
            printArea.Containers.Add(mainContainer);
            printArea.Containers.Add(fgContainer);

            fgContainer.Items.Add(new RectangleItem
                {
                    SourceRectangle = new RectangleF(200, 200, 200, 200),
                    FillColor = RgbColor.Red,
                    Name = "OnTop"
                }
            );

            // Locked rectangle spanning the full 2500 by 1000 surface, the same extent as the
            // print area.
            bgContainer.Items.Add(new RectangleItem
                {
                    SourceRectangle = new RectangleF(0, 0, surface.Width, surface.Height),
                    FillColor = RgbColor.DarkGray,
                    Locked = true,
                    Name = "BG"
                }
            );

            // Source rectangle starts at 0.075 × 2500 = 187.5, 0.075 × 1000 = 75 with size 90 by
            // 120 and is rotated 45 degrees; each permission block switches off one ability, and
            // NoPrint is set. As the first item in main it is the anchor for the plain text below.
            var rectItem = new RectangleItem
            {
                SourceRectangle = new RectangleF(0.075f * surface.Width, 0.075f * surface.Height, 90, 120),
                FillColor = new CmykColor(0, 255, 0, 0),
                Transform =
                {
                    Angle = 45
                },
                ManipulationPermissions =
                {
                    AllowDelete = false
                },
                VisualizationPermissions =
                {
                    NoPrint = true,
                },
                ItemPermissions =
                {
                    AllowZOrderChange = false
                },
                ShapePermissions =
                {
                    AllowChangeBorderColor = false
                },
                FrontendPermissions = new FrontendPermissions(true)
                {
                    DisplayInObjectInspector = false,
                },
                TextWrappingMode = TextWrappingMode.Always,
                Name = "rectangle"
            };
            mainContainer.Items.Add(rectItem);

            // Evaluated anew on every call, it returns the Bounds of the last Item currently in
            // the main container, or an empty rectangle at the origin when there is none. Calls
            // inside an initializer run before that item is added, so they see its predecessor,
            // and repeated calls within one initializer agree. Conditional adds and items built
            // but never added change what later calls return.
            Func<RectangleF> findMaxRightUsedPlace =
                () =>
                    mainContainer.Items.OfType<Item>().LastOrDefault()?.Bounds ??
                    new RectangleF(0, 0, 0, 0);

            // plain text
            var plainTextItem = new PlainTextItem (
                    "Lorem ipsum dolor sit amet,\nconsectetur adipisicing elit,\nsed do eiusmod tempor incididunt\nut labore et dolore magna aliqua"
                ) {
                    BaselineLocation = new PointF(findMaxRightUsedPlace().Right + 10, findMaxRightUsedPlace().Top + 90),
                    Font =
                    {
                         PostScriptName = "ArialMT",
                         Size = 45,
                    },
                    Color = RgbColor.Black,
                    
                    Tracking = 50.5f,
                    Leading = 50.1f,
                    TextPermissions =
                    {
                        AllowChangeFont = false,
                    },
                    
                    OriginalText =
                        "Lorem ipsum dolor sit amet,\nconsectetur adipisicing elit,\nsed do eiusmod tempor incididunt\nut labore et dolore magna aliqua",
                    Placeholders = new List<InStringPlaceholder>
                    {
                        new InStringPlaceholder
                        {
                            // Each Id embeds the placeholder name and mask in bracketed form, and
                            // Value is an underscore pattern the same length as the mask, e.g.
                            // 999-999-9999 against ___-___-____, both 12 characters.
                            Id = "[#PhoneNumber#999-999-9999]",
                            Name = "PhoneNumber",
                            Mask = "999-999-9999",
                            Value = "___-___-____"
                        },
                        new InStringPlaceholder
                        {
                            Id = "[#SSN#999-99-9999]",
                            Name = "SSN",
                            Mask = "999-99-9999",
                            Value = "___-__-____"
                        },
                    },
                    
                    VerticalScale = 1.5f,
                    HorizontalScale = .9f,
                    
                    Transform =
                    {
                        Angle = -10,
                    },
                    Name = "plainText",
                    Opacity = 0.5f,
                    Stroke = new BaseTextVObject.StrokeSettings(),
                    Shadow = new BaseTextVObject.ShadowSettings(),
                    PreviewScale = 2f,
                };
            // Its baseline was set 10 right of the rectangle's bounds and 90 below their top; once
            // added, the text becomes the anchor for the dashed line.
            mainContainer.Items.Add(plainTextItem);

            // dashed line
            var dashedLineItem = new DashedLineItem {                    
                    SourcePoint0 =
                        new PointF(findMaxRightUsedPlace().Right, findMaxRightUsedPlace().Top),
                
                    SourcePoint1 =
                        new PointF(findMaxRightUsedPlace().Right + 110, findMaxRightUsedPlace().Bottom),

                    DashWidth = 5,
                    AltDashWidth = 10,
                    Color = RgbColor.Red,
                    AltColor = RgbColor.White,
                    Width = 1,
                    FixedWidth = true,
                    Name = "dashedLine",
                    Opacity = 0.5f,
                };
            // The dashed line runs from the top-right corner of the text's bounds to a point 110
            // further right at their bottom, so it spans the text's height.
            mainContainer.Items.Add(dashedLineItem);

            // ellipse
            var ellipseItem = new EllipseItem {
                SourceRectangle = new RectangleF(findMaxRightUsedPlace().Right + 10,
                    findMaxRightUsedPlace().Top, 100, 50),
                Name = "ellipse"
            };
            // Ellipse of 100 by 50 whose source rectangle starts 10 right of the dashed line's
            // bounds, level with their top.
            mainContainer.Items.Add(ellipseItem);

            // grid
            var gridItem = new GridItem {
                Location = new PointF(0.075f * surface.Width, 0.375f * surface.Height),
                Rows = 10, 
                Cols = 10,
                StepX = 10,
                StepY = 10,
                Name = "grid",
                Opacity = 0.5f
            };
            // The grid sits at the absolute point 187.5, 375 and is always constructed but only
            // added when forClient is false; when added it becomes the anchor for the line below,
            // so the line's position differs between the two modes.
            if (!forClient) { mainContainer.Items.Add(gridItem); }

            // line
            var lineItem = new LineItem {
                SourcePoint0 = new PointF(findMaxRightUsedPlace().Right, findMaxRightUsedPlace().Top),
                SourcePoint1 = new PointF(findMaxRightUsedPlace().Right + 110, findMaxRightUsedPlace().Bottom),
                Width = 1,
                FixedWidth = true,
                Color = RgbColor.Green,
                Name = "line"
            };
            // Same geometry rule as the dashed line, anchored on the grid or the ellipse,
            // whichever was added last.
            mainContainer.Items.Add(lineItem);

            // polyline
            var polylineItem = new PolylineItem {
                SourcePoints = new List<PointF>() {
                    new PointF(findMaxRightUsedPlace().Right + 10, findMaxRightUsedPlace().Top),
                    new PointF(findMaxRightUsedPlace().Right + 110, findMaxRightUsedPlace().Bottom),
                    new PointF(findMaxRightUsedPlace().Right + 210, findMaxRightUsedPlace().Top),
                },
                Name = "polyline",
                Opacity = 0.5f,
            };
            // Three points 10, 110 and 210 right of the previous item's bounds that go from their
            // top down to their bottom and back up; added only for non-client states, with the
            // same knock-on effect on later placement as the grid.
            if (!forClient) { mainContainer.Items.Add(polylineItem); }

            // image
            var imageId = fc.AddFile(System.IO.Path.Combine(TestResourcesPath, "test1.jpg"), autoCreatePath: false);
            // This storage id is shared by this image and the placeholder content below; the width
            // is 0.3 × 1000 = 300.
            var imageItem1 = new ImageItem(
                    storageId: imageId,
                    location: new PointF(findMaxRightUsedPlace().Right + 10, findMaxRightUsedPlace().Top),
                    width: 0.3f * surface.Height
                ) {
                    ImagePermissions =
                    {
                        AllowChangeImage = false,
                    },
                    Name = "image",
                    Opacity = 0.5f,
                    IsUserImage = true,
                    Effect = ImageEffect.ColorIndexes,
                    AllowedSubfolder = "test/restricted/folder"
                };
            mainContainer.Items.Add(imageItem1);
            
            // Second image on the same file is never added to a container itself; it serves as the
            // placeholder's content, and its location comes from the first image's bounds because
            // that image is still the last item.
            var imageItem2 = new ImageItem(
                storageId: imageId,
                location: new PointF(findMaxRightUsedPlace().Right + 10, findMaxRightUsedPlace().Top),
                width: 0.3f * surface.Height
            ) {
                ImagePermissions =
                {
                    AllowChangeImage = false,
                }
            };

            // The placeholder outline is derived from the content's transformed rectangle, reduced
            // by 100 in width and height and turned into an ellipse path, so the placeholder shape
            // is smaller than the image it holds.
            var placeholderRect = imageItem2.GetTransformedRectangle();
            placeholderRect.Width = placeholderRect.Width - 100;
            placeholderRect.Height = placeholderRect.Height - 100;
            var placeholderItem = new PlaceholderItem()
            {
                Content = imageItem2,
                SourcePath = CustomersCanvas.Core.Utils.CreateEllipsePath(placeholderRect.ToRectangleF()),
                PlaceholderPermissions =
                {
                    ShowSelectButton = false,
                },
                ContentResizeMode = PlaceholderItem.ResizeMode.Fit,
                IsStubContent = true,
                Name = "placeholder",
                Opacity = 0.5f,
                ContentEffect = ImageEffect.ColorIndexes,
            };
            mainContainer.Items.Add(placeholderItem);


            // bounded text
            var boundedTextItem = new BoundedTextItem {
                    Text =
                        "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua",
                    TextRectangle = new RectangleF((int)findMaxRightUsedPlace().Right + 10, ((int) findMaxRightUsedPlace().Top + 10), 500, 300),
                    Font =
                    {
                        PostScriptName = "ArialMT",
                        Size = 45,
                    },
                    Color = RgbColor.Black,

                    ManipulationPermissions =
                    {
                        AllowRotate = false,
                    },

                    WrappingMargin = 10,
                    ParagraphSettings = new ParagraphSettings
                    {
                        FirstLineIndent = 10.5f,
                        SpaceAfter = 15.5f,
                        SpaceBefore = 20.5f
                    },
                    IsRichText = true,
                    OriginalText =
                        "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua",

                        Placeholders = new List<InStringPlaceholder>()
                        {
                            new InStringPlaceholder()
                            {
                                // Unlike the masked placeholders of the plain text, this one has a
                                // null mask and a list of allowed values.
                                Id = "[#placeholder]",
                                Name = "placeholder",
                                Mask = null,
                                Value = "placeholder",
                                Values = new []{"Value1", "Value2"}
                            }
                        },

                    Name = "boundedText",
                    Opacity = 0.5f,
                    VerticalAlignment = TextVerticalAlignment.Middle,
                    CharacterLimit = 100,
                    Transform =
                    {
                        Angle = -10,
                    },
                    Stroke = new BaseTextVObject.StrokeSettings()
                    {
                        Color = RgbColor.Red,
                        Size = 2,
                    },
                };
            // RectangleF is a struct, so rect is a copy, and reducing it by 200 in each dimension
            // leaves the text's own rectangle unchanged; the reduced copy becomes both a wrapping
            // rectangle of the text and the separate wrapRect item.
            var rect = boundedTextItem.SourceRectangle;
            rect.Width -= 200;
            rect.Height -= 200;
            boundedTextItem.WrappingRectangles.Add(new RotatedRectangleF(rect, 0));
            mainContainer.Items.Add(boundedTextItem);
            // wrapRect uses TextWrappingMode.Always and becomes the last item, so the curved
            // text's vertical offset is measured from it.
            mainContainer.Items.Add(new RectangleItem
            {
                SourceRectangle = rect,
                TextWrappingMode = TextWrappingMode.Always,
                Name = "wrapRect"
            });

            // Vertical start for the curved text, 215 below the bottom of wrapRect's bounds; the
            // curve's x coordinates are absolute.
            var offsetY = findMaxRightUsedPlace().Bottom + 215;

            // CurvedText
            var curvedTextPath = new Path();
            // Quadratic curve from x 30 to x 785, both at offsetY + 40, with its control point at
            // 30, offsetY + 375, so the path bends downward between the ends.
            curvedTextPath.MoveTo(30f, offsetY + 40f);
            curvedTextPath.QuadraticTo(30, offsetY + 375f, 785f, offsetY + 40f);
            var curvedTextItem = new CurvedTextItem {
                Text = "Lorem ipsum dolor sit amet, consectetur adipisicing elit",
                TextPath = curvedTextPath,
                Font =
                {
                    PostScriptName = "ArialMT",
                    Size = 45,
                },
                Color = RgbColor.Black,
                FitToPath = true,
                Stretch = true,
                OriginalFontSize = 25,
                FitToPathStep = 0.4f,
                Transform =
                    {
                        Angle = 5,
                    },
                Name = "curvedText",
                Shadow = new BaseTextVObject.ShadowSettings()
                {
                    Color = RgbColor.Brown,
                    Angle = 30,
                    Distance = 10,
                    Size = 3
                }
            };
            mainContainer.Items.Add(curvedTextItem);

            //  BarcodeItem
            imageId = fc.AddFile(System.IO.Path.Combine(TestResourcesPath, "testQrCode.jpg"), autoCreatePath: false);
            // QR code item with a fixed content string and a pre-rendered image taken from the
            // cache; it is 200 by 200 and starts 10 right of the curved text's bounds.
            const BarcodeFormat testFormat = BarcodeFormat.QR_CODE;
            const string testValue = "http://testurl.com";
            var barcodeItem = new BarcodeItem(
                barcodeFormat: testFormat,
                barcodeContent: testValue,
                storageId: imageId,
                location: new PointF(findMaxRightUsedPlace().Right + 10, findMaxRightUsedPlace().Top),
                width: 200f,
                height: 200)
            {
                Name = "qrCode"
            };
            mainContainer.Items.Add(barcodeItem);

            // The anchor is read once into shapeX and shapeY, and every point is offset by them;
            // the path is a closed pentagon whose last point repeats the first.
            var shapeX = findMaxRightUsedPlace().Right + 10;
            var shapeY = findMaxRightUsedPlace().Top;
            var shapePath = new Path();
            shapePath.MoveTo(261.326f + shapeX, 240.005f + shapeY);
            shapePath.LineTo(114.476f + shapeX, 277.984f + shapeY);
            shapePath.LineTo(32.977f + shapeX, 150.058f + shapeY);
            shapePath.LineTo(129.457f + shapeX, 33.016f + shapeY);
            shapePath.LineTo(270.583f + shapeX, 88.606f + shapeY);
            shapePath.LineTo(261.326f + shapeX, 240.005f + shapeY);
            mainContainer.Items.Add(new ShapeItem
            {
                SourcePath = shapePath,
                FillColor = RgbColor.White,
                BorderColor = RgbColor.Red,
                Name = "shape"
            });

            // Two 300 by 200 rectangles side by side, the second moved 320 right of the first so a
            // gap of 20 remains; each is traced as a closed path, and both become bounding paths
            // of one text item.
            var pathBoundedTextBoundingRect = new RectangleF(findMaxRightUsedPlace().Right + 10, findMaxRightUsedPlace().Top, 300, 200);

            var pathBoundedTextBoundingPath1 = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path();
            pathBoundedTextBoundingPath1.MoveTo(pathBoundedTextBoundingRect.X, pathBoundedTextBoundingRect.Y);
            pathBoundedTextBoundingPath1.LineTo(pathBoundedTextBoundingRect.X + pathBoundedTextBoundingRect.Width, pathBoundedTextBoundingRect.Y);
            pathBoundedTextBoundingPath1.LineTo(pathBoundedTextBoundingRect.X + pathBoundedTextBoundingRect.Width, pathBoundedTextBoundingRect.Y + pathBoundedTextBoundingRect.Height);
            pathBoundedTextBoundingPath1.LineTo(pathBoundedTextBoundingRect.X, pathBoundedTextBoundingRect.Y + pathBoundedTextBoundingRect.Height);
            pathBoundedTextBoundingPath1.LineTo(pathBoundedTextBoundingRect.X, pathBoundedTextBoundingRect.Y);

            // Offset moves the struct in place, so the first path, already built from the old
            // values, keeps its coordinates.
            pathBoundedTextBoundingRect.Offset(320, 0);

            var pathBoundedTextBoundingPath2 = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path();
            pathBoundedTextBoundingPath2.MoveTo(pathBoundedTextBoundingRect.X, pathBoundedTextBoundingRect.Y);
            pathBoundedTextBoundingPath2.LineTo(pathBoundedTextBoundingRect.X + pathBoundedTextBoundingRect.Width, pathBoundedTextBoundingRect.Y);
            pathBoundedTextBoundingPath2.LineTo(pathBoundedTextBoundingRect.X + pathBoundedTextBoundingRect.Width, pathBoundedTextBoundingRect.Y + pathBoundedTextBoundingRect.Height);
            pathBoundedTextBoundingPath2.LineTo(pathBoundedTextBoundingRect.X, pathBoundedTextBoundingRect.Y + pathBoundedTextBoundingRect.Height);
            pathBoundedTextBoundingPath2.LineTo(pathBoundedTextBoundingRect.X, pathBoundedTextBoundingRect.Y);

            // Constructed with empty text and null, then the initializer supplies the two bounding
            // paths, the text, font size 26 and a rotation of -15 degrees.
            var pathBoundedTextItem = new PathBoundedTextItem("", null)
            {
                BoundingPaths = new[] { pathBoundedTextBoundingPath1, pathBoundedTextBoundingPath2 },
                Text = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent fermentum luctus quam nec egestas.Cum sociis natoque penatibus et magnis dis parturient montes, nascetur ridiculus mus. Pellentesque efficitur lectus id nibh dignissim, at finibus velit tincidunt.",
                Font =
                {
                    PostScriptName = "ArialMT",
                    Size = 26,
                },

                PathBoundedTextPermissions =
                {
                    AllowChangeColumnCount = false,
                },
                 Name = "pathBoundedText",
                Transform =
                {
                    Angle = -15,
                },
            };
            mainContainer.Items.Add(pathBoundedTextItem);


            // The (int) casts truncate the anchor's Right and Top before 10 and 100 are added,
            // e.g. a Right of 1234.7 gives an x of 1234 + 10 = 1244; the rectangle is 400 by 100.
            var autoScaledTextRect = new RectangleF((int)findMaxRightUsedPlace().Right + 10, (int)findMaxRightUsedPlace().Top + 100, 400, 100);

            // Placed relative to the path-bounded text and rotated 10 degrees, with font size 8
            // and the same short sample text.
            var autoScaledTextItem = new AutoScaledTextItem("", rectangle: autoScaledTextRect)
            {
                Text = "Lorem ipsum dolor sit amet",
                Font =
                {
                    PostScriptName = "ArialMT",
                    Size = 8,
                },
                Name = "autoScaledText",
                Transform =
                {
                    Angle = 10,
                },
            };
            mainContainer.Items.Add(autoScaledTextItem);

            // Empty PathBoundedText
            if (!forClient)
            {
                // Two degenerate path-bounded texts are kept only for non-client states: this one
                // never sets BoundingPaths, the next sets an empty array, and they also differ in
                // font name.
                var emptyPathBoundedTextItem = new PathBoundedTextItem("", null)
                {
                    Font =
                    {
                        PostScriptName = "Arial",
                    },

                    Name = "emptyPathBoundedText",
                };

                mainContainer.Items.Add(emptyPathBoundedTextItem);

                var emptyPathBoundedTextItem2 = new PathBoundedTextItem("", null)
                {
                    Font =
                    {
                        PostScriptName = "ArialMT",
                    },
                    BoundingPaths = Enumerable.Empty<Path>().ToArray(),

                    Name = "emptyPathBoundedText1",
                };

                mainContainer.Items.Add(emptyPathBoundedTextItem2);
            }

            // The PDF's storage id replaces imageId; the item uses page index 1 and starts at x
            // 20, 20 below the last item's bounds, which is the second empty text for non-client
            // states and the auto-scaled text otherwise.
            imageId = fc.AddFile(System.IO.Path.Combine(TestResourcesPath, "cc-logo.pdf"), autoCreatePath: false);
            var imageItem3 = new ImageItem(
                    storageId: imageId,
                    location: new PointF(20, findMaxRightUsedPlace().Bottom + 20),
                    width: 200,
                    pageIndex: 1
                ) {
                    Name = "second_page"
                };
            mainContainer.Items.Add(imageItem3);

            // product rendering config
            spState.RenderingConfig.PerSurfacePartialConfigs[surface.Name] = new SurfaceRendering()
            {
                HiResOutputToSeparateFiles = true,
                HiResOutput = new Dictionary<string, HiResOutputRendering>()
                {
                    {
                        printArea.Name,

                        new HiResOutputRendering()
                        {
                            Dpi = 600,
                            FileFormat = FileFormat.Tiff,
                            ColorSpace = ColorSpace.MultiChannel,
                            Compression = CompressionType.Lzw,
                            JpegCompressionQuality = 60,
                            BackgroundColor = RgbColor.White,
                            FlipMode = FlipType.Vertically
                        }
                    }
                },
                ProofImage = new ProofImageRendering()
                {
                    FileFormat = FileFormat.Png,
                    SafetyLinesEnabled = true,
                    CropSafetyLineName = "new_bleed",
                    WatermarkEnabled = false,
                    WatermarkFontPostScriptName = "Tahoma",
                    WatermarkFontSize = 11,
                    WatermarkText = "new watermark",
                    FlipMode = FlipType.Horizontally
                }
            };


            // The returned state carries a rendering entry keyed by the surface name, whose hi-res
            // output, keyed by the print area name, is a 600 dpi LZW TIFF flipped vertically and
            // written to separate files, plus a PNG proof flipped horizontally with safety lines
            // on and the watermark off.
            return spState;
        }
    }
}
