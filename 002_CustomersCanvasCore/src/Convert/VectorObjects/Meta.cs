using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.Script.Serialization;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using ZXing;
using BarcodeFormat = ZXing.BarcodeFormat;
using Point = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Point;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using ResizeGripsPermissions = CustomersCanvas.Core.ProductModel.Items.ResizeGripsPermissions;


namespace CustomersCanvas.Core.Convert.VectorObjects
{
    /// <summary>
    /// The static class contains component for storing objects in meta
    /// </summary>
    public static class Meta
    {
        #region MetaModelComponent

        /// <summary>
        /// The base class for all server components: <see cref="Product">Product</see> etc.
        /// </summary>
        public abstract class MetaModelComponent 
        {
            /// <summary>
            /// The component unique Id
            /// </summary>
            public string Id;

            /// <summary>
            /// The component name.
            /// </summary>
            public string Name;

            /// <summary>
            /// An additional information of the component.
            /// </summary>
            public Dictionary<string,object> Tags;

            /// <summary>
            /// Restores the common properties of the component.
            /// </summary>
            protected void BaseRestore(ModelComponent component)
            {
                component.Id = Id;
                component.Name = Name;

                if (Tags != null)
                {
                    foreach (var tag in Tags)
                    {
                        component.Tags.Add(tag.Key, tag.Value);
                    }
                }
            }
        }

        #endregion

        #region Product

        /// <summary>
        /// The component stores an product object
        /// </summary>
        public class MetaProduct : MetaModelComponent
        {
            /// <summary>
            /// Surface, included in the product
            /// </summary>
            public MetaSurface[] Surfaces;

            /// <summary>
            /// Restores product state
            /// </summary>
            /// <param name="canvas">Preview canvas, surfaces should be added to</param>
            public Core.Model.Product Restore(ICanvas canvas)
            {
                var product = new Core.Model.Product(null, "");
                BaseRestore(product);
                foreach (var metaSurface in Surfaces)
                {
                    product.Surfaces.Add(metaSurface.Restore(canvas));
                }

                return product;
            }

            /// <summary>
            /// Returns all items in all containers in all surfaces in all layers of the component
            /// </summary>
            public IEnumerable<MetaBaseItem> AllItems
            {
                get { return Surfaces.SelectMany(s => s.AllItems); }
            }
        }

        #endregion

        #region Surface

        /// <summary>
        /// The component stores an surface object
        /// </summary>
        public class MetaSurface : MetaModelComponent
        {
            /// <summary>
            /// The parent product unique Id
            /// </summary>
            public string ParentProductId;

            /// <summary>
            /// The surface width in mm.
            /// </summary>
            public float Width;

            /// <summary>
            /// The surface height in mm.
            /// </summary>
            public float Height;

            /// <summary>
            /// A degree of surface rotation.
            /// </summary>
            public float RotateAngle;

            /// <summary>
            /// Mockups' parameters
            /// </summary>
            public MetaSurfaceMockup Mockup;


            /// <summary>
            /// Print areas of the surface.
            /// </summary>
            public MetaPrintArea[] PrintAreas;

            /// <summary>
            /// Restores surface object class from the serialization information. 
            /// </summary>
            /// <param name="canvas">Preview canvas, surfaces should be added to</param>
            public Surface Restore(ICanvas canvas)
            {
                var surface = new Surface
                {
                    Width = Width,
                    Height = Height,
                    RotateAngle = RotateAngle
                };
                BaseRestore(surface);
                surface.Mockup = Mockup?.Restore(canvas);
                
                foreach (var info in PrintAreas)
                {
                    surface.PrintAreas.Add(info.Restore(canvas));
                }

                return surface;
            }

            /// <summary>
            /// Returns all items in all containers of the component
            /// </summary>
            public IEnumerable<MetaBaseItem> AllItems
            {

                get {
                    var containers = new List<BaseMetaContainer>();
                    if (Mockup != null)
                    {
                        if (Mockup.DownContainers != null)
                            containers.AddRange(Mockup.DownContainers);
                        if (Mockup.UpContainers != null)
                            containers.AddRange(Mockup.UpContainers);
                    }
                    containers.AddRange(PrintAreas.SelectMany(p => p.Containers));
                    return containers.SelectMany(c => c.Items);
                }
            }
        }

        #endregion

        #region MetaSurfaceMockup

        /// <summary>
        /// The component stores a surface mockup object
        /// </summary>
        public class MetaSurfaceMockup : MetaModelComponent
        {
            /// <summary>
            /// The surface unique Id
            /// </summary>
            public string ParentSurfaceId;

            /// <summary>
            /// The list of containers below design container
            /// </summary>
            public IList<MetaMockupContainer> DownContainers;

            /// <summary>
            /// The list of containers above design container
            /// </summary>
            public IList<MetaMockupContainer> UpContainers;

            /// <summary>
            /// Restores surface mockup state
            /// </summary>
            /// <param name="canvas">Preview canvas, print areas should be added to</param>
            public SurfaceMockup Restore(ICanvas canvas)
            {
                var mockup = new SurfaceMockup(null, null);
                
                BaseRestore(mockup);
                if (DownContainers != null)
                {
                    foreach (var downContainerMeta in DownContainers)
                    {
                        mockup.DownContainers.Add(downContainerMeta.Restore(canvas));
                    }
                }
                if (UpContainers != null)
                {
                    foreach (var upContainerMeta in UpContainers)
                    {
                        mockup.UpContainers.Add(upContainerMeta.Restore(canvas));
                    }
                }
                return mockup;
            }
        }

