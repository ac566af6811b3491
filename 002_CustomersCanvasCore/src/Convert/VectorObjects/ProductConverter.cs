/*
 * Converts a Product model into layers and vector objects on an Aurigma ICanvas, and back again.
 * The forward pass walks each surface, then its mockup and print areas, then their containers and
 * items. It builds a parallel MetaProduct tree, stores it in the canvas tags under
 * ProductMetaTagName, and links meta nodes to the model objects and layers they came from. The
 * reverse pass reads that stored meta and asks it to restore the product, so it only works on
 * canvases filled by the forward pass. Items are turned into vector objects by one ItemConverter
 * per container batch, which is read and then reset after each container.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Model;
using PointF = System.Drawing.PointF;

namespace CustomersCanvas.Core.Convert.VectorObjects
{
    /// <summary>
    /// Declares one abstract overload per item type, so a subclass handles each kind separately;
    /// adding an item type means adding an overload here, which every concrete visitor must then
    /// implement.
    /// </summary>
    public abstract class ItemVisitor
    {
        public abstract void Visit(SmartItem smart);
        public abstract void Visit(BarcodeItem image);
        public abstract void Visit(ImageItem image);
        public abstract void Visit(DashedLineItem dashedLine);
        public abstract void Visit(LineItem line);
        public abstract void Visit(EllipseItem ellipse);
        public abstract void Visit(PolylineItem polyline);
        public abstract void Visit(RectangleItem rectangle);
        public abstract void Visit(PlainTextItem plainText);
        public abstract void Visit(BoundedTextItem boundedText);
        public abstract void Visit(CurvedTextItem curvedText);
        public abstract void Visit(GridItem grid);
        public abstract void Visit(PlaceholderItem placeholder);
        public abstract void Visit(ShapeItem shape);
        public abstract void Visit(PathBoundedTextItem pathBoundedText);
        public abstract void Visit(AutoScaledTextItem autoScaledText); 
    }

    /// <summary>
    /// Same overload set as ItemVisitor, but each visit returns a value of type T instead of
    /// collecting state.
    /// </summary>
    public abstract class ItemVisitor<T>
    {
        public abstract T Visit(SmartItem smart);
        public abstract T Visit(BarcodeItem image);
        public abstract T Visit(ImageItem image);
        public abstract T Visit(DashedLineItem dashedLine);
        public abstract T Visit(LineItem line);
        public abstract T Visit(EllipseItem ellipse);
        public abstract T Visit(PolylineItem polyline);
        public abstract T Visit(RectangleItem rectangle);
        public abstract T Visit(PlainTextItem plainText);
        public abstract T Visit(BoundedTextItem boundedText);
        public abstract T Visit(CurvedTextItem curvedText);
        public abstract T Visit(GridItem grid);
        public abstract T Visit(PlaceholderItem placeholder);
        public abstract T Visit(ShapeItem shape);
        public abstract T Visit(PathBoundedTextItem pathBoundedText);
        public abstract T Visit(AutoScaledTextItem autoScaledText); 
    }

    public static class ProductConverter
    {
        /// <summary>
        /// Tag key shared by both Convert methods; the reverse conversion finds the meta only if
        /// the forward one stored it under this same key.
        /// </summary>
        public const string ProductMetaTagName = "ProductModel";

        /// <summary>
        /// Placeholders are the surface and its index, then the print area and its index; the
        /// objects themselves go in through their string forms, and the suffix separates
        /// safety-line, crop-mark and content layer names.
        /// </summary>
        private const string _safetyLinesLayerNameTmpl = "surface[{0}_{1}]_printArea[{2}_{3}]_safety_lines";
        private const string _cropMarksLayerNameTmpl = "surface[{0}_{1}]_printArea[{2}_{3}]_crop_marks";
        private const string _printAreaLayerNameTmpl = "surface[{0}_{1}]_printArea[{2}_{3}]";
        /// <summary>
        /// Mockup names take only three values, the surface, its index and the mockup, since a
        /// surface has at most one mockup.
        /// </summary>
        private const string _mockupLayerNameTmpl = "surface[{0}_{1}]_mockup[{2}]";

        /// <summary>
        /// Uses an `as` cast, so a missing meta or a tag of any other type ends in
        /// NotSupportedException, not a cast error.
        /// </summary>
        public static void Convert(ICanvas canvas, out Product product)
        {
            if (canvas == null) throw new NullReferenceException("canvas");

            var productMeta = canvas.Tags[ProductMetaTagName] as Meta.MetaProduct;
            if (productMeta == null) throw new NotSupportedException("Unable to convert canvas");

            product = productMeta.Restore(canvas);
        }

        /// <summary>
        /// Adds layers to whatever the canvas already holds and overwrites the meta tag. Any null
        /// Id on product, surface, mockup, print area or container gets a fresh GUID, so two
        /// conversions of the same id-less product give different ids.
        /// </summary>
        public static void Convert(Product product, ICanvas canvas)
        {
            if (product == null) throw new NullReferenceException("product");

            // Tags are copied into a new dictionary, so adding or removing keys on the meta later
            // does not change the product's own dictionary.
            var productMeta = new Meta.MetaProduct
                                {
                                    Id = product.Id ?? Guid.NewGuid().ToString(),
                                    Name = product.Name,
                                    Tags = new Dictionary<string, object>(product.Tags),
                                    Surfaces = new Meta.MetaSurface[product.Surfaces.Count]
                                };
            // The meta is attached before its Surfaces array is filled; the loop below fills each
            // slot in place.
            canvas.Tags[ProductMetaTagName] = productMeta;

            for (var surfaceIndex = 0; surfaceIndex < product.Surfaces.Count; surfaceIndex++)
            {
                var surface = product.Surfaces[surfaceIndex];
                // Only the first surface sets the canvas workspace size; the sizes of the other
                // surfaces are kept only in their meta.
                if (surfaceIndex == 0)
                {
                    canvas.WorkspaceWidth = surface.Width;
                    canvas.WorkspaceHeight = surface.Height;
                }

                var metaSurface = new Meta.MetaSurface
                {
                    Id = surface.Id ?? Guid.NewGuid().ToString(),
                    Name = surface.Name,
                    Height = surface.Height,
                    Width = surface.Width,
                    RotateAngle = surface.RotateAngle,
                    ParentProductId = productMeta.Id,
                    PrintAreas = new Meta.MetaPrintArea[surface.PrintAreas.Count]
                };

                productMeta.Surfaces[surfaceIndex] = metaSurface;

                // These start as empty lists so the concatenation at the end of the loop works
                // when the surface has no mockup, safety lines or crop marks.
                var mockupContainerLayers = new List<Layer>();
                var upMockupContainerLayers = new List<Layer>();
                var safetyLinesLayers = new List<Layer>();
                var cropMarksLayers = new List<Layer>();

                // Attaching mockup container layers ...

                var mockup = surface.Mockup;
                if (mockup != null)
                {
                    var metaMockup = new Meta.MetaSurfaceMockup
                    {
                        Id = mockup.Id ?? Guid.NewGuid().ToString(),
                        ParentSurfaceId = metaSurface.Id,
                        Name = mockup.Name
                    };
                    metaSurface.Mockup = metaMockup;

                    // Down and up containers share this prefix, so their layer names differ only
                    // by container name.
                    var mockupBaseLayerName = string.Format(_mockupLayerNameTmpl, surface, surfaceIndex, mockup);
                    // The factory casts each container to MockupContainer, so a container of
                    // another type here throws InvalidCastException. No parent location is passed,
                    // so mockup container regions are used as they stand.
                    mockupContainerLayers = ConvertContainersToLayers<Meta.MetaMockupContainer>(
                        mockup.DownContainers, 
                        mockupBaseLayerName, 
                        metaMockup.Id, container => new Meta.MetaMockupContainer((MockupContainer) container),
                        out metaMockup.DownContainers);

                    upMockupContainerLayers = ConvertContainersToLayers<Meta.MetaMockupContainer>(
                        mockup.UpContainers,
                        mockupBaseLayerName,
                        metaMockup.Id, container => new Meta.MetaMockupContainer((MockupContainer)container),
                        out metaMockup.UpContainers);       
                }

                // Attaching print area container (alternatively: content layer) layers ...

                var printAreaLayers = new List<Layer>();
                // Each print area gets a meta entry with references both ways, its content layers,
                // and optional safety-line and crop-mark layers.
                for (var printAreaIndex = 0; printAreaIndex < surface.PrintAreas.Count; printAreaIndex++)
                {
                    var printArea = surface.PrintAreas[printAreaIndex];
                    var metaPrintArea = new Meta.MetaPrintArea
                                          {
                                              Id = printArea.Id ?? Guid.NewGuid().ToString(),
                                              Name = printArea.Name,
                                              Bounds = printArea.Bounds, 
                                              CorrespondingPrintArea = printArea,
                                              SafetyLines = printArea.SafetyLines,
                                              CropMarks = printArea.CropMarks
                                          };

                    // Together with CorrespondingPrintArea above, this links model and meta both
                    // ways, so code holding either one can reach the other.
                    printArea.CorrespondingMetaPrintArea = metaPrintArea;
                    metaSurface.PrintAreas[printAreaIndex] = metaPrintArea;

                    var baseLayerName = string.Format(_printAreaLayerNameTmpl, surface, surfaceIndex, printArea, printAreaIndex);
                    // Container regions are relative to the print area. They are shifted by its
                    // bounds location; for example, bounds at (100, 50) move a region at (10, 10)
                    // to (110, 60). The parent id passed is the surface id, not the print area id.
                    printAreaLayers.AddRange(ConvertContainersToLayers<Meta.MetaPrintAreaContainer>(
                        printArea.Containers,
                        baseLayerName,
                        metaSurface.Id, (c) => new Meta.MetaPrintAreaContainer(),
                        out metaPrintArea.Containers, printArea.Bounds.Location));

                    // Creating safety lines ...

                    if (metaPrintArea.SafetyLines != null && metaPrintArea.SafetyLines.Count > 0)
                    {
                        // The canvas TargetDpi is passed on when set, and 72 is used when it is
                        // not.
                        var safetyLinesLayerName = string.Format(_safetyLinesLayerNameTmpl, surface, surfaceIndex, printArea, printAreaIndex);
                        safetyLinesLayers.Add(
                            CreateSafetyLinesLayer(safetyLinesLayerName, metaPrintArea, (canvas.TargetDpi.HasValue ? canvas.TargetDpi.Value : 72.0f)));
                    }

                    // Creating crop marks ...

                    if (metaPrintArea.CropMarks != null && metaPrintArea.CropMarks.Count > 0)
                    {
                        // Crop marks get their own locked layer per print area, named with the
                        // same placeholders as the safety lines.
                        var cropMarksLayerName = string.Format(_cropMarksLayerNameTmpl, surface, surfaceIndex, printArea, printAreaIndex);
                        cropMarksLayers.Add(CreateCropMarksLayer(cropMarksLayerName, metaPrintArea));
                    }
                }

                // Creating result set of layers for canvas ...

                foreach (var layer in mockupContainerLayers.Concat(printAreaLayers)
                    .Concat(upMockupContainerLayers)
                    .Concat(safetyLinesLayers)
                    .Concat(cropMarksLayers))
                {
                    // Layers go in this order: down mockup, print area content, up mockup, safety
                    // lines, crop marks. Only the first surface's layers are visible; the layers
                    // of later surfaces are added hidden.
                    layer.Visible = surfaceIndex == 0;
                    canvas.Layers.Add(layer);
                }
            }
        }

        #region Creating container layers

        /// <summary>
        /// Makes one layer per container and fills containersMeta with one meta per container, in
        /// the same order. A null container list gives an empty layer list and an empty meta list,
        /// so the out value is always assigned.
        /// </summary>
        private static List<Layer> ConvertContainersToLayers<T>(IEnumerable<BaseContainer> containers, string layerPrefix, 
            string parentComponentId, Func<BaseContainer, T> createContainerMeta, out IList<T> containersMeta, PointF? parentLocation = null) where T : Meta.BaseMetaContainer
        {
            containersMeta = new List<T>();

            var layers = new List<Layer>();
            if (containers == null)
                return layers;
            
            // One converter serves every container in this call. The converted objects and meta
            // items must be read before Reset, or they would be lost or carried into the next
            // container.
            var converter = new ItemConverter();

            foreach (var container in containers)
            {
                RectangleF? targetRegion = container.Region;
                // The offset applies only when the container has a region and a parent location
                // was given; a container without a region keeps a null region.
                if (targetRegion.HasValue && parentLocation.HasValue)
                {
                    var tr = targetRegion.Value;
                    tr.Offset(parentLocation.Value);
                    targetRegion = tr;
                }

                // Containers that are not PrintAreaContainer, such as mockup containers, get
                // RenderingType.Default.
                var layer = new Layer
                                {
                                    Name = string.Format("{0}_{1}", layerPrefix, container.Name),
                                    Region = targetRegion,
                                    Locked = container.Locked,
                                    RenderingType = (container as PrintAreaContainer)?.RenderingType ?? RenderingType.Default
                                };
                // Converting items ...
                foreach (var item in container.Items)
                    item.Accept(converter);

                layer.VObjects.AddRange(converter.GetConvertedVObjects());

                layers.Add(layer);

                // The caller's factory creates the right meta subtype; the fields common to all
                // containers are then filled here.
                var metaContainer = createContainerMeta(container);
                metaContainer.Id = container.Id ?? Guid.NewGuid().ToString();
                metaContainer.Name = container.Name;
                metaContainer.ParentComponentId = parentComponentId;
                metaContainer.Items = converter.GetMetaItems();
                metaContainer.CorrespondingLayer = layer;

                // Links the model container to its meta, which in turn points to the layer, so the
                // chain from container to meta to layer can be followed.
                container.CorrespondingMetaContainer = metaContainer;
                converter.Reset();

                containersMeta.Add(metaContainer);
            }

            return layers;
        }

        /// <summary>
        /// Builds a locked layer holding the outline shapes of every safety line of the print area.
        /// Its UniqueId is stored on the meta so the layer can be found again by id.
        /// </summary>
        private static Layer CreateSafetyLinesLayer(string safetyLinesLayerName, Meta.MetaPrintArea metaPrintArea, float targetDpi)
        {
            var safetyLinesLayer = new Layer { Locked = true, Name = safetyLinesLayerName };
            metaPrintArea.SafetyLinesLayerId = safetyLinesLayer.UniqueId;

            // Each safety line yields a sequence of shapes, and each sequence is added as a range.
            foreach (var obj in from safetyLine in metaPrintArea.SafetyLines 
                                select CreateDashedRectangle(metaPrintArea.Bounds, safetyLine, targetDpi))
            {
                safetyLinesLayer.VObjects.AddRange(obj);
            }

            return safetyLinesLayer;
        }

        /// <summary>
        /// Builds a locked layer with the notes and edge lines of every crop mark, and records its
        /// id on the meta print area.
        /// </summary>
        private static Layer CreateCropMarksLayer(string cropMarksLayerName, Meta.MetaPrintArea metaPrintArea)
        {
            var cropMarksLayer = new Layer { Locked = true, Name = cropMarksLayerName };
            metaPrintArea.CropMarksLayerId = cropMarksLayer.UniqueId;

            foreach (var obj in metaPrintArea.CropMarks
                .Select(cropMark => CreateCropMarks(metaPrintArea.Bounds, cropMark))
                .SelectMany(x => x.ToList()))
            {
                cropMarksLayer.VObjects.Add(obj);
            }

            return cropMarksLayer;
        }

        /// <summary>
        /// Lazily yields the text notes for the left, top, right and bottom sides, in that order,
        /// then eight hidden lines, two per side. Horizontal lines run inward from the left or
        /// right edge over Length.Horizontal, placed Margin.Vertical in from the top or bottom
        /// edge. Vertical lines run inward from the top or bottom edge over Length.Vertical, placed
        /// Margin.Horizontal in from the left or right edge.
        /// </summary>
        private static IEnumerable<VObject> CreateCropMarks(RectangleF bounds, CropMark cropMark)
        {
            Func<string, float, float, float, float, LineVObject> getEdge = (sideName, x1, y1, x2, y2) =>
            {
                // Lines carry NoShow and a fixed width, so their stroke width stays at WidthPx
                // whatever the zoom.
                var result = new LineVObject(x1, y1, x2, y2) {Permissions = {NoShow = true},
                                                              Name = String.Format("{0}_{1}", "cropmark", sideName),
                                                              Color = cropMark.Color,
                                                              FixedWidth = true,
                                                              Width = cropMark.WidthPx };
                return result;
            };

            float horizontalMargin = cropMark.Margin.Horizontal;
            float verticalMargin = cropMark.Margin.Vertical;

            float horizontalLength = cropMark.Length.Horizontal;
            float verticalLength = cropMark.Length.Vertical;

            // Returns a layout box on the given edge. Left and right boxes sit at the vertical
            // middle of that edge, and top and bottom boxes at its horizontal middle. Any other
            // edge name gives an empty RectangleF.
            Func<CropMarkText, string, RectangleF> textPlacements = (text, edge) =>
            {
                float topBottomMargin = cropMark.Margin.Horizontal*text.MarkMargin;
                float leftRightMargin = cropMark.Margin.Vertical*text.EdgeMargin;
                // Example: bounds width 200, horizontal margin 10 and MarkMargin 0.5 give
                // topBottomMargin 5, so the width is 200 - 20 - 10 = 170.
                float lrTextWidth = bounds.Right - bounds.Left - horizontalMargin*2 - topBottomMargin*2;

                float leftRightMarginScaled = cropMark.Margin.Horizontal * text.EdgeMargin;
                float topBottomMarginScaled = cropMark.Margin.Vertical * text.MarkMargin;
                // Side text width is the bounds height less twice the vertical margin and twice
                // the scaled mark margin; with height 100, vertical margin 5 and a scaled margin
                // of 2.5, that is 100 - 10 - 5 = 85.
                float tbTextWidth = (bounds.Bottom - bounds.Top - verticalMargin*2 - topBottomMarginScaled*2);

                switch (edge)
                {
                case "left":
                    return new RotatedRectangleF(bounds.Left, bounds.Top + (bounds.Bottom - bounds.Top) / 2,
                        tbTextWidth, (horizontalMargin - leftRightMarginScaled) * 2, 0).ToRectangleF();
                case "top":
                    return new RotatedRectangleF(
                        bounds.Left + (bounds.Right - bounds.Left)/2,
                        bounds.Top,
                        lrTextWidth, (verticalMargin - leftRightMargin)*2, 0).ToRectangleF();
                case "right":
                    return new RotatedRectangleF(
                            bounds.Right,
                            bounds.Top + (bounds.Bottom - bounds.Top)/2,
                        tbTextWidth, (horizontalMargin - leftRightMarginScaled) * 2, 0).ToRectangleF();
                case "bottom":

                    return new RotatedRectangleF(
                        bounds.Left + (bounds.Right - bounds.Left) / 2,
                        bounds.Bottom,
                        lrTextWidth, (verticalMargin - leftRightMargin)*2, 0).ToRectangleF();
                default:
                    return default(RectangleF);
                }
            };

            // Makes one hidden text object per note, in ArialMT at the note's font size and in the
            // crop mark's color.
            Func<CropMarkText, string, BoundedTextVObject> getText = (text, edge) =>
            {
                RectangleF layout = textPlacements(text, edge);
                int angle = 0;
                TextAlignment textAlignment; 
                Aurigma.GraphicsMill.AjaxControls.VectorObjects.TextVerticalAlignment textVerAlignment = TextVerticalAlignment.Top;

                // Any alignment value other than the three listed falls back to Left.
                switch (text.Alignment)
                {
                    case CropMarkTextAlignment.Left:
                        textAlignment = TextAlignment.Left;
                        break;
                    case CropMarkTextAlignment.Center:
                        textAlignment = TextAlignment.Center;
                        break;
                    case CropMarkTextAlignment.Right:
                        textAlignment = TextAlignment.Right;
                        break;
                    default:
                        textAlignment = TextAlignment.Left;
                        break;
                }

                // Side notes are rotated 90 degrees, while top and bottom notes stay at 0. Top and
                // right notes align to the bottom of their box, and left and bottom notes to the
                // top.
                switch(edge)
                {
                    case "left":
                        angle = 90;
                        textVerAlignment = TextVerticalAlignment.Top;
                        break;
                    case "top":
                        textVerAlignment = TextVerticalAlignment.Bottom;
                        break;
                    case "right":
                        textVerAlignment = TextVerticalAlignment.Bottom;
                        angle = 90;
                        break;
                    case "bottom":
                        textVerAlignment = TextVerticalAlignment.Top;
                        break;
                }

                var result = new BoundedTextVObject(text.Text, layout, "ArialMT", text.FontSize) {Angle = angle,
                                                                                            Permissions = {NoShow = true},
                                                                                            Name = "cropmark_text",
                                                                                            TextColor = cropMark.Color,
                                                                                            Alignment = textAlignment,
                                                                                            VerticalAlignment = textVerAlignment};
                return result;
            };
 
            // A null note list for a side is skipped, so only the edge lines are produced for that
            // side.
            if (cropMark.LeftNotes != null)
            {
                foreach (var t in cropMark.LeftNotes)
                {
                    yield return getText(t, "left");
                }
            }
            if (cropMark.TopNotes != null)
            {
                foreach (var t in cropMark.TopNotes)
                {
                    yield return getText(t, "top");
                }
            }

            if (cropMark.RightNotes != null)
            {
                foreach (var t in cropMark.RightNotes)
                {
                    yield return getText(t, "right");
                }
            }
            if (cropMark.BottomNotes != null)
            {
                foreach (var t in cropMark.BottomNotes)
                {
                    yield return getText(t, "bottom");
                }
            }

            // Worked case: bounds (0, 0, 200, 100), margin 10 horizontal and 5 vertical, length 8
            // horizontal and 4 vertical. This line then runs from (0, 5) to (8, 5), and top_1 runs
            // from (10, 0) to (10, 4).
            yield return getEdge("left_1", bounds.Left, bounds.Top + verticalMargin,
                bounds.Left + horizontalLength, bounds.Top + verticalMargin);

            yield return getEdge("left_2", bounds.Left, bounds.Bottom - verticalMargin,
                bounds.Left + horizontalLength, bounds.Bottom - verticalMargin);

            yield return getEdge("top_1", bounds.Left + horizontalMargin, bounds.Top,
                bounds.Left + horizontalMargin, bounds.Top + verticalLength);

            yield return getEdge("top_2", bounds.Right - horizontalMargin, bounds.Top,
                bounds.Right - horizontalMargin, bounds.Top + verticalLength);

            yield return getEdge("right_1", bounds.Right - horizontalLength, bounds.Top + verticalMargin,
                bounds.Right, bounds.Top + verticalMargin);

            yield return getEdge("right_2", bounds.Right - horizontalLength, bounds.Bottom - verticalMargin,
                bounds.Right, bounds.Bottom - verticalMargin);

            yield return getEdge("bottom_1", bounds.Left + horizontalMargin, bounds.Bottom - verticalLength ,
                bounds.Left + horizontalMargin, bounds.Bottom);

            yield return getEdge("bottom_2", bounds.Right - horizontalMargin, bounds.Bottom - verticalLength,
                bounds.Right - horizontalMargin, bounds.Bottom);
        }

        /// <summary>
        /// Yields one rounded-rectangle outline for the safety line, placed at the rectangle that
        /// safetyLine.GetRectangle derives from the print area bounds. It is used by
        /// CreateSafetyLinesLayer.
        /// </summary>
        public static IEnumerable<BaseRectangleVObject> CreateDashedRectangle(RectangleF bounds, SafetyLine safetyLine, float targetDpi)
        {
            Func<RectangleF, SizeF[], ShapeVObject> getShape = (rectangle, radiuses) =>
            {
                // Transparent fill leaves only the outline. The dash pattern is StepPx followed by
                // a fixed 3, and the object carries a NoPrint permission, while crop marks use
                // NoShow instead.
                var result = new ShapeVObject(Path.CreateRoundedRectanglePath(rectangle, radiuses))
                {
                    Permissions = new Permission { NoPrint = true },
                    Name = string.Format("{0}_shape", safetyLine.Name),
                    FillColor = RgbColor.Transparent,
                    BorderColor = safetyLine.Color,
                    BorderWidth = safetyLine.WidthPx,
                    FixedBorderWidth = true,
                    AltBorderColor = safetyLine.AltColor,
                    Dash = new[] { safetyLine.StepPx, 3f }
                };
                return result;
            };

            var rect = safetyLine.GetRectangle(bounds);
            // Corner radii come from GetCornerRadiuses on the same bounds, so the rounding follows
            // the print area size.
            yield return getShape(rect, safetyLine.GetCornerRadiuses(bounds, 72f));
        }
        #endregion
    }
}
