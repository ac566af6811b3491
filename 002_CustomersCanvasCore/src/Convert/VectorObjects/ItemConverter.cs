/*
 * Turns product-model items into vector objects plus matching metadata records, using double
 * dispatch. Convert calls item.Accept, which calls back the Visit overload for the item's type.
 * Each overload passes factory lambdas to one of two generic Convert helpers. The main helper
 * builds the vector object, copies the shared item properties onto it, shifts it by the print-area
 * offset when that applies, and appends it and its metadata to two lists. Those lists keep growing
 * across calls until Reset clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs;
using static CustomersCanvas.Core.Convert.VectorObjects.Meta;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;
using ResizeGripsPermissions = Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions;

namespace CustomersCanvas.Core.Convert.VectorObjects
{
    public class ItemConverter : ItemVisitor
    {
        /// <summary>
        /// When true, items whose container is a PrintAreaContainer are translated by the print
        /// area's bounds. Placeholder content and frames are converted with the opposite flag
        /// (!PrintAreaTransformEnabled).
        /// </summary>
        public bool PrintAreaTransformEnabled = true;
        /// <summary>
        /// Merges the item's manipulation, visualization and toolbar permissions into one
        /// Permission. It starts from Permission(true), so any flag not assigned here keeps the
        /// value that constructor gives it.
        /// </summary>
        private static Permission GetVoPermission(Item item)
        {
            var manipulationPermissions = item.ManipulationPermissions;
            var visualizationPermissions = item.VisualizationPermissions;
            var itemPermissions = item.ItemPermissions;
            var voPermission = new Permission(true)
            {
                AllowDelete = manipulationPermissions.AllowDelete,
                AllowMoveHorizontal = manipulationPermissions.AllowMoveHorizontal,
                AllowMoveVertical = manipulationPermissions.AllowMoveVertical,
                AllowRotate = manipulationPermissions.AllowRotate,
                AllowDragAndDrop = manipulationPermissions.AllowDragAndDrop,
                NoPrint = visualizationPermissions.NoPrint,
                NoShow = visualizationPermissions.NoShow,
                ShowDeleteToolbarButton = itemPermissions.ItemToolbarPermissions.ShowDeleteButton,
                ShowEditToolbarButton = itemPermissions.ItemToolbarPermissions.ShowEditButton,
                ShowSelectToolbarButton = itemPermissions.ItemToolbarPermissions.ShowSelectButton
            };

            // Grips are copied only when present. The Corner array is cloned so the vector object
            // and the item never share one array. A null Corner becomes an empty array.
            if (manipulationPermissions.ResizeGrips != null)
            {
                voPermission.ResizeGrips = new ResizeGripsPermissions
                {
                    Edge = manipulationPermissions.ResizeGrips.Edge,
                    Corner = manipulationPermissions.ResizeGrips.Corner != null
                        ? (string[])manipulationPermissions.ResizeGrips.Corner.Clone()
                        : new string[0]
                };
            }

            // Only placeholders carry content-edit and select-button permissions.
            var placeholder = item as PlaceholderItem;
            if (placeholder != null)
            {
                voPermission.AllowEditContent = placeholder.PlaceholderPermissions.AllowEditContent;
                voPermission.ShowSelectButton = placeholder.PlaceholderPermissions.ShowSelectButton;
            }

            return voPermission;
        }

        public VObject Convert(Item item)
        {
            item.Accept(this);
            return _vObjects.Last();
        }

        /// <summary>
        /// Metadata-only path: nothing is added to _vObjects, so the metadata list can outgrow the
        /// vector-object list.
        /// </summary>
        private void Convert<TBaseItem, TBaseItemMeta>(TBaseItem item, Func<TBaseItem, TBaseItemMeta> createItemMeta)
            where TBaseItem : BaseItem
            where TBaseItemMeta : MetaBaseItem
        {
            var baseItemMeta = createItemMeta(item);
            // An item without an Id gets a new GUID string, so converting the same id-less item
            // twice yields two different ids.
            baseItemMeta.Id = item.Id ?? Guid.NewGuid().ToString();
            baseItemMeta.Name = item.Name;

            _itemsMeta.Add(baseItemMeta);
        }

        /// <summary>
        /// Order matters here. The factories run first, then the common properties, then the
        /// optional updateVObject, and the print-area translation comes last.
        /// </summary>
        private void Convert<TItem, TItemMeta, TVObject>(TItem item, Func<TItem, TVObject> createVObject,
            Func<TItem, TItemMeta> createItemMeta,
            Action<TItem, TVObject> updateVObject = null)
            where TItem : Item
            where TItemMeta : MetaItem
            where TVObject : BaseRectangleVObject
        {
            var vObject = createVObject(item);
            var itemMeta = createItemMeta(item);
            itemMeta.Id = item.Id ?? Guid.NewGuid().ToString();
            itemMeta.Name = item.Name;

            // Links the metadata record to its vector object by the object's UniqueId.
            itemMeta.CorrespondigVObjectId = vObject.UniqueId;

            vObject.Opacity = item.Opacity;
            vObject.BlendMode = item.BlendMode;
            // The transform is cloned so the later Translate call changes only the vector object,
            // not the source item.
            vObject.Transform = item.Transform.Clone();
            vObject.Permissions = GetVoPermission(item);
            vObject.Locked = item.Locked;
            vObject.TextWrappingMode = item.TextWrappingMode;

            // Runs after the common properties are set and before the print-area translation, so
            // size updates see the final text and font.
            if (updateVObject != null)
                updateVObject(item, vObject);

            BaseContainer container = GetItemParentContainer();

            // For example, a print area with Bounds X=100, Y=50 translates the object's transform
            // by (100, 50). With the flag off, or with a parent that is not a PrintArea, no offset
            // is applied.
            if (container is PrintAreaContainer && PrintAreaTransformEnabled)
            {
                var printArea = container.ParentComponent as PrintArea;
                if (printArea != null)
                {
                    vObject.Transform.Translate(printArea.Bounds.X, printArea.Bounds.Y);
                }
            }

            _vObjects.Add(vObject);
            _itemsMeta.Add(itemMeta);

            // Uses the item's own container first. Failing that, content held by a placeholder
            // takes the placeholder's container. Otherwise it returns null, which skips the
            // translation.
            BaseContainer GetItemParentContainer()
            {
                if (item.ParentContainer != null)
                    return item.ParentContainer;

                var contentItem = item as ContentItem;

                if (contentItem != null && contentItem.ParentPlaceholder != null)
                    return contentItem.ParentPlaceholder.ParentContainer;

                return null;
            }
        }

        public override void Visit(SmartItem smartItem)
        {
            // Smart items produce metadata only, with no vector object.
            Convert(smartItem, item => new MetaSmartItem(item));
        }

        public override void Visit(BarcodeItem barcode)
        {
            // Barcodes share the image factory, which sets IsBarcode when the item is a
            // BarcodeItem.
            Convert(barcode, CreateImageVObject, item => new MetaBarcodeItem(item));
        }

        public override void Visit(ImageItem image)
        {
            Convert(image, CreateImageVObject, item => new MetaImageItem(item));
        }

        public override void Visit(DashedLineItem dashedLine)
        {
            Convert(
                dashedLine,
                item =>
                {
                    // Endpoints are converted from SourcePoint0/SourcePoint1 into the
                    // vector-object PointF type.
                    var result = new DashedLineVObject(new PointF(dashedLine.SourcePoint0), new PointF(dashedLine.SourcePoint1));
                    CopyLineProperties(item, result);
                    result.DashWidth = item.DashWidth;
                    result.AltDashWidth = item.AltDashWidth;
                    result.AltColor = item.AltColor;
                    return result;
                },
                item => new MetaDashedLineItem(item));
        }

        public override void Visit(LineItem line)
        {
            Convert(
                line,
                item =>
                {
                    var result = new LineVObject(new PointF(line.SourcePoint0), new PointF(line.SourcePoint1));
                    CopyLineProperties(line, result);
                    return result;
                },
                item => new MetaLineItem(item));
        }

        public override void Visit(EllipseItem ellipse)
        {
            Convert(
                ellipse,
                item =>
                {
                    var result = new EllipseVObject(ellipse.SourceRectangle);
                    CopyShapeProperties(ellipse, result);
                    return result;
                },
                item => new MetaEllipseItem(item));
        }

        public override void Visit(PolylineItem polyline)
        {
            Convert(
                polyline,
                item => new PolylineVObject(item.SourcePoints.Select(p => new PointF(p)).ToArray())
                {
                    Color = item.Color,
                    Width = item.Width
                },
                item => new MetaPolylineItem(item));
        }

        public override void Visit(RectangleItem rectangle)
        {
            Convert(
                rectangle,
                item =>
                {
                    var result = new RectangleVObject(item.SourceRectangle);
                    CopyShapeProperties(item, result);
                    return result;
                },
                item => new MetaRectangleItem(item));
        }

        public override void Visit(PlainTextItem plainText)
        {
            // After the factory and the common properties, UpdateSize recomputes the object's size
            // from the copied text and font.
            Convert(plainText, item =>
            {
                // The object is created with empty text and an ArialMT 10 font. CopyTextProperties
                // then sets the text and copies the item's font over this one.
                var result = new PlainTextVObject(string.Empty, item.BaselineLocation, "ArialMT", 10.0f) { IsVertical = item.IsVertical };
                CopyTextProperties(item, result);
                return result;
            },
            item => new MetaPlainTextItem(item), (item, vObject) => vObject.UpdateSize());
        }

        public override void Visit(AutoScaledTextItem autoScaledText)
        {
            Convert(autoScaledText, item =>
            {
                var result = new AutoScaledTextVObject(string.Empty, item.TextRectangle, "ArialMT", 10.0f) { IsVertical = item.IsVertical };
                CopyTextProperties(item, result);
                return result;
            }, item => new MetaAutoScaledTextItem(item));
        }

        public override void Visit(BoundedTextItem boundedText)
        {
            Convert(boundedText, item =>
            {
                var result = new BoundedTextVObject(string.Empty, item.TextRectangle, "ArialMT", 10.0f);
                CopyTextProperties(item, result);
                result.OverflowStrategy = item.OverflowStrategy;
                result.TextShrinkMode = item.TextShrinkMode;
                result.WrappingMargin = item.WrappingMargin;
                // The wrapping rectangles and paragraph settings are assigned by reference from
                // the item, not copied.
                result.WrappingRectangles = item.WrappingRectangles;
                result.ParagraphSettings = item.ParagraphSettings;
                result.VerticalAlignment = item.VerticalAlignment;
                result.IsVertical = item.IsVertical;
                result.OriginalVerticalScale = item.OriginalVerticalScale;
                result.OriginalHorizontalScale = item.OriginalHorizontalScale;
                return result;
            }, item => new MetaBoundedTextItem(item));
        }

        public override void Visit(PathBoundedTextItem pathBoundedText)
        {
            Convert(pathBoundedText, item =>
            {
                var result = new PathBoundedTextVObject(string.Empty, item.BoundingPaths, "ArialMT", 10.0f);
                CopyTextProperties(item, result);
                result.WrappingMargin = item.WrappingMargin;
                result.WrappingRectangles = item.WrappingRectangles;
                result.ParagraphSettings = item.ParagraphSettings;
                result.IsVertical = item.IsVertical;
                return result;
            }, item => new MetaPathBoundedTextItem(item));
        }

        public override void Visit(CurvedTextItem curvedText)
        {
            Convert(curvedText, item =>
            {
                // The text path is cloned, so the vector object never shares the item's Path
                // instance.
                var result = new CurvedTextVObject(string.Empty, (Path)item.TextPath.Clone(), "ArialMT", 10.0f)
                {
                    FitToPath = item.FitToPath,
                    Stretch = item.Stretch,
                    OriginalFontSize = item.OriginalFontSize,
                    FitToPathStep = item.FitToPathStep,
                    Start = item.Start,
                    End = item.End
                };
                CopyTextProperties(item, result);
                return result;
            }, item => new MetaCurvedTextItem(item), (item, vObject) =>
            {
                // After UpdateSize, the font size it produced is written back into the item, so
                // converting a curved text changes the source item's Font.Size.
                vObject.UpdateSize();
                item.Font.Size = vObject.Font.Size;
            });
        }

        public override void Visit(GridItem grid)
        {
            Convert(grid, item => new GridVObject(item.Location.X, item.Location.Y, item.Cols, item.Rows, item.StepX, item.StepY)
            {
                LineWidth = item.LineWidth,
                HorizontalLineColor = item.HorizontalLineColor,
                VerticalLineColor = item.VerticalLineColor
            }, item => new MetaGridItem(item));
        }

        public override void Visit(PlaceholderItem placeholder)
        {
            Convert(placeholder, item =>
            {
                // Empty content gives a placeholder with null content. A null TopFrames or
                // BottomFrames list stays null, and each frame is converted like the content. The
                // placeholder's angle comes from its own transform.
                var result = new PlaceholderVObject(item.IsEmptyContent ? null : (ContentVObject)item.Content.GetCorrespondingVObject(!PrintAreaTransformEnabled), placeholder.SourcePath, (float)placeholder.Transform.Angle)
                {
                    IsStubContent = item.IsStubContent,
                    IsCoverMode = item.IsCoverMode,
                    FixedStubContentSize = item.FixedStubContentSize,
                    TopFrames = item.TopFrames == null ? null : item.TopFrames.Select(contentItem => (ContentVObject) contentItem.GetCorrespondingVObject(!PrintAreaTransformEnabled)).ToList(),
                    BottomFrames = item.BottomFrames == null ? null : item.BottomFrames.Select(contentItem => (ContentVObject)contentItem.GetCorrespondingVObject(!PrintAreaTransformEnabled)).ToList(),
                };
                CopyShapeProperties(placeholder, result);
                return result;
            }, item => new MetaPlaceholderItem(item));
        }

        public override void Visit(ShapeItem shape)
        {
            Convert(shape, item => new ShapeVObject(item.SourcePath)
            {
                BorderWidth = shape.BorderWidth,
                BorderColor = shape.BorderColor,
                FillColor = shape.FillColor
            }, item => new MetaShapeItem(item));
        }

        public IEnumerable<VObject> GetConvertedVObjects()
        {
            // Returns a copy, so later conversions or Reset do not change what the caller already
            // holds.
            return _vObjects.ToList();
        }

        public IEnumerable<MetaBaseItem> GetMetaItems()
        {
            return _itemsMeta.ToList();
        }

        /// <summary>
        /// Without this call, the results of every earlier conversion stay in both lists and in the
        /// GetConverted results.
        /// </summary>
        public void Reset()
        {
            _vObjects.Clear();
            _itemsMeta.Clear();
        }

        /// <summary>
        /// Position and size come from SourceRectangle. The image is loaded according to the source
        /// type. SourceType.None leaves the object without an image, and any other unlisted type
        /// throws NotImplementedException.
        /// </summary>
        private static ImageVObject CreateImageVObject(ImageItem imageItem)
        {
            ImageVObject imageVObject = new ImageVObject(false, new PointF(
                imageItem.SourceRectangle.Location), imageItem.SourceRectangle.Width, imageItem.SourceRectangle.Height)
            {
                Effect = imageItem.Effect,
                OverlayColor = imageItem.OverlayColor,
                OverlayBlendMode = imageItem.OverlayBlendMode,
                OverlayOpacity = imageItem.OverlayOpacity
            };

            switch (imageItem.Source.Type)
            {
                case ImageItem.ImageSource.SourceType.Bitmap:
                    // In-memory bitmaps are loaded with the PNG file format.
                    imageVObject.LoadImage(imageItem.Source.Bitmap, FileFormat.Png, false, false);
                    break;
                case ImageItem.ImageSource.SourceType.File:
                    // File and storage sources pass PageIndex, which selects a page of a
                    // multi-page source.
                    imageVObject.LoadImage(imageItem.Source.FileSource, false, false, false, imageItem.Source.PageIndex);
                    break;
                case ImageItem.ImageSource.SourceType.StorageId:
                    imageVObject.LoadImage(imageItem.Source.StorageId, imageItem.Source.PageIndex, false, false);
                    break;
                case ImageItem.ImageSource.SourceType.None:
                    break;
                default:
                    throw new NotImplementedException();
            }

            // The check is on the runtime type, because Visit(BarcodeItem) routes through this
            // same factory.
            if (imageItem is BarcodeItem)
                imageVObject.IsBarcode = true;

            CopyContentProperties(imageItem, imageVObject);

            return imageVObject;
        }

        private static void CopyLineProperties(LineItem lineItem, LineVObject lineVObject)
        {
            lineVObject.Width = lineItem.Width;
            lineVObject.Color = lineItem.Color;
            lineVObject.FixedWidth = lineItem.FixedWidth;
        }

        /// <summary>
        /// Shared by shapes, placeholders and, through CopyContentProperties, by images and text
        /// objects.
        /// </summary>
        private static void CopyShapeProperties(ShapeItem rectangleItem, ShapeVObject rectangleVObject)
        {
            rectangleVObject.BorderWidth = rectangleItem.BorderWidth;
            rectangleVObject.BorderColor = rectangleItem.BorderColor;
            rectangleVObject.FillColor = rectangleItem.FillColor;
        }

        private static void CopyContentProperties(ContentItem contentItem, ContentVObject contentVObject)
        {
            CopyShapeProperties(contentItem, contentVObject);
            contentVObject.MaskOpacity = contentItem.MaskOpacity;
        }

        private static void CopyTextProperties(BaseTextItem textItem, BaseTextVObject textVObject)
        {
            CopyContentProperties(textItem, textVObject);
            textVObject.ActualAngle = textItem.ActualAngle;
            // Rich text is passed as is. Plain text is XML-escaped so characters such as < and &
            // stay literal.
            textVObject.Text = textItem.IsRichText ? textItem.Text : Common.XmlEscape(textItem.Text);
            // Copies the item's font into the object's existing Font rather than replacing it.
            textItem.Font.CopyTo(textVObject.Font);
            textVObject.Alignment = textItem.Alignment;
            textVObject.TextColor = textItem.Color;
            textVObject.Underline = textItem.Underline;
            textVObject.Tracking = textItem.Tracking;
            textVObject.Leading = textItem.Leading;
            textVObject.IsRichText = textItem.IsRichText;
            textVObject.HorizontalScale = textItem.HorizontalScale;
            textVObject.VerticalScale = textItem.VerticalScale;
            textVObject.PreviewScale = textItem.PreviewScale;
            textVObject.Stroke = textItem.Stroke;
            textVObject.Shadow = textItem.Shadow;
            textVObject.CheckTextCrop = textItem.CheckTextCrop;
            textVObject.OverlapLinesEnabled = textItem.OverlapLinesEnabled;
        }

        /// <summary>
        /// Both lists fill in visit order and share lifetime with the converter instance.
        /// Convert(Item) returns the last entry of _vObjects.
        /// </summary>
        private readonly List<VObject> _vObjects = new List<VObject>();
        private readonly List<MetaBaseItem> _itemsMeta = new List<MetaBaseItem>();
    }
}