        #endregion

        #region MetaPrintArea

        /// <summary>
        /// The component stores an print area object
        /// </summary>
        public class MetaPrintArea : MetaModelComponent
        {
            /// <summary>
            /// The print area bounds on the surface.
            /// </summary>
            public RectangleF Bounds;

            /// <summary>
            /// Print Containers of the print area.
            /// </summary>
            public IList<MetaPrintAreaContainer> Containers;

            /// <summary>
            /// Safety lines of the print area.
            /// </summary>
            public IList<SafetyLine> SafetyLines;

            /// <summary>
            /// Crop marks of the print area.
            /// </summary>
            public IList<CropMark> CropMarks;

            /// <summary>
            /// The SafetyLines layer Id.
            /// </summary>
            public string SafetyLinesLayerId;

            /// <summary>
            /// The CropMark layer Id.
            /// </summary>
            public string CropMarksLayerId;

            /// <summary>
            /// The Core.Model.PrintArea that the class corresponds to.
            /// </summary>
            public PrintArea CorrespondingPrintArea;
            
            /// <summary>
            /// Restores print area state from the serialization info
            /// </summary>
            /// <param name="canvas">Preview canvas, print containers should be added to</param>
            public PrintArea Restore(ICanvas canvas)
            {
                var printArea = new PrintArea(null, null, null, null){Bounds = Bounds};
                BaseRestore(printArea);
                if (Containers != null)
                {
                    foreach (var containerInfo in Containers)
                    {
                        var container = containerInfo.Restore(canvas);

                        if (container.Region.HasValue)
                        {
                            var containerLocation = container.Region.Value;
                            containerLocation.Offset(-printArea.Bounds.X, -printArea.Bounds.Y);
                            container.Region = containerLocation;
                        }
                        
                        Action<Item> restoreItemTranslate = i =>
                        {
                            i.Transform.Translate(-printArea.Bounds.X, -printArea.Bounds.Y);
                        };

                        foreach (var itemRect in container.Items.OfType<Item>())
                        {
                            restoreItemTranslate(itemRect);
                            (itemRect as PlaceholderItem)?.UpdateFramesAndContent(restoreItemTranslate);
                        }

                        printArea.Containers.Add(container);
                    }
                }

                if (SafetyLines != null)
                {
                    printArea.SafetyLines.AddRange(SafetyLines);
                }
                if (CropMarks != null)
                {
                    printArea.CropMarks.AddRange(CropMarks);
                }
                
                CorrespondingPrintArea = printArea;
                return printArea;
            }
        }

        #endregion

        #region MetaContainer

        /// <summary>
        /// The base class of all containers
        /// </summary>
        public abstract class BaseMetaContainer : MetaModelComponent
        {
            /// <summary>
            /// The unique Id of the container parent.
            /// </summary>
            public string ParentComponentId;

            /// <summary>
            /// Items included in the container.
            /// </summary>
            public IEnumerable<MetaBaseItem> Items;

            /// <summary>
            /// The layer that the design container  corresponds to.
            /// </summary>
            [ScriptIgnore]
            [JsonIgnore]
            public Layer CorrespondingLayer;

            /// <summary>
            /// Implements restoring logic of the container. Should be overrided by each descendant
            /// </summary>
            protected virtual void RestoreContainer(BaseContainer container, ICanvas canvas)
            {
                BaseRestore(container);
                container.Region = CorrespondingLayer.Region;

                var restoreItems = Items.Select(i => i is MetaItem ? ((MetaItem)i).RestoreItem(CorrespondingLayer) : i.RestoreItem()).ToArray();
                foreach (var restoreItem in restoreItems)
                {
                    container.Items.Add(restoreItem);
                }
            }
        }

        #endregion

        #region MetaPrintAreaContainer

        /// <summary>
        /// The component stores an print area container object
        /// </summary>
        public class MetaPrintAreaContainer : BaseMetaContainer
        {
            /// <summary>
            /// Restores print area container state from the meta object
            /// </summary>
            /// <param name="canvas">Preview canvas, items should be added to</param>
            public PrintAreaContainer Restore(ICanvas canvas)
            {
                var container = new PrintAreaContainer();
                container.SetLocked(CorrespondingLayer.Locked);
                RestoreContainer(container, canvas);
                return container;
            }

            protected override void RestoreContainer(BaseContainer container, ICanvas canvas)
            {
                base.RestoreContainer(container, canvas);
            }
        }

        #endregion

        #region MetaMockupContainer

        /// <summary>
        /// The component stores a mockup container object
        /// </summary>
        public class MetaMockupContainer : BaseMetaContainer
        {
            /// <summary>
            /// Determines if the mockup should be printed.
            /// </summary>
            public bool NoPrint;

            /// <summary>
            /// Determines if the mockup should be shown.
            /// </summary>
            public bool NoShow;

            public SizeF? Size;

            public MetaMockupContainer(MockupContainer container)
            {
                NoPrint = container.NoPrint;
                NoShow = container.NoShow;
                Size = container.Size;
            }

