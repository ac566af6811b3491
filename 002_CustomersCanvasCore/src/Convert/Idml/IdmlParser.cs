/*
 * Converts the spreads of an IDML document into the product model: in FillProduct each spread
 * becomes a surface with one print area, while the other public entry points work only on the
 * first spread. FillProduct and the public FillPrintAreaContainers both go through the private
 * FillPrintAreaContainers. It asks FrameConfigHandler for a per-frame config, picks the target
 * container and hands each spread item to ParseItem. ParseItem recurses through groups and
 * dispatches by item kind to the Create* factories. These share GetSourcePathAndAngle for geometry
 * and the Init* chain for colors, opacity, wrapping and names. Bleed and slug boxes become safety
 * lines, and a solid page background becomes a mockup rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Autofac;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Idml;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.ExtensionMethods;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using GraphicsContainer = Aurigma.GraphicsMill.AdvancedDrawing.GraphicsContainer;
using Path = Aurigma.GraphicsMill.AdvancedDrawing.Path;
using PathPoint = Aurigma.GraphicsMill.AdvancedDrawing.PathPoint;
using TextAlignment = Aurigma.GraphicsMill.AjaxControls.VectorObjects.TextAlignment;
using DrawablePath = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
using SpreadItem = Aurigma.GraphicsMill.Codecs.Idml.SpreadItem;
using Color = Aurigma.GraphicsMill.Color;
using SolidBrush = Aurigma.GraphicsMill.AdvancedDrawing.SolidBrush;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using Transform = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Transform;
using Matrix = Aurigma.GraphicsMill.Transforms.Matrix;

namespace CustomersCanvas.Core.Convert.Idml
{
    public class IdmlParser
    {
        /// <summary>
        /// Read when deciding cover mode for placeholders and rich-text mode for text frames.
        /// </summary>
        private readonly ICcConfiguration _configuration;
        /// <summary>
        /// Supplies template shortcuts and the per-item frame configs that route items to
        /// containers and set their permissions.
        /// </summary>
        private readonly FrameConfigHandler _frameConfigHandler;

        public IdmlParser(ICcConfiguration configuration)
        {
            _configuration = configuration;
            // Resolved from the global injector, so the injector must be set up before a parser is
            // constructed.
            _frameConfigHandler = Injector.Instance.Resolve<FrameConfigHandler>();
        }

        /// <summary>
        /// Opens the file just to measure the first spread and returns its bleed-and-slug size in
        /// points, or SizeF.Empty when the document has no spreads.
        /// </summary>
        public static SizeF GetTemplateSize(string filename)
        {
            using (var reader = new IdmlReader(filename))
            {
                if (reader.Spreads.FirstOrDefault() == null)
                {
                    return SizeF.Empty;
                }

                return GetSpreadBounds(reader.Spreads.First(), reader.DpiX).Size;
            }
        }

        public void FillProduct(IdmlReader idmlReader, Product product, MultipageTemplate template, TemplateConfig templateConfig)
        {
            var colorSpace = idmlReader.PixelFormat.ColorSpace;
            var colorProfile = idmlReader.ColorProfile;
            var dpi = idmlReader.DpiX;
            var index = 0;

            // Per-spread names are used only when their count matches the spread count exactly;
            // otherwise each surface name is built from template.Name as a format string with a
            // 1-based index, so "Page {0}" gives "Page 1", "Page 2", and a blank Name gives null.
            var names = template.Names?.Length == idmlReader.Spreads.Count
                ? template.Names
                : null;

            foreach (var spread in idmlReader.Spreads)
            {
                var size = GetSpreadBounds(spread, dpi).Size;
                // The print area spans the whole spread including bleed and slug, starting at the
                // origin, which is why parsed items are shifted by the spread offset later.
                var printArea = new PrintArea(new RectangleF(0, 0, size.Width, size.Height), ParserHelper.GetDefaultPrintAreaContainers());

                FillPrintAreaContainers(spread, colorSpace, colorProfile, dpi, printArea, templateConfig);

                var width = size.Width;
                var height = size.Height;
                var printAreas = new Collection<PrintArea> {printArea};
                var surface = new Surface(width, height, null, printAreas) {Name = names != null ? names[index] : (string.IsNullOrWhiteSpace(template.Name) ? null : string.Format(template.Name, index + 1))};
                // Returns null when the first page has no solid background, in which case the
                // surface gets no background mockup.
                var mockupContainer = CreateBackgroundMockupContainer(spread, size);

                if (mockupContainer != null)
                {
                    surface.Mockup.DownContainers.Add(mockupContainer);
                }

                product.Surfaces.Add(surface);

                index++;
            }
        }

        /// <summary>
        /// Works on the first spread only; if the document has none, the private overload returns
        /// at once and the print area is left untouched.
        /// </summary>
        public void FillPrintAreaContainers(IdmlReader idmlReader, PrintArea printArea, TemplateConfig templateConfig)
        {
            var spread = idmlReader.Spreads.FirstOrDefault();
            var colorSpace = idmlReader.PixelFormat.ColorSpace;
            var colorProfile = idmlReader.ColorProfile;
            var dpi = idmlReader.DpiX;

            FillPrintAreaContainers(spread, colorSpace, colorProfile, dpi, printArea, templateConfig);
        }

        private void FillPrintAreaContainers(Spread spread, ColorSpace colorSpace, ColorProfile colorProfile, float dpi, PrintArea printArea, TemplateConfig templateConfig)
        {
            if (spread == null)
            {
                return;
            }

            // A missing config is replaced by an empty one, and the shortcuts are set on it before
            // any GetConfig call in the loop below.
            templateConfig = templateConfig ?? new TemplateConfig();
            templateConfig.SetShortcuts(_frameConfigHandler.TemplateShortcuts);

            var bounds = GetSpreadBounds(spread, dpi).Location;
            // Uses the absolute value of the spread's top-left corner. Example: bounds starting at
            // (-9, -9) give an offset of (9, 9), which moves content drawn from -9 to 0 so it
            // lines up with a print area that starts at the origin.
            var offset = new PointF(System.Math.Abs(bounds.X), System.Math.Abs(bounds.Y));

            foreach (var item in spread.Items)
            {
                // The config is looked up for each top-level item; when it maps to no container
                // the item is skipped entirely.
                var frameConfig = _frameConfigHandler.GetConfig(item, templateConfig);
                var parentContainer = ParserHelper.GetContainer(printArea, frameConfig);

                if (parentContainer != null)
                {
                    // A frame flagged as a region that targets the main container is not turned
                    // into an item; its bounding box, shifted by the same offset as the items,
                    // becomes the container's region instead.
                    if (frameConfig.Region == true && parentContainer == printArea.MainContainer)
                    {
                        RectangleF region = GetSourcePathAndAngle(item).Item1.GetBounds();
                        region.Offset(offset.X, offset.Y);
                        parentContainer.Region = region;
                    }
                    else
                    {
                        try
                        {
                            // ParseItem is lazy, so ToList forces parsing here, inside the try
                            // block, and drops the null results some factories can return.
                            var parsedItems = ParseItem(item, colorSpace, colorProfile, templateConfig)
                                .Where(i => i != null)
                                .ToList();

                            if (!offset.IsEmpty)
                            {
                                foreach (var parsedItem in parsedItems)
                                {
                                    // Placeholders carry their own frames and content items, so
                                    // those are shifted as well; moving only the placeholder would
                                    // leave its image behind.
                                    parsedItem.Transform.Translate(offset.X, offset.Y);

                                    (parsedItem as PlaceholderItem)?.UpdateFramesAndContent(contentItem =>
                                    {
                                        contentItem.Transform.Translate(offset.X, offset.Y);
                                    });
                                }
                            }

                            parentContainer.Items.AddRange(parsedItems);
                        }

                        catch (ColorSpaceNotSupportedException e)
                        {
                            // Only color-space failures are rewrapped, keeping the message; any
                            // other exception propagates unchanged.
                            throw new TemplateParseException(e.Message);
                        }
                    }

                }
            }

            // Safety lines are added once per spread, after all its items have been placed.
            printArea.SafetyLines.AddRange(CreateSafetyLines(spread, dpi));
        }

        /// <summary>
        /// Parses every item of the first spread without a template config, without the offset
        /// shift and without container routing; the container is empty when there is no spread.
        /// </summary>
        public MockupContainer CreateMockupContainer(IdmlReader idmlReader)
        {
            var mockupContainer = new MockupContainer(null);
            var spread = idmlReader.Spreads.FirstOrDefault();

            if (spread != null)
            {
                foreach (var item in spread.Items)
                {
                    var parsedItems = ParseItem(item, idmlReader.PixelFormat.ColorSpace, idmlReader.ColorProfile);

                    mockupContainer.Items.AddRange(parsedItems.Where(i => i != null));
                }
            }

            return mockupContainer;
        }

        public MockupContainer CreateBackgroundMockupContainer(IdmlReader idmlReader)
        {
            var spread = idmlReader.Spreads.FirstOrDefault();

            if (spread == null)
            {
                return null;
            }

            var size = GetSpreadBounds(spread, idmlReader.DpiX).Size;
            return CreateBackgroundMockupContainer(spread, size);
        }

        /// <summary>
        /// Only the first two pages of a spread are considered, and the spread must have at least
        /// one page. The result is the smallest rectangle holding both the slug and bleed boxes,
        /// converted from pixels at the given dpi to points. Example: bleed (-9,-9)-(621,801) and
        /// slug (0,0)-(612,792) give (-9,-9)-(621,801).
        /// </summary>
        private static RectangleF GetSpreadBounds(Spread spread, float dpi)
        {
            var slugBounds = spread.Pages[0].SlugBox;
            var fullBounds = spread.Pages[0].BleedBox;

            if (spread.Pages.Count > 1)
            {
                slugBounds = RectangleF.Union(slugBounds, spread.Pages[1].SlugBox);
                fullBounds = RectangleF.Union(fullBounds, spread.Pages[1].BleedBox);
            }

            var pageBounds = RectangleF.FromLTRB(
                System.Math.Min(slugBounds.Left, fullBounds.Left),
                System.Math.Min(slugBounds.Top, fullBounds.Top),
                System.Math.Max(slugBounds.Right, fullBounds.Right),
                System.Math.Max(slugBounds.Bottom, fullBounds.Bottom));

            return Common.ConvertPixelsToPoints(dpi, pageBounds);
        }

        /// <summary>
        /// The spread bounds come from GetSpreadBounds, while the trim and slug boxes are unions of
        /// the first two pages.
        /// </summary>
        private static IEnumerable<SafetyLine> CreateSafetyLines(Spread spread, float dpi)
        {
            var spreadBounds = GetSpreadBounds(spread, dpi);
            var pageBounds = spread.Pages[0].Bounds;
            var slugBounds = spread.Pages[0].SlugBox;

            if (spread.Pages.Count > 1)
            {
                pageBounds = RectangleF.Union(pageBounds, spread.Pages[1].Bounds);
                slugBounds = RectangleF.Union(slugBounds, spread.Pages[1].SlugBox);
            }

            // A red bleed line appears only when the spread bounds differ from the trim box, with
            // its margin measured from the trim box out to the spread bounds.
            if (!spreadBounds.EqualsOfRectangleF(pageBounds))
            {
                yield return new SafetyLine
                {
                    Name = "bleed",
                    Margin = Margin.GetMargin(pageBounds, spreadBounds),
                    Color = RgbColor.Red,
                    AltColor = RgbColor.Red
                };
            }

            // A cyan slug line is added only when the slug box differs from both the outer bounds
            // and the trim box, so it is never drawn on top of another line.
            if (!spreadBounds.EqualsOfRectangleF(slugBounds) && !pageBounds.EqualsOfRectangleF(slugBounds))
            {
                yield return new SafetyLine
                {
                    Name = "slug",
                    Margin = Margin.GetMargin(slugBounds, spreadBounds),
                    Color = RgbColor.Cyan,
                    AltColor = RgbColor.Cyan
                };
            }
        }

        /// <summary>
        /// Takes the first page's background only when it is a solid brush, with spot colors
        /// replaced by their alternative color.
        /// </summary>
        private static MockupContainer CreateBackgroundMockupContainer(Spread spread, SizeF size)
        {
            var backgroundColor = FixSpotColor((spread?.Pages.FirstOrDefault()?.Background as SolidBrush)?.Color).CloneColor();

            if (backgroundColor == null)
            {
                return null;
            }

            // The rectangle covers the full surface size from the origin and has no border.
            var rectItem = new RectangleItem
            {
                SourceRectangle = new RectangleF(PointF.Empty, size),
                BorderWidth = 0,
                FillColor = backgroundColor
            };

            var mockupContainer = new MockupContainer(null);
            mockupContainer.Items.Add(rectItem);

            return mockupContainer;
        }

        /// <summary>
        /// Yields the model items for one spread item: nothing for items on hidden layers, the
        /// flattened results of its children for path-less groups, and otherwise one item chosen by
        /// kind and frame config.
        /// </summary>
        private IEnumerable<Item> ParseItem(SpreadItem item, ColorSpace colorSpace,
            ColorProfile colorProfile, TemplateConfig templateConfig = null)
        {
            if (!item.Layer.IsVisible)
            {
                yield break;
            }

            if (item.Path == null)
            {
                // Children of a group receive the same template config, and each one gets its own
                // frame config when it is parsed in turn.
                foreach (var i in item.Items)
                {
                    var items = ParseItem(i, colorSpace, colorProfile, templateConfig);

                    foreach (var ii in items)
                    {
                        yield return ii;
                    }
                }

                yield break;
            }

            // Looked up for every item reached, nested ones included, so group members can carry
            // their own settings.
            var config = _frameConfigHandler.GetConfig(item, templateConfig);

            switch (item)
            {
                case StraightTextItem t:
                    yield return CreateBoundedTextItem(t, colorSpace, colorProfile, config);
                    yield break;

                case PathTextItem _:
                    yield return CreateCurvedTextItem((PathTextItem) item, colorSpace, colorProfile, config);
                    yield break;

                default:
                    // An explicit placeholder flag wins over the image and shape checks below.
                    if (config.Placeholder == true)
                    {
                        yield return CreatePlaceholderItem(item, colorSpace, colorProfile, config);

                        yield break;
                    }

                    // Frames with children or a gradient fill become images. When there is no
                    // graphic child, or the graphic exactly fills the frame, a plain image is
                    // built; otherwise a cropped graphic becomes a placeholder that is locked to
                    // behave like an image.
                    if (item.Items.Count > 0 || item.Brush is GradientBrush)
                    {
                        var graphicItem = item.Items.FirstOrDefault() as GraphicItem;

                        if (graphicItem == null || ImageBoundsEqualToItemBounds(graphicItem, item))
                        {
                            yield return CreateImageItem(item, colorSpace, colorProfile, config);
                        }
                        else
                        {
                            yield return CreatePlaceholderItem(item, colorSpace, colorProfile, config, true);
                        }
                    }
                    else
                    {
                        yield return CreateShapeItem(item, colorSpace, colorProfile, config);
                    }

                    break;
            }
        }

        /// <summary>
        /// Bounds are compared with a 0.01 tolerance, and the rotation angles must match as well;
        /// both sides are computed the same way, so their shapes stay comparable.
        /// </summary>
        private static bool ImageBoundsEqualToItemBounds(GraphicItem graphicItem, SpreadItem item)
        {
            var original = GetSourcePathAndAngle(item);
            var graphic = GetSourcePathAndAngle(graphicItem);

            return original.Item1.GetBounds().EqualsOfRectangleF(graphic.Item1.GetBounds(), 0.01) &&
                original.Item2.EqualsOfFloatNumbers(graphic.Item2);
        }

        /// <summary>
        /// Builds an image in one of two ways. A rectangular frame whose first child is an
        /// unmirrored graphic reuses that graphic's source file. Anything else, such as a gradient,
        /// a nested frame or a flipped image, is rendered to a one-page PDF sized to the frame.
        /// </summary>
        private static ImageItem CreateImageItem(SpreadItem item, ColorSpace colorSpace, ColorProfile colorProfile, IIdmlFrameConfig config)
        {
            var graphicItem = item.Items.FirstOrDefault() as GraphicItem;
            ImageItem imageItem = null;
            if (graphicItem != null && IsRectangle(item) && ((Func<bool>) (() =>
            {
                var graphicItemTransform = PsdParser.GetTransformFromPsdMatrix(graphicItem.Transform);

                // A negative scale means the graphic is mirrored; such graphics are sent to the
                // PDF route below, where the flip is rendered into the page.
                if (graphicItemTransform.ScaleX < 0 || graphicItemTransform.ScaleY < 0)
                {
                    return false;
                }

                return true;
            }))())

            {
                imageItem = CreateImageItem(graphicItem);

                if (imageItem != null)
                {
                    // Takes its border, fill, opacity, wrapping and name from the frame, not from
                    // the graphic; the frame opacity multiplies the graphic's own opacity.
                    InitShapeProperties(imageItem, item, colorSpace);
                }
            }

            // The logic below won't be executed if our CC Image Item was created via CreateImageItem(graphicItem).
            // It's needed to properly parse all other items.
            if (imageItem == null)
            {
                // Uses the unrotated frame path, grown by the pen width so a stroke drawn on the
                // frame edge still falls inside the PDF page.
                var source = GetSourcePathAndAngle(item, false, true);
                var sourcePath = source.Item1;
                var sourceAngle = (float) source.Item2;
                var sourceBounds = sourcePath.GetBounds();
                // The corner of the rotated rectangle becomes the page origin, so the content is
                // translated by its negative before drawing.
                var offsetLocation = new RotatedRectangleF(sourceBounds, sourceAngle).Location.ToPointF();

                string fileName = null;
                using (var stream = new MemoryStream())
                {
                    try
                    {
                        using (var container = item.GetItemContent())
                        using (var writer = new PdfWriter(stream))
                        {
                            var pixelFormat = container.GetPreferredPixelFormat();

                            // The content may not state a pixel format, so the document color
                            // space decides it, and the profile then falls back to that space's
                            // default.
                            if (pixelFormat == PixelFormat.FormatUnknown)
                            {
                                pixelFormat = ColorManagement.GetPixelFormat(colorSpace);
                            }

                            var profile = container.GetPreferredColorProfile(pixelFormat.ColorSpace) ??
                                        ColorManagement.GetDefaultProfile(pixelFormat.ColorSpace);

                            // The page size is rounded up to whole units, so 100.2 by 50 becomes
                            // 101 by 50 and no edge is clipped.
                            writer.AddPage((int) Math.Ceiling(sourceBounds.Width),
                                (int) Math.Ceiling(sourceBounds.Height),
                                ColorManagement.GetTransparentColor(pixelFormat),
                                profile);

                            using (var g = writer.GetGraphics())
                            {
                                // Translating and then rotating by the negative angle draws the
                                // content upright on the page; the ImageItem's Transform applies
                                // the angle again when it is displayed.
                                g.Transform.Translate(-offsetLocation.X, -offsetLocation.Y);

                                if (!sourceAngle.EqualsOfFloatNumbers(0))
                                {
                                    g.Transform.RotateAt(-sourceAngle, offsetLocation);
                                }

                                g.DrawContainer(container, 0, 0);
                            }
                        }

                        stream.Position = 0;
                        // The rendered PDF is stored in the file cache, and the returned name is
                        // what the ImageItem references.
                        fileName = Configuration.FileCache.AddFile("pdf", stream, true);
                    }
                    catch (Exception e)
                    when (e is ObjectEmptyException || e is MediaUnsupportedException)
                    {
                        // For empty or unsupported content the name stays null, and an ImageItem
                        // is still created with a null file name and the frame's geometry.
                        Configuration.Logger.Warning("IdmlParser: cannot receive GraphicsContainer for graphics frame.");
                    }
                }

                imageItem = new ImageItem(fileName)
                {
                    SourcePath = sourcePath,
                    Transform = new Transform(1, 1, 0, 0, sourceAngle)
                };

                // On this route only the name is copied from the frame; border, fill and opacity
                // come from whatever the PDF rendering holds.
                InitModelComponentProperties(imageItem, item);
            }

            // Applied on both routes, after all geometry and appearance have been set.
            ApplyFrameConfig(imageItem, config);
            ParserHelper.UpdateItemColorProfile(imageItem, colorProfile);

            return imageItem;
        }

        /// <summary>
        /// Builds a placeholder shaped like the frame. Its content comes from the first child: a
        /// GraphicItem gives a direct source image, and any other child is converted recursively
        /// through the frame-level CreateImageItem.
        /// </summary>
        private PlaceholderItem CreatePlaceholderItem(SpreadItem item, ColorSpace colorSpace, ColorProfile colorProfile,
            IIdmlFrameConfig config, bool phAsImage = false)
        {
            ImageItem imageItem = null;
            if (item.Items.Count > 0)
            {
                var graphicItem = item.Items.FirstOrDefault();

                imageItem =
                    graphicItem is GraphicItem
                        ? CreateImageItem(graphicItem as GraphicItem)
                        : CreateImageItem(item.Items.FirstOrDefault(), colorSpace, colorProfile, config);

                if (imageItem != null)
                {
                    // Treats the frame's Opacity as a percentage that scales the content's own
                    // opacity.
                    imageItem.Opacity *= item.Opacity / 100;
                }
            }
            var sourceInfo = GetSourcePathAndAngle(item);
            // Content is dropped when the placeholder type is Missing or no image could be built,
            // and the stub flag is set only for StubImage with real content.
            var placeholderType = ParserHelper.GetPlaceholderType(config);

            var placeholderItem = new PlaceholderItem
            {
                SourcePath = sourceInfo.Item1,
                Transform = new Transform(1, 1, 0, 0, sourceInfo.Item2),
                IsCoverMode = ParserHelper.GetIsCoverMode(_configuration, config),
                Content = placeholderType == PlaceholderType.Missing || imageItem == null
                    ? null
                    : imageItem,
                IsStubContent = (placeholderType == PlaceholderType.StubImage) && imageItem != null
            };

            if (phAsImage)
            {
                // These permissions are changed on the config before ApplyFrameConfig runs below,
                // so the graphic can be neither edited nor freely moved or resized, just like a
                // plain image.
                config.PlaceholderPermissions.ShowHandleButton = false;
                config.PlaceholderPermissions.AllowEditContent = false;
                config.ManipulationPermissions.AllowArbitraryResize = false;
                config.ManipulationPermissions.AllowDragAndDrop = false;
            }

            using (var container = item.GetItemContent())
            {
                var pixelFormat = container.GetPreferredPixelFormat();

                if (pixelFormat == PixelFormat.FormatUnknown)
                {
                    pixelFormat = ColorManagement.GetPixelFormat(colorSpace);
                }

                // Unlike the PDF route, the profile falls back to the document profile passed in
                // rather than a per-space default.
                var profile = container.GetPreferredColorProfile(pixelFormat.ColorSpace) ?? colorProfile;

                InitShapeProperties(placeholderItem, item, colorSpace);
                ApplyFrameConfig(placeholderItem, config);
                ParserHelper.UpdateItemColorProfile(placeholderItem, profile);
            }

            return placeholderItem;
        }

        /// <summary>
        /// Copies the graphic's embedded source into the file cache under an extension detected
        /// from its content. It returns null when there is no graphic or no source stream.
        /// </summary>
        private static ImageItem CreateImageItem(GraphicItem graphicItem)
        {
            if (graphicItem == null)
            {
                return null;
            }

            string fileName = null;
            using (var stream = graphicItem.GetSource())
            {
                if (stream != null)
                {
                    var extension = Common.GetImageExtension(stream);
                    fileName = Configuration.FileCache.AddFile(extension, stream, true);
                }
            }

            if (fileName != null)
            {
                // The geometry comes from the graphic's own bounds and transform, so it reflects
                // the image as placed inside its frame, crop included.
                var info = GetSourcePathAndAngle(graphicItem);
                return new ImageItem(fileName)
                {
                    SourcePath = info.Item1,
                    Transform = new Transform(1, 1, 0, 0, info.Item2),
                    Opacity = graphicItem.Opacity / 100,
                };
            }

            return null;
        }

        private static CurvedTextItem CreateCurvedTextItem(PathTextItem item, ColorSpace colorSpace, ColorProfile colorProfile, IIdmlFrameConfig config)
        {
            // The path is not rotated back here, and the angle is also stored in Transform and
            // ActualAngle.
            var sourceInfo = GetSourcePathAndAngle(item, true);
            // Start and end are turned into fractions of the path length. For example, Start 50
            // and End 150 on a path of length 200 give 0.25 and 0.75.
            var start = item.Start / item.Path.GetLength();
            var end = item.End / item.Path.GetLength();
            var textItem = new CurvedTextItem(string.Empty, null)
            {
                TextPath = sourceInfo.Item1,
                FitToPath = true,
                Transform = new Transform(1, 1, 0, 0, sourceInfo.Item2),
                ActualAngle = sourceInfo.Item2,
                Start = start,
                End = end
            };

            InitBaseTextProperties(textItem, item, colorSpace, false);
            // Recorded only after InitBaseTextProperties has set the parsed font, so the stored
            // size is the one from the story.
            textItem.OriginalFontSize = textItem.Font.Size;
            // Called directly, with null arguments, after every property is in place, so it sees
            // the final values.
            textItem.Transform_TransformChanged(null, null);
            ApplyFrameConfig(textItem, config);
            ParserHelper.UpdateItemColorProfile(textItem, colorProfile);

            return textItem;
        }

        private BaseTextItem CreateBoundedTextItem(StraightTextItem item, ColorSpace colorSpace, ColorProfile colorProfile,
            IIdmlFrameConfig config)
        {
            var sourceInfo = GetSourcePathAndAngle(item);
            var paths = new List<DrawablePath>();
            var advancedSourcePath = sourceInfo.Item1.ToAdvancedPath();

            // Multi-column frames are split into one bounding path per column. Example: width 300,
            // 3 columns and a 12 gutter give (300 - 2*12)/3 = 92, with columns starting at x,
            // x+104 and x+208; a fixed column width overrides the computed one.
            if (item.ColumnCount > 1)
            {
                var bounds = advancedSourcePath.GetBounds();
                var width = item.UseFixedColumnWidth ? item.ColumnFixedWidth : (bounds.Width - (item.ColumnCount - 1) * item.ColumnGutter) / item.ColumnCount;

                for (var i = 0; i < item.ColumnCount; i++)
                {
                    var columnPath = new Path();
                    columnPath.DrawRectangle(bounds.X + i * (width + item.ColumnGutter), bounds.Y, width, bounds.Height);
                    // Each column rectangle is intersected with the frame path, so a
                    // non-rectangular frame keeps its outline within every column.
                    paths.Add(DrawablePath.FromAdvancedPath(Path.Intersect(advancedSourcePath, columnPath)));
                }
            }
            else
            {
                paths.Add(DrawablePath.FromAdvancedPath(advancedSourcePath));
            }

            var richText = false;
            var auto = ParserHelper.GetRichTextMode(_configuration, config);

            // In Auto mode the story's own formatting decides; otherwise the configured true or
            // false is used as is.
            if (auto == BooleanAndAuto.Auto)
            {
                richText = TextStoryParser.IsFormattedText(item.Story);
            }
            else
            {
                richText = auto == BooleanAndAuto.True;
            }

            var rectangle = IsRectangle(item);

            BaseTextItem textItem;
            // Path-bounded text is used for multi-column or non-rectangular frames; changing the
            // column count is allowed only when the frame is a rectangle.
            if (paths.Count > 1 || !rectangle)
            {
                textItem = new PathBoundedTextItem(string.Empty)
                {
                    BoundingPaths = paths.ToArray(),
                    IsVertical = item.IsVertical,
                    Transform = new Transform(1, 1, 0, 0, sourceInfo.Item2),
                    PathBoundedTextPermissions = {AllowChangeColumnCount = rectangle}
                };
            }
            else
            {
                // A single-column rectangle becomes plain bounded text, and only this type carries
                // the vertical justification.
                textItem = new BoundedTextItem(string.Empty)
                {
                    TextRectangle = advancedSourcePath.GetBounds(),
                    IsVertical = item.IsVertical,
                    VerticalAlignment = VerticalJustificationToVerticalAlignment(item.VerticalJustification),
                    Transform = new Transform(1, 1, 0, 0, sourceInfo.Item2)
                };
            }

            // Both item types implement IBoundedTextItem, so the shared paragraph and text setup
            // applies to either.
            InitBoundedTextProperties((IBoundedTextItem) textItem, item, colorSpace, richText);

            var boundedTextItem = textItem as BoundedTextItem;
            if (boundedTextItem != null)
            {
                //The purpose of this code is to allow scaling textbox to the same size that it had in source file.
                boundedTextItem.OriginalHorizontalScale = boundedTextItem.HorizontalScale;
                // Snapshotting the scales after InitBoundedTextProperties keeps the story's scale
                // values as the originals.
                boundedTextItem.OriginalVerticalScale = boundedTextItem.VerticalScale;
            }
            textItem.Transform_TransformChanged(null, null);
            ApplyFrameConfig(textItem, config);
            ParserHelper.UpdateItemColorProfile(textItem, colorProfile);

            return textItem;
        }

        /// <summary>
        /// Plain vector frames with no children and no gradient fill become shapes with the frame
        /// path and angle.
        /// </summary>
        private static ShapeItem CreateShapeItem(SpreadItem item, ColorSpace colorSpace, ColorProfile colorProfile, IIdmlFrameConfig config)
        {
            var sourceInfo = GetSourcePathAndAngle(item);
            var shapeItem = new ShapeItem
            {
                SourcePath = sourceInfo.Item1,
                Transform = new Transform(1, 1, 0, 0, sourceInfo.Item2)
            };

            InitShapeProperties(shapeItem, item, colorSpace);
            ApplyFrameConfig(shapeItem, config);
            ParserHelper.UpdateItemColorProfile(shapeItem, colorProfile);

            return shapeItem;
        }

        private static void InitModelComponentProperties(ModelComponent ccItem, SpreadItem idmlItem)
        {
            ccItem.Name = GetName(idmlItem);
        }

        /// <summary>
        /// Opacity is multiplied rather than assigned, so a value already set on the item, such as
        /// a graphic's own opacity, is combined with the frame's.
        /// </summary>
        private static void InitItemProperties(Item ccItem, SpreadItem idmlItem)
        {
            ccItem.Opacity *= idmlItem.Opacity / 100;
            ccItem.TextWrappingMode = WrapModeToTextWrappingMode(idmlItem.WrapMode);

            InitModelComponentProperties(ccItem, idmlItem);
        }

        private static void InitShapeProperties(ShapeItem ccItem, SpreadItem idmlItem, ColorSpace colorSpace)
        {
            // A missing pen gives a black border of width 0. Fill is taken only from solid
            // brushes, so gradients and empty fills give a transparent fill; spot colors are
            // replaced by their alternatives in both cases.
            ccItem.BorderColor = FixSpotColor(idmlItem.Pen?.Color).CloneColor() ?? ColorManagement.GetBlackColor(colorSpace);
            ccItem.BorderWidth = idmlItem.Pen?.Width ?? 0;
            ccItem.FillColor = FixSpotColor((idmlItem.Brush as SolidBrush)?.Color).CloneColor() ?? ColorManagement.GetTransparentColor(colorSpace);

            InitItemProperties(ccItem, idmlItem);
        }

        private static void InitBoundedTextProperties(IBoundedTextItem ccItem, StraightTextItem idmlItem, ColorSpace colorSpace, bool isRichText)
        {
            if (!isRichText)
            {
                ccItem.ParagraphSettings = TextStoryParser.GetParagraphSettings(idmlItem.Story) ??
                                           ccItem.ParagraphSettings;
            }

            InitBaseTextProperties((BaseTextItem) ccItem, idmlItem, colorSpace, isRichText);
        }

        /// <summary>
        /// Each story attribute replaces the item's default only when the parser returns a value,
        /// except Stroke, which is always assigned. Text items then go through InitShapeProperties,
        /// so the frame's border, fill, opacity and wrapping apply to them too.
        /// </summary>
        private static void InitBaseTextProperties(BaseTextItem ccItem, TextItem idmlItem, ColorSpace colorSpace, bool isRichText)
        {
            var story = idmlItem.Story;

            ccItem.Text = isRichText ? TextStoryParser.GetFormattedText(story) : TextStoryParser.GetText(story);

            // Runs after Text is set, since it works on the text just assigned.
            ParserHelper.ParseInStringPlaceholders(ccItem);

            ccItem.IsRichText = isRichText;
            ccItem.Font = TextStoryParser.GetFontSettings(story) ?? ccItem.Font;
            ccItem.Underline = TextStoryParser.GetUnderline(story) ?? ccItem.Underline;
            ccItem.Color = FixSpotColor(TextStoryParser.GetColor(story) ?? ccItem.Color);
            ccItem.Tracking = TextStoryParser.GetTracking(story) ?? ccItem.Tracking;
            ccItem.Leading = TextStoryParser.GetLeading(story) ?? ccItem.Leading;
            ccItem.Alignment = TextStoryParser.GetAlignment(story) ?? ccItem.Alignment;
            ccItem.VerticalScale = TextStoryParser.GetVerticalScale(story) ?? ccItem.VerticalScale;
            ccItem.HorizontalScale = TextStoryParser.GetHorizontalScale(story) ?? ccItem.HorizontalScale;
            ccItem.Stroke = TextStoryParser.GetStrokeSettings(story);

            InitShapeProperties(ccItem, idmlItem, colorSpace);
        }

        private static void ApplyFrameConfig(Item ccItem, IIdmlFrameConfig config)
        {
            // Manipulation permissions are applied before the config's own ApplyTo.
            ParserHelper.ApplyManipulationPermissions(ccItem, config);
            config.ApplyTo(ccItem);
        }

        /// <summary>
        /// Returns the item outline in document coordinates and its rotation angle. Unless rotated
        /// is true, the path is rotated back so it is axis-aligned, and callers re-apply the angle
        /// through the item's Transform. Graphic items use their Bounds rectangle, and other items
        /// use their path.
        /// </summary>
        private static Tuple<DrawablePath, double> GetSourcePathAndAngle(SpreadItem idmlItem, bool rotated = false, bool offsetBorder = false)
        {
            using (var path = new Path())
            {
                if (idmlItem is GraphicItem graphicItem)
                {
                    path.DrawRectangle(graphicItem.Bounds);
                }
                else
                {
                    path.DrawPath(idmlItem.Path);
                }

                var insetSpacing = (idmlItem as StraightTextItem)?.InsetSpacing;
                // Text frame insets are read as top, left, bottom, right at indices 0 to 3.
                // Example: bounds (0,0,200,100) with insets [10,5,20,15] map the corners onto
                // (5,10)-(185,80), so text stays inside the inset area.
                if (insetSpacing != null && (insetSpacing[0] > 0 || insetSpacing[1] > 0 || insetSpacing[2] > 0 || insetSpacing[3] > 0))
                {
                    var pathBounds = path.GetBounds();
                    var srcPoints = new[] {
                        new PointF(pathBounds.X, pathBounds.Y),
                        new PointF(pathBounds.X + pathBounds.Width, pathBounds.Y),
                        new PointF(pathBounds.X + pathBounds.Width, pathBounds.Y + pathBounds.Height),
                        new PointF(pathBounds.X, pathBounds.Y + pathBounds.Height),
                    };
                    var dstPoints = new[] {
                        new PointF(pathBounds.X + insetSpacing[1], pathBounds.Y + insetSpacing[0]),
                        new PointF(pathBounds.X + pathBounds.Width - insetSpacing[3], pathBounds.Y + insetSpacing[0]),
                        new PointF(pathBounds.X + pathBounds.Width - insetSpacing[3], pathBounds.Y + pathBounds.Height - insetSpacing[2]),
                        new PointF(pathBounds.X + insetSpacing[1], pathBounds.Y + pathBounds.Height - insetSpacing[2]),
                    };
                    path.ApplyTransform(Matrix.CreateFromProjectivePoints(srcPoints, dstPoints).ToGdiPlusMatrix());
                }

                // Applied after the inset step, so insets are measured in the item's own
                // untransformed space.
                path.ApplyTransform(idmlItem.Transform);

                if (offsetBorder)
                {
                    // Grows the contour by the stroke width, or by nothing when there is no pen.
                    path.OffsetContour(idmlItem.Pen?.Width ?? 0);
                }

                var drawablePath = DrawablePath.FromAdvancedPath(path);

                var psdTransform = PsdParser.GetTransformFromPsdMatrix(idmlItem.Transform);
                var psdAngle = psdTransform.Angle;

            // Rotating a copy back around its first point yields an upright box, and that box's
            // center is rotated forward again to find the pivot. Rotating the real path by the
            // negative angle around that pivot leaves it upright, centered where the rotated
            // shape's center was.
            if (!psdAngle.EqualsOfFloatNumbers(0) && !rotated)
            {
                var rotatedPath = DrawablePath.FromAdvancedPath(path);
                rotatedPath.RotateAt(-psdAngle, rotatedPath.GetFirstPoint());
                var rotatedBounds = rotatedPath.GetBounds();
                var firstPointAfterRotation = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF(rotatedBounds.Left + rotatedBounds.Width/2, rotatedBounds.Top + rotatedBounds.Height/2);
                firstPointAfterRotation.RotateAt(psdAngle, rotatedPath.GetFirstPoint());

                drawablePath.RotateAt(-psdAngle, firstPointAfterRotation);
            }

                return new Tuple<DrawablePath, double>(drawablePath, psdAngle);
            }
        }

        /// <summary>
        /// Graphic items always count as rectangles. For other items, the path is subtracted from
        /// its own bounding rectangle in the item's own coordinates; for example, an ellipse leaves
        /// its four corners and returns false.
        /// </summary>
        private static bool IsRectangle(SpreadItem idmlItem)
        {
            if (idmlItem is GraphicItem)
            {
                return true;
            }

            using (var rectPath = new Path())
            {
                rectPath.DrawRectangle(idmlItem.Path.GetBounds());

                using (var difference = Path.Subtract(rectPath, idmlItem.Path))
                {
                    return difference.Points.Empty();
                }
            }
        }

        /// <summary>
        /// Detects the format from the stream content, not from any file name.
        /// </summary>
        private static bool IsPdf(GraphicItem graphicItem)
        {
            using (var stream = graphicItem.GetSource())
            {
                return ImageReader.RecognizeFormat(stream) == FileFormat.Pdf;
            }
        }

        /// <summary>
        /// Builds a slash-separated name from the named ancestors, outermost first, followed by the
        /// item's own name, for example "Cover/Logo/text".
        /// </summary>
        private static string GetName(SpreadItem item)
        {
            Func<SpreadItem, string> getName = (i) =>
            {
                // Empty names and the literal "$ID/" fall back to a name based on the item's kind;
                // real names have their config markers removed.
                if (!string.IsNullOrEmpty(i.Name) && i.Name != "$ID/")
                {
                    return FrameConfigHandler._markersRegex.Replace(i.Name, "");
                }

                if (i is TextItem)
                {
                    return "text";
                }

                if (i.Items.Count > 0)
                {
                    var graphicItem = i.Items.FirstOrDefault() as GraphicItem;

                    if (i.Items.Count == 1 && graphicItem != null)
                    {
                        // A single graphic child gives the graphic's file name, or "image" when it
                        // has no file name.
                        return System.IO.Path.GetFileName(graphicItem.GetFileName()) ?? "image";
                    }

                    if (i.Path == null)
                    {
                        return "group";
                    }

                    return "graphics frame";
                }

                return "shape";
            };

            string parent = "";
            if (item.Parent != null)
            {
                var parents = new Stack<string>();
                var current = item.Parent;
                // The walk stops at the first ancestor without a name, so ancestors above it are
                // not included.
                while (current?.Name != null)
                {
                    parents.Push(getName(current));
                    current = current.Parent;
                }

                if (parents.Count > 0)
                {
                    // Without named ancestors the prefix stays empty, so no leading separator
                    // appears.
                    parent = string.Join("/", parents.ToArray()) + "/";
                }
            }

            string itemName = getName(item);
            // Only the item's own name is trimmed; ancestor names are used as returned.
            return parent + itemName.Trim();
        }

        /// <summary>
        /// Spot colors become their ink's alternative color; other colors, and null, pass through
        /// unchanged.
        /// </summary>
        private static Color FixSpotColor(Color color)
        {
            return ((color as SpotColor)?.Ink.AlternativeColor) ?? color;
        }

        private static TextVerticalAlignment VerticalJustificationToVerticalAlignment(VerticalJustification justification)
        {
            switch (justification)
            {
                case VerticalJustification.Bottom:
                    return TextVerticalAlignment.Bottom;
                case VerticalJustification.Center:
                    return TextVerticalAlignment.Center;
                default:
                    // Any other justification value falls back to top alignment.
                    return TextVerticalAlignment.Top;
            }
        }

        private static TextWrappingMode WrapModeToTextWrappingMode(WrapMode mode)
        {
            switch (mode)
            {
                case WrapMode.JumpObject:
                    return TextWrappingMode.TopBottom;
                case WrapMode.BoundingBox:
                    return TextWrappingMode.Square;
                default:
                    // Any other wrap mode turns text wrapping off.
                    return TextWrappingMode.None;
            }
        }
    }
}