            protected void RestoreProperties(MockupContainer container)
            {
                container.NoPrint = NoPrint;
                container.NoShow = NoShow;
                container.Size = Size;
            }

            /// <summary>
            /// Restores mockup container state from the MockupContainerMeta object
            /// </summary>
            /// <param name="canvas">Preview canvas, items should be added to</param>
            public virtual MockupContainer Restore(ICanvas canvas)
            {
                var container = new MockupContainer(null);
                RestoreProperties(container);
                RestoreContainer(container, canvas);
                return container;
            }
        }

        #endregion

        #region MetaBaseItem

        /// <summary>
        /// The component stores an object of the <see cref="BaseItem"/> class.
        /// </summary>
        public abstract class MetaBaseItem : MetaModelComponent
        {
            /// <summary>
            /// Creates <see cref="BaseItem"/> object based on the specified object
            /// </summary>
            protected abstract BaseItem CreateItem();

            /// <summary>
            /// Restores logic of the item. Should be implemented by each descendant,
            /// </summary>
            protected abstract void RestoreFromMeta(BaseItem item);

            /// <summary>
            /// Restores item state only.
            /// </summary>
            public BaseItem RestoreItem()
            {
                var item = CreateItem();
                item.Name = Name;
                RestoreFromMeta(item);
                
                return item;
            }

            /// <param name="item">Source item.</param>
            protected MetaBaseItem(BaseItem item = null)
            {
            }
        }

        #endregion

        #region MetaItem

        /// <summary>
        /// The component stores an object of the <see cref="SmartItem"/> class.
        /// </summary>
        public class MetaSmartItem : MetaBaseItem
        {
            /// <summary>
            /// DPI using for creating smart object version (if necessary).
            /// </summary>
            public float SourceDpi;

            /// <summary>
            /// DPI of the smart object version (if necessary).
            /// </summary>
            public float SmartObjectDpi;

            /// <summary>
            /// Smart object rectangle
            /// </summary>
            public Rectangle SmartObjectRectangle;

            /// <summary>
            /// Smart object image size
            /// </summary>
            public Size SmartObjectSize;

            /// <summary>
            /// Smart object image storage id
            /// </summary>
            public string SmartObjectStorageId;

            /// <summary>
            /// Control points of warp transformation (in device independent units).
            /// </summary>
            public PointF[] WarpControlPoints;

            /// <summary>
            /// Projective transformation matrix.
            /// If is null than projective transformation wont be applied and
            /// it can be applied during ImageVObject performing.
            /// </summary>
            public Matrix ProjectiveTransform;

            /// <summary>
            /// Mask that cuts the source image and transform its works with 
            /// <see cref="ImageItem.Source"/>.
            /// </summary>
            public Path[] VectorMask;

            public MetaSmartItem(SmartItem item = null)
                : base()
            {
                if (item == null)
                    return;

                SourceDpi = item.SourceDpi;
                SmartObjectDpi = item.SmartObjectDpi;
                SmartObjectRectangle = item.SmartObjectRectangle;
                SmartObjectSize = item.SmartObjectSize;
                SmartObjectStorageId = item.SmartObjectStorageId;
                WarpControlPoints = item.WarpControlPoints;
                ProjectiveTransform = item.ProjectiveTransform;
                VectorMask = item.VectorMask;
            }

            /// <summary>
            /// Creates <see cref="SmartItem"/> object
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new SmartItem();
            }
            
            protected override void RestoreFromMeta(BaseItem item)
            {
                var smartItem = (SmartItem) item;
                smartItem.SourceDpi = SourceDpi;
                smartItem.SmartObjectDpi = SmartObjectDpi;
                smartItem.SmartObjectRectangle = SmartObjectRectangle;
                smartItem.SmartObjectSize = SmartObjectSize;
                smartItem.SmartObjectStorageId = SmartObjectStorageId;
                smartItem.WarpControlPoints = WarpControlPoints;
                smartItem.ProjectiveTransform = ProjectiveTransform;
                smartItem.VectorMask = VectorMask;
            }
        }

        #endregion

        #region MetaItem

        /// <summary>
        /// The component stores a class of item objects. Related server classes are
        /// <see cref="ImageItem"/>, <see cref="BarcodeItem"/> and <see cref="TextItem"/>, etc.
        /// </summary>
        public abstract class MetaItem : MetaBaseItem
        {
            /// <summary>
            /// Item permissions to edit and select
            /// </summary>
            public FrontendPermissions FrontendPermissions;

            /// <summary>
            /// Item manipulation permissions
            /// </summary>
            public ItemPermissions ItemManipulationPermissions;

            /// <summary>
            /// A unique Id of the vector object that the class corresponds to.
            /// </summary>
            public string CorrespondigVObjectId;

            protected MetaItem(Item item = null)
                : base(item)
            {
                if (item == null)
                    return;

                if (item.FrontendPermissions != null)
                    FrontendPermissions = item.FrontendPermissions.Clone();

                if (item.ItemPermissions != null)
                    ItemManipulationPermissions = item.ItemPermissions.Clone();
            }

            /// <summary>
            /// Restores item state only.
            /// </summary>
            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                var item = (Item) baseItem;

                if (FrontendPermissions != null)
                    item.FrontendPermissions = FrontendPermissions.Clone();

                if (ItemManipulationPermissions != null)
                    item.ItemPermissions = ItemManipulationPermissions.Clone();
            }

            /// <summary>
            /// Implements restoring logic of the item. Should be overrided by each descendant
            /// </summary>
            protected virtual void RestoreFromVObject(Item item, VObject vObject)
            {
                item.Locked = vObject.Locked;
                item.Transform = vObject.Transform.Clone();
                item.BlendMode = vObject.BlendMode;
                var manipulationPermissions = new ManipulationPermissions
                {
                    AllowDelete = vObject.Permissions.AllowDelete,
                    AllowMoveHorizontal = vObject.Permissions.AllowMoveHorizontal,
                    AllowMoveVertical = vObject.Permissions.AllowMoveVertical,
                    AllowRotate = vObject.Permissions.AllowRotate,
                    AllowDragAndDrop = vObject.Permissions.AllowDragAndDrop
                };
                if (vObject.Permissions.ResizeGrips != null)
                {
                    manipulationPermissions.ResizeGrips = new ResizeGripsPermissions(true)
                    {
                        Edge = vObject.Permissions.ResizeGrips.Edge,
                        Corner = vObject.Permissions.ResizeGrips.Corner == null ? new string[] { } : (string[])vObject.Permissions.ResizeGrips.Corner.Clone()
                    };
                }
                item.ManipulationPermissions = manipulationPermissions;
                item.VisualizationPermissions = new VisualizationPermissions
                {
                    NoPrint = vObject.Permissions.NoPrint,
                    NoShow = vObject.Permissions.NoShow
                };
                item.TextWrappingMode = (vObject as BaseRectangleVObject).TextWrappingMode;
                item.Opacity = (vObject as BaseRectangleVObject).Opacity;
            }

            /// <summary>
            /// Restores item state from VObject located in specified layer
            /// </summary>
            public BaseItem RestoreItem(Layer layer)
            {
                var vObject = layer.VObjects.FirstOrDefault(o => o.UniqueId == CorrespondigVObjectId);

                if (vObject == null)
                    return null;

                return RestoreItem(vObject);
            }

            /// <summary>
            /// Restores item state from VObject
            /// </summary>
            public BaseItem RestoreItem(VObject vObject)
            {
                var item = RestoreItem();

                RestoreFromVObject((Item) item, vObject);

                return item;
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="LineItem"/> class.
        /// </summary>
        public class MetaLineItem : MetaItem
        {
            public MetaLineItem(ProductModel.Items.LineItem item = null)
                : base(item)
            {
            }

            /// <summary>
            /// Creates <see cref="LineItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new LineItem();
            }

            /// <summary>
            /// Restores item state from the <see cref="LineVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var lineItem = (LineItem)item;
                var line = (LineVObject)vObject;

                var linePoints = line.ControlPoints;
                if (linePoints.Length != 2)
                {
                    Configuration.Logger.Error("ControlPoints length is incorrect");
                    return;
                }

                lineItem.SourcePoint0 = linePoints[0].ToPointF();
                lineItem.SourcePoint1 = linePoints[1].ToPointF();
                lineItem.Color = line.Color;
                lineItem.Width = line.Width;
                lineItem.FixedWidth = line.FixedWidth;

                base.RestoreFromVObject(item, vObject);
            }

        }

        /// <summary>
        /// The component stores an object of the <see cref="DashedLineItem"/> class.
        /// </summary>
        public class MetaDashedLineItem : MetaLineItem
        {
            public MetaDashedLineItem(ProductModel.Items.DashedLineItem item = null)
                : base(item)
            {
            }

            /// <summary>
            /// Creates <see cref="DashedLineItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new DashedLineItem();
            }

            /// <summary>
            /// Restores item state from the <see cref="DashedLineVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var dashedLineItem = (DashedLineItem) item;
                var line = (DashedLineVObject)vObject;
                dashedLineItem.DashWidth = line.DashWidth;
                dashedLineItem.AltDashWidth = line.AltDashWidth;
                dashedLineItem.AltColor = line.AltColor;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="RectangleItem"/> class.
        /// </summary>
        public class MetaRectangleItem : MetaShapeItem
        {
            public MetaRectangleItem(ProductModel.Items.RectangleItem item = null)
                : base(item)
            {
            }

            /// <summary>
            /// Creates <see cref="RectangleItem"/> object
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new RectangleItem();
            }

            /// <summary>
            /// Restores item state from the <see cref="RectangleVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var rectangle = (RectangleVObject)vObject;
                var rectangleItem = (RectangleItem)item;

                var points = rectangle.ControlPoints;
                if (points.Length != 2)
                {
                    Configuration.Logger.Error("ControlPoints length is incorrect");
                    return;
                }

                rectangleItem.SourceRectangle = RectangleF.FromLTRB(
                    points[0].X, points[0].Y,
                    points[1].X, points[1].Y);

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="ShapeItem"/> class.
        /// </summary>
        public class MetaShapeItem : MetaItem
        {
            /// <summary>
            /// Shape permissions
            /// </summary>
            public ShapePermissions ShapePermissions;
            
            public MetaShapeItem(ProductModel.Items.ShapeItem item = null)
                : base(item)
            {
                if (item == null)
                    return;

                if (item.ShapePermissions != null)
                    ShapePermissions = item.ShapePermissions.Clone();
            }

            /// <summary>
            /// Creates <see cref="ShapeItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new ShapeItem();
            }
            
            /// <summary>
            /// Restores item state only.
            /// </summary>
            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                base.RestoreFromMeta(baseItem);
                var item = (ShapeItem)baseItem;

                if (ShapePermissions != null)
                    item.ShapePermissions = ShapePermissions.Clone();
            }


            /// <summary>
            /// Restores item state from the <see cref="ShapeVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var shapeItem = (ShapeItem)item;
                var vectorMask = (ShapeVObject)vObject;

                shapeItem.BorderWidth = vectorMask.BorderWidth;
                shapeItem.BorderColor = vectorMask.BorderColor;
                shapeItem.FillColor = vectorMask.FillColor;
                shapeItem.SourcePath = vectorMask.Path;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="EllipseItem"/> class.
        /// </summary>
        public class MetaEllipseItem : MetaShapeItem
        {
            public MetaEllipseItem(ProductModel.Items.EllipseItem item = null)
                : base(item)
            {
            }

            /// <summary>
            /// Creates <see cref="EllipseItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new EllipseItem();
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="GridItem"/> class.
        /// </summary>
        public class MetaGridItem : MetaItem
        {
            public MetaGridItem(ProductModel.Items.GridItem item = null)
                : base(item)
            {
            }

            /// <summary>
            /// Creates <see cref="GridItem"/> object
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new GridItem();
            }

            /// <summary>
            /// Restores item state from the <see cref="GridVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var gridItem = (GridItem)item;
                var gridVObject = (GridVObject)vObject;
                
                gridItem.Location = gridVObject.Rectangle.Location.ToPointF();
                gridItem.Rows = gridVObject.Rows;
                gridItem.Cols = gridVObject.Cols;
                gridItem.StepX = gridVObject.StepX;
                gridItem.StepY = gridVObject.StepY;
                gridItem.HorizontalLineColor = gridVObject.HorizontalLineColor;
                gridItem.VerticalLineColor = gridVObject.VerticalLineColor;
                gridItem.LineWidth = gridVObject.LineWidth;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="ContentItem"/> class.
        /// </summary>
        public abstract class MetaContentItem : MetaRectangleItem
        {
            protected MetaContentItem(ProductModel.Items.ContentItem item = null)
                : base(item)
            {
            }

            /// <summary>
            /// A corresponding type of the ContentItem object
            /// </summary>
            protected Item CreateItem(VObject vObject)
            {
                if (vObject is ImageVObject)
                    return new ProductModel.Items.ImageItem();
                if (vObject is PathBoundedTextVObject)
                    return new ProductModel.Items.PathBoundedTextItem("");
                if (vObject is BoundedTextVObject)
                    return new ProductModel.Items.BoundedTextItem();
                if (vObject is PlainTextVObject)
                    return new ProductModel.Items.PlainTextItem();
                if (vObject is CurvedTextVObject)
                    return new ProductModel.Items.CurvedTextItem();

                throw new InvalidOperationException("Unknown ContentVObject type");
            }

            /// <summary>
            /// Restores item state from the <see cref="ContentVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var contentItem = (ProductModel.Items.ContentItem)item;
                var contentVObject = (ContentVObject)vObject;
                contentItem.MaskOpacity = contentVObject.MaskOpacity;
                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="ImageItem"/> class.
        /// </summary>
        public class MetaImageItem : MetaContentItem
        {
            /// <summary>
            /// Describes limitations of item manipulation.
            /// </summary>
            public ImagePermissions ImageManipulationPermissions;

            public string AllowedSubfolder;

            public List<string> AllowedTabs;

            public bool IsUserImage;

            public BlendMode? OverlayBlendMode;

            public float? OverlayOpacity;


            public MetaImageItem(ProductModel.Items.ImageItem item = null)
                : base(item)
            {
                if (item == null)
                    return;
                
                if (item.ImagePermissions != null)
                    ImageManipulationPermissions = item.ImagePermissions.Clone();

                AllowedSubfolder = item.AllowedSubfolder;
                AllowedTabs = item.AllowedTabs;
                IsUserImage = item.IsUserImage;
                OverlayBlendMode = item.OverlayBlendMode;
                OverlayOpacity = item.OverlayOpacity;
            }

            /// <summary>
            /// Creates <see cref="ImageItem"/> object
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new ProductModel.Items.ImageItem();
            }

            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                base.RestoreFromMeta(baseItem);
                var item = (ProductModel.Items.ImageItem)baseItem;

                if (ImageManipulationPermissions != null)
                    item.ImagePermissions = ImageManipulationPermissions.Clone();

                item.AllowedSubfolder = AllowedSubfolder;
                item.AllowedTabs = AllowedTabs;
                item.IsUserImage = IsUserImage;
                item.OverlayBlendMode = OverlayBlendMode;
                item.OverlayOpacity = OverlayOpacity;
            }

            /// <summary>
            /// Restores item state from the <see cref="ImageVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var imageItem = (ProductModel.Items.ImageItem)item;
                var imageVObject = (ImageVObject)vObject;
                
                imageItem.Source = new ProductModel.Items.ImageItem.ImageSource(imageVObject.SourceFileId, imageVObject.SourcePageIndex);
                imageItem.Effect = imageVObject.Effect;
                imageItem.OverlayColor = imageVObject.OverlayColor;
                imageItem.OverlayBlendMode = imageVObject.OverlayBlendMode;
                imageItem.OverlayOpacity = imageVObject.OverlayOpacity;
                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="BarcodeItem"/> class.
        /// </summary>
        public class MetaBarcodeItem : MetaImageItem
        {
            /// <summary>
            /// Specifies barcode image type: Datamatrix, PDF417, etc.
            /// </summary>
            public BarcodeSubType BarcodeSubType;

            /// <summary>
            /// Describes the barcode content
            /// </summary>
            public string BarcodeContent;

            public MetaBarcodeItem(BarcodeItem item = null)
                : base(item)
            {
                if (item == null)
                    return;

                BarcodeSubType = item.BarcodeSubType;
                BarcodeContent = item.BarcodeContent;
            }

            /// <summary>
            /// Creates <see cref="BarcodeItem"/> object
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new BarcodeItem(BarcodeFormat.QR_CODE, null);
            }

            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                base.RestoreFromMeta(baseItem);
                var item = (BarcodeItem)baseItem;

                item.BarcodeSubType = BarcodeSubType;
                item.BarcodeContent = BarcodeContent;
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="PolylineItem"/> class.
        /// </summary>
        public class MetaPolylineItem : MetaItem
        {
            public MetaPolylineItem(ProductModel.Items.PolylineItem item = null)
                : base(item)
            {
            }

            /// <summary>
            /// Creates <see cref="PolylineItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new PolylineItem();
            }

            /// <summary>
            /// Restores item state from the <see cref="PolylineVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var polylineItem = (PolylineItem)item;
                var polyline = (PolylineVObject)vObject;

                polylineItem.SourcePoints = polyline.ControlPoints.Select(p => p.ToPointF()).ToList();
                polylineItem.Color = polyline.Color;
                polylineItem.Width = polyline.Width;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// A base class for restoring BoundedTextItem and CurvedTextItem classes.
        /// </summary>
        public abstract class MetaBaseTextItem : MetaContentItem
        {
            /// <summary>
            /// Describes limitations of textual item manipulation.
            /// </summary>
            public TextPermissions TextManipulationPermissions;

            public string OriginalText;

            public InStringPlaceholder[] Placeholders;

            public bool IsTextPlaceholder;

            protected MetaBaseTextItem(ProductModel.Items.BaseTextItem item = null)
                : base(item)
            {
                if (item == null)
                    return;

                if (item.TextPermissions != null)
                    TextManipulationPermissions = item.TextPermissions.Clone();

                OriginalText = item.OriginalText;
                Placeholders = item.Placeholders == null ? null : item.Placeholders.ToArray();
                IsTextPlaceholder = item.IsTextPlaceholder;
            }

            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                base.RestoreFromMeta(baseItem);
                var item = (ProductModel.Items.BaseTextItem) baseItem;

                if (TextManipulationPermissions != null)
                    item.TextPermissions = TextManipulationPermissions.Clone();

                item.OriginalText = OriginalText;
                item.Placeholders = Placeholders ?? Enumerable.Empty<InStringPlaceholder>();
                item.IsTextPlaceholder = IsTextPlaceholder;
            }

            /// <summary>
            /// Restores item state from the <see cref="BaseTextVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var textItem = (ProductModel.Items.BaseTextItem)item;
                var textVObject = (BaseTextVObject) vObject;

                textItem.ActualAngle = textVObject.ActualAngle;
                textItem.Alignment = textVObject.Alignment;
                textItem.Font.CopyFrom(textVObject.Font);
                textItem.Underline = textVObject.Underline;
                textItem.Color = textVObject.TextColor;
                textItem.Text = textVObject.IsRichText ? textVObject.Text : Common.XmlUnescape(textVObject.Text);
                textItem.Tracking = textVObject.Tracking;
                textItem.Leading = textVObject.Leading;
                textItem.IsRichText = textVObject.IsRichText;
                textItem.HorizontalScale = textVObject.HorizontalScale;
                textItem.VerticalScale = textVObject.VerticalScale;
                textItem.PreviewScale = textVObject.PreviewScale;
                textItem.Stroke = textVObject.Stroke;
                textItem.Shadow = textVObject.Shadow;
                textItem.CheckTextCrop = textVObject.CheckTextCrop;
                textItem.OverlapLinesEnabled = textVObject.OverlapLinesEnabled;

                base.RestoreFromVObject(item, vObject);
            }


        }

        /// <summary>
        /// The component stores an object of the <see cref="PlainTextItem"/> class.
        /// </summary>
        public class MetaPlainTextItem : MetaBaseTextItem
        {
            public MetaPlainTextItem(ProductModel.Items.PlainTextItem item = null)
                : base(item)
            {
            }
            /// <summary>
            /// Creates <see cref="PlainTextItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new PlainTextItem();
            }

            /// <summary>
            /// Restores item state from the <see cref="PlainTextVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var plainTextItem = (PlainTextItem) item;
                var plainTextVObject = (PlainTextVObject) vObject;

                plainTextItem.BaselineLocation = plainTextVObject.BaselineLocation;
                plainTextItem.IsVertical = plainTextVObject.IsVertical;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="AutoScaledTextItem"/> class.
        /// </summary>
        public class MetaAutoScaledTextItem : MetaBaseTextItem
        {
            public MetaAutoScaledTextItem(ProductModel.Items.AutoScaledTextItem item = null)
                : base(item)
            {
            }
            /// <summary>
            /// Creates <see cref="AutoScaledTextItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new AutoScaledTextItem("", RectangleF.Empty);
            }

            /// <summary>
            /// Restores item state from the <see cref="AutoScaledTextVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var boundedTextItem = (AutoScaledTextItem)item;
                var boundedTextVObject = (AutoScaledTextVObject)vObject;
    
                boundedTextItem.TextRectangle = boundedTextVObject.TextRectangle;
                boundedTextItem.IsVertical = boundedTextVObject.IsVertical;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="BoundedTextItem"/> class.
        /// </summary>
        public class MetaBoundedTextItem : MetaBaseTextItem
        {
            /// <summary>
            /// Specifies the limit of characters to input.
            /// </summary>
            public int? CharacterLimit;

            public float? OriginalVerticalScale;

            public float? OriginalHorizontalScale;

            public MetaBoundedTextItem(ProductModel.Items.BoundedTextItem item = null)
                : base(item)
            {
                if (item == null)
                    return;

                OriginalVerticalScale = item.OriginalVerticalScale;
                OriginalHorizontalScale = item.OriginalHorizontalScale;
                CharacterLimit = item.CharacterLimit;
            }
            /// <summary>
            /// Creates <see cref="BoundedTextItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new BoundedTextItem();
            }

            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                base.RestoreFromMeta(baseItem);
                var item = (BoundedTextItem) baseItem;

                item.OriginalVerticalScale = OriginalVerticalScale;
                item.OriginalHorizontalScale = OriginalHorizontalScale;
                item.CharacterLimit = CharacterLimit;
            }

            /// <summary>
            /// Restores item state from the <see cref="BoundedTextVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var boundedTextItem = (ProductModel.Items.BoundedTextItem) item;
                var boundedTextVObject = (BoundedTextVObject) vObject;

                boundedTextItem.OverflowStrategy = boundedTextVObject.OverflowStrategy;
                boundedTextItem.TextShrinkMode = boundedTextVObject.TextShrinkMode;
                boundedTextItem.TextRectangle = boundedTextVObject.TextRectangle;
                boundedTextItem.WrappingMargin = boundedTextVObject.WrappingMargin;
                boundedTextItem.WrappingRectangles = boundedTextVObject.WrappingRectangles;
                boundedTextItem.ParagraphSettings = boundedTextVObject.ParagraphSettings;
                boundedTextItem.VerticalAlignment = boundedTextVObject.VerticalAlignment;
                boundedTextItem.IsVertical = boundedTextVObject.IsVertical;
                boundedTextItem.OriginalVerticalScale = boundedTextVObject.OriginalVerticalScale;
                boundedTextItem.OriginalHorizontalScale = boundedTextVObject.OriginalHorizontalScale;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="PathBoundedTextItem"/> class.
        /// </summary>
        public class MetaPathBoundedTextItem : MetaBaseTextItem
        {
            /// <summary>
            /// Describes limitations of path bounded textual item manipulation.
            /// </summary>
            public PathBoundedTextPermissions PathBoundedTextPermissions;

            /// <summary>
            /// Specifies the limit of characters to input.
            /// </summary>
            public int? CharacterLimit;

            public MetaPathBoundedTextItem(ProductModel.Items.PathBoundedTextItem item = null)
                : base(item)
            {
                if (item == null)
                    return;

                if (item.PathBoundedTextPermissions != null)
                    PathBoundedTextPermissions = item.PathBoundedTextPermissions.Clone();

                CharacterLimit = item.CharacterLimit;
            }
            /// <summary>
            /// Creates <see cref="PathBoundedTextItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new PathBoundedTextItem("");
            }

            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                base.RestoreFromMeta(baseItem);
                var item = (PathBoundedTextItem)baseItem;

                if (PathBoundedTextPermissions != null)
                    item.PathBoundedTextPermissions = PathBoundedTextPermissions.Clone();

                item.CharacterLimit = CharacterLimit;
            }

            /// <summary>
            /// Restores item state from the <see cref="PathBoundedTextVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var pathBoundedTextItem = (PathBoundedTextItem)item;
                var pathBoundedTextVObject = (PathBoundedTextVObject)vObject;

                pathBoundedTextItem.BoundingPaths = pathBoundedTextVObject.BoundingPaths;
                pathBoundedTextItem.WrappingMargin = pathBoundedTextVObject.WrappingMargin;
                pathBoundedTextItem.WrappingRectangles = pathBoundedTextVObject.WrappingRectangles;
                pathBoundedTextItem.ParagraphSettings = pathBoundedTextVObject.ParagraphSettings;
                pathBoundedTextItem.IsVertical = pathBoundedTextVObject.IsVertical;

                base.RestoreFromVObject(item, vObject);
            }

        }

        /// <summary>
        /// The component stores an object of the <see cref="CurvedTextItem"/> class.
        /// </summary>
        public class MetaCurvedTextItem : MetaBaseTextItem
        {
            public MetaCurvedTextItem(ProductModel.Items.CurvedTextItem item = null)
                : base(item)
            {
            }
            /// <summary>
            /// Creates <see cref="CurvedTextItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new CurvedTextItem();
            }

            /// <summary>
            /// Restores item state from the <see cref="CurvedTextVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var curvedTextItem = (CurvedTextItem) item;
                var curvedTextVObject = (CurvedTextVObject) vObject;

                curvedTextItem.TextPath = curvedTextVObject.TextPath;
                curvedTextItem.FitToPath = curvedTextVObject.FitToPath;
                curvedTextItem.Stretch = curvedTextVObject.Stretch;
                curvedTextItem.OriginalFontSize = curvedTextVObject.OriginalFontSize;
                curvedTextItem.FitToPathStep = curvedTextVObject.FitToPathStep;
                curvedTextItem.Start = curvedTextVObject.Start;
                curvedTextItem.End = curvedTextVObject.End;

                base.RestoreFromVObject(item, vObject);
            }
        }

        /// <summary>
        /// The component stores an object of the <see cref="PlaceholderItem"/> class.
        /// </summary>
        public class MetaPlaceholderItem : MetaShapeItem
        {
            public ImageEffect ContentEffect;

            /// <summary>
            /// Content of the placeholder.
            /// </summary>
            public MetaContentItem Content;

            public List<MetaContentItem> TopFrames = new List<MetaContentItem>();

            public List<MetaContentItem> BottomFrames = new List<MetaContentItem>();

            public PlaceholderItem.ResizeMode ContentResizeMode;

            public BarcodeFormat? BarcodeFormat;

            public string LinkId;

            public string AllowedSubfolder;

            public List<string> AllowedTabs;


            public MetaPlaceholderItem(ProductModel.Items.PlaceholderItem item = null)
                : base(item)
            {
                if (item == null)
                    return;

                ContentResizeMode = item.ContentResizeMode;
                BarcodeFormat = item.BarcodeFormat;
                LinkId = item.LinkId;
                AllowedSubfolder = item.AllowedSubfolder;
                AllowedTabs = item.AllowedTabs;
                ContentEffect = item.ContentEffect;

                ItemConverter itemConverter = new ItemConverter();

                if(item.Content != null)
                {
                    item.Content.Accept(itemConverter);
                    Content = itemConverter.GetMetaItems().FirstOrDefault() as MetaContentItem;
                }

                item.TopFrames?.ForEach(contentItem =>
                {
                    itemConverter = new ItemConverter();
                    contentItem.Accept(itemConverter);
                    TopFrames.Add(itemConverter.GetMetaItems().FirstOrDefault() as MetaContentItem);
                });

                item.BottomFrames?.ForEach(contentItem =>
                {
                    itemConverter = new ItemConverter();
                    contentItem.Accept(itemConverter);
                    BottomFrames.Add(itemConverter.GetMetaItems().FirstOrDefault() as MetaContentItem);
                });
            }
            /// <summary>
            /// Creates <see cref="PlaceholderItem"/> object  
            /// </summary>
            protected override BaseItem CreateItem()
            {
                return new PlaceholderItem();
            }

            protected override void RestoreFromMeta(BaseItem baseItem)
            {
                base.RestoreFromMeta(baseItem);
                var item = (PlaceholderItem) baseItem;

                item.ContentResizeMode = ContentResizeMode;
                item.BarcodeFormat = BarcodeFormat;
                item.AllowedSubfolder = AllowedSubfolder;
                item.AllowedTabs = AllowedTabs;
                item.LinkId = LinkId;
                item.ContentEffect = ContentEffect;
            }

            /// <summary>
            /// Restores item state from the <see cref="PlaceholderVObject"/>
            /// </summary>
            protected override void RestoreFromVObject(Item item, VObject vObject)
            {
                var placeholderItem = (PlaceholderItem) item;
                var placeholderVObject = (PlaceholderVObject) vObject;
                
                placeholderItem.Content = (placeholderVObject.Content == null)
                    ? null
                    : (Content != null
                        ? (object)Content.RestoreItem(placeholderVObject.Content)
                        : new VObjectConverter().Convert(placeholderVObject.Content)) as ContentItem;

                placeholderItem.TopFrames = new List<ContentItem>();
                placeholderVObject.TopFrames?.ForEach(contentItem =>
                {
                    placeholderItem.TopFrames.Add(new VObjectConverter().Convert(contentItem) as ContentItem);
                });

                placeholderItem.BottomFrames = new List<ContentItem>();
                placeholderVObject.BottomFrames?.ForEach(contentItem =>
                {
                    placeholderItem.BottomFrames.Add(new VObjectConverter().Convert(contentItem) as ContentItem);
                });

                placeholderItem.PlaceholderPermissions = new PlaceholderPermissions
                {
                    AllowEditContent = placeholderVObject.Permissions.AllowEditContent,
                    ShowSelectButton = placeholderVObject.Permissions.ShowSelectButton,
                    ShowHandleButton = placeholderVObject.Permissions.ShowHandleButton,
                    ShowDoneButton = placeholderVObject.Permissions.ShowDoneButton
                };
                placeholderItem.IsStubContent = placeholderVObject.IsStubContent;
                placeholderItem.IsCoverMode = placeholderVObject.IsCoverMode;
                placeholderItem.FixedStubContentSize = placeholderVObject.FixedStubContentSize;

                base.RestoreFromVObject(item, vObject);
            }
        }
        #endregion
    }
}
