/*
 * Models an image placed on a canvas item. The nested ImageSource records whether the picture
 * comes from a file, an in-memory bitmap or a storage id, and assigning one of those through its
 * property re-reads the pixel size, DPI and vector flag for the current page. ImageItem uses that
 * size to keep proportions in SetWidth and SetHeight. In UpdateRectangle it uses the size to fit,
 * fill or keep the original size inside a placeholder, then aligns the result there. It also owns
 * ImagePermissions, keeps its change handler attached when that object is replaced, and reports
 * Mask and Barcode effects as None under a placeholder with a barcode format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Convert.VectorObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bitmap = Aurigma.GraphicsMill.Bitmap;
using Color = Aurigma.GraphicsMill.Color;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ImageItem : ContentItem
    {
        /// <summary>
        /// Backing field for Source; the getter creates an empty source here on first read if
        /// nothing was assigned.
        /// </summary>
        private ImageSource _source;

        /// <summary>
        /// Compared in Equals along with the other settings; nothing else in this class reads it.
        /// </summary>
        public bool MviKeepTemplateTransform;

        /// <summary>
        ///     A class describes image source.
        /// </summary>
        public class ImageSource
        {
            /// <summary>
            /// Backing fields for the three kinds of source. Type, not these fields, tells which
            /// one is current, since a null assignment switches Type to None without clearing them.
            /// </summary>
            private FileInfo _fileInfoSource;
            private string _storageId;
            private Bitmap _bitmapSource;
            private int _pageIndex;
            /// <summary>
            /// DPI of 72 stays in effect when a source reports no positive resolution, because the
            /// DpiX and DpiY setters ignore values of zero or less.
            /// </summary>
            private float _dpiX = 72;
            private float _dpiY = 72;

            /// <summary>
            /// Selects which backing field the other members read; the source setters and the
            /// storage-id constructors update it.
            /// </summary>
            public SourceType Type;

            /// <summary>
            ///     Specifies the source type. <see cref="SourceType" />
            /// </summary>
            public enum SourceType
            {
                /// <summary>
                ///     Empty source.
                /// </summary>
                None,
                /// <summary>
                ///     Image is loaded from the file.
                /// </summary>
                File,
                /// <summary>
                ///     Image is loaded as a bitmap.
                /// </summary>
                Bitmap,
                /// <summary>
                ///     Image is loaded from the storage.
                /// </summary>
                StorageId
            }

            /// <summary>
            ///     An empty constructor.
            /// </summary>
            public ImageSource()
            {
                
            }

            /// <summary>
            /// The page goes into the field before StorageId is set, because the StorageId setter
            /// calls UpdateSize, which asks the file cache about that page index. A null or empty
            /// storage id leaves Type as None and reads no size.
            /// </summary>
            public ImageSource(string storageId, int pageIndex)
            {
                _pageIndex = pageIndex;
                StorageId = storageId; // set Type = SourceType.StorageId
            }

            /// <summary>
            /// The page is stored first for the same reason: the FileSource setter opens the file
            /// and reads the size of that page at once.
            /// </summary>
            public ImageSource(FileInfo fileSource, int pageIndex = 0)
            {
                _pageIndex = pageIndex;
                FileSource = fileSource; // Set Type = SourceType.File
            }

            /// <summary>
            /// Writes the storage id straight into the field instead of through StorageId, so
            /// UpdateSize does not run. Width, Height, IsVector and Origin come only from the
            /// arguments, and DpiX and DpiY stay at 72. A null storageId leaves Type as None.
            /// </summary>
            public ImageSource(string storageId = null, int? width = null, int? height = null, bool? isVector = null,
                int? pageIndex = null, SourceOrigin origin = null)
            {
                    
                if (storageId != null)
                {
                    _storageId = storageId;
                    Type = SourceType.StorageId;
                }
                if (pageIndex != null)
                {
                    _pageIndex = pageIndex.Value;
                }
                Width = width;
                Height = height;
                IsVector = isVector;
                Origin = origin;
            }

            /// <summary>
            ///     Gets or sets the width of the source.
            /// </summary>
            public int? Width { get; private set; }

            /// <summary>
            ///     Gets or sets the height of the source.
            /// </summary>
            public int? Height { get; private set; }

            /// <summary>
            ///     Gets or sets a value indicating whether image is vector.
            /// </summary>
            public bool? IsVector { get; private set; }

            /// <summary>
            /// Where the source came from, as a type string plus JSON data; compared in Equals and
            /// set only by the size-argument constructor and SetStorageId.
            /// </summary>
            public SourceOrigin Origin { get; private set; }

            /// <summary>
            ///     Gets or sets the DPI x.
            /// </summary>
            public float DpiX
            {
                get { return _dpiX; }
                // A value of zero or less is ignored and the previous DPI is kept; for example, a
                // bitmap reporting DpiX 0 leaves the default 72.
                private set
                {
                    if (value > 0)
                    {
                        _dpiX = value;
                    }
                }
            }

            /// <summary>
            ///     Gets or sets the DPI y.
            /// </summary>
            public float DpiY
            {
                get { return _dpiY; }
                // Same rule as DpiX: only positive values replace the current one.
                private set
                {
                    if (value > 0)
                    {
                        _dpiY = value;
                    }
                }
            }

            /// <summary>
            ///     Gets or sets the file source.
            /// </summary>
            public FileInfo FileSource
            {
                get
                {
                    return _fileInfoSource;
                }
                // Assigning a file reads its size immediately, so the file must exist and be
                // readable at that moment; null only switches Type to None.
                set
                {
                    if (value == null)
                    {
                        Type = SourceType.None;
                        return;
                    }

                    _fileInfoSource = value;
                    Type = SourceType.File;
                    UpdateSize();
                }
            }

            /// <summary>
            ///     Gets or sets the source bitmap.
            /// </summary>
            public Bitmap Bitmap
            {
                get
                {
                    return _bitmapSource;
                }
                // Size, DPI and IsVector = false come straight from the bitmap object, with no
                // file access.
                set
                {
                    if (value == null)
                    {
                        Type = SourceType.None;
                        return;
                    }

                    _bitmapSource = value;
                    Type = SourceType.Bitmap;
                    UpdateSize();
                }
            }

            /// <summary>
            ///     Gets or sets the storage id of the source.
            /// </summary>
            public string StorageId
            {
                get
                {
                    return _storageId;
                }
                // An empty string is treated like null and turns the source into None; any other
                // value triggers a file-cache lookup through UpdateSize.
                set
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        Type = SourceType.None;
                        return;
                    }

                    _storageId = value;
                    Type = SourceType.StorageId;
                    UpdateSize();
                }
            }

            /// <summary>
            ///     Gets or sets an index of the image page.
            /// </summary>
            public int PageIndex
            {
                get
                {
                    return _pageIndex;
                }
                // Changing the page re-reads the size for the new page from the file or the cache;
                // bitmap sources re-read the same bitmap, and None changes nothing.
                set
                {
                    _pageIndex = value;
                    UpdateSize();
                }
            }

            /// <summary>
            /// Origin is replaced even when null is passed, so calling this without an origin
            /// clears a previous one.
            /// </summary>
            public void SetStorageId(string storageId, SourceOrigin origin = null)
            {
                StorageId = storageId;
                Origin = origin;
            }

            /// <summary>
            ///     Puts the bitmap or the file in cache, if the source is a bitmap or a file, and returns the storage id of the source.
            /// </summary>
            public string CacheImageSource()
            {
                // Bitmap and file sources get their id by being wrapped in an ImageVObject and
                // reading its SourceFileId. A storage id is returned as is, and None gives null.
                switch (Type)
                {
                    case SourceType.Bitmap:
                        var image = new ImageVObject(Bitmap);
                        return image.SourceFileId;
                    case SourceType.File:
                        var fileImage = new ImageVObject(FileSource);
                        return fileImage.SourceFileId;
                    case SourceType.StorageId:
                        return StorageId;
                }

                return null;
            }

            /// <summary>
            /// Refreshes Width, Height, DpiX, DpiY and IsVector from whatever Type points to; for
            /// None they all keep their previous values.
            /// </summary>
            private void UpdateSize()
            {
                switch (Type)
                {
                    case SourceType.Bitmap:
                        Width = Bitmap.Width;
                        Height = Bitmap.Height;
                        DpiX = Bitmap.DpiX;
                        DpiY = Bitmap.DpiY;
                        IsVector = false;
                        break;
                    case SourceType.File:
                        // The file is opened read-only and closed again after its header
                        // parameters for PageIndex are read; a missing file makes the FileStream
                        // constructor throw.
                        using (var stream = new FileStream(FileSource.FullName, FileMode.Open, FileAccess.Read))
                        {
                            var info = new SourceImageParams(stream, PageIndex);
                            Width = info.Width;
                            Height = info.Height;
                            DpiX = info.DpiX;
                            DpiY = info.DpiY;
                            // IsVector depends only on the detected file format.
                            IsVector = ImageVObject.VectorContentSupported(info.FileFormat);
                        }
                        break;
                    case SourceType.StorageId:
                        // Storage sources are measured through the file cache for the same page
                        // index.
                        var sourceImageParams = Configuration.FileCache.GetSourceImageParams(StorageId, PageIndex);
                        Width = sourceImageParams.Width;
                        Height = sourceImageParams.Height;
                        DpiX = sourceImageParams.DpiX;
                        DpiY = sourceImageParams.DpiY;
                        IsVector = ImageVObject.VectorContentSupported(sourceImageParams.FileFormat);
                        break;
                }

            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((ImageSource)obj);
            }

            /// <summary>
            /// Two sources are equal when Type, PageIndex, IsVector and Origin match and they point
            /// to the same file path, storage id or bitmap. Width, Height and DPI take no part.
            /// </summary>
            protected bool Equals(ImageSource other)
            {
                if (Type != other.Type)
                    return false;

                if (PageIndex != other.PageIndex)
                    return false;

                if (IsVector != other.IsVector)
                    return false;

                if (!Equals(Origin, other.Origin))
                    return false;

                switch (Type)
                {
                    case SourceType.File: return FileSource.FullName == other.FileSource.FullName;
                    case SourceType.StorageId: return StorageId == other.StorageId;
                    case SourceType.Bitmap: return Bitmap == other.Bitmap;
                    // Type was already found equal above, so two None sources with the same page,
                    // vector flag and origin compare equal.
                    default: return (Type == other.Type);
                }
            }
        }

        /// <summary>
        /// Describes where a source came from. Type and Data take part in equality; OriginalSize
        /// does not.
        /// </summary>
        public class SourceOrigin
        {
            public string Type;
            public JToken Data;
            public AvoSize OriginalSize;

            protected bool Equals(SourceOrigin other)
            {
                if (!string.Equals(Type, other.Type))
                    return false;

                // Data is compared structurally, so two separately parsed JSON values with the
                // same content match.
                if (!JToken.DeepEquals(Data, other.Data))
                    return false;

                return true;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((SourceOrigin) obj);
            }
        }


        /// <summary>
        /// One named alternative image with its own rectangle, held in Values. It does not override
        /// Equals, so SequenceEqual over Values compares these elements by reference.
        /// </summary>
        public class ImageItemValue
        {
            public string Name;
            public ImageSource Value;
            public RotatedRectangleF TransformedRectangle;
        }

        public ImageSource Source
        {
            // Never returns null. A missing source is replaced by an empty one with Type None,
            // which SetWidth and SetHeight treat as having no proportions.
            get { return _source ?? (_source = new ImageSource()); }
            set { _source = value; }
        }

        public Color OverlayColor { get; set; }

        public BlendMode? OverlayBlendMode { get; set; }

        public float? OverlayOpacity { get; set; }

        public bool IsUserImage { get; set; }

        /// <summary>
        /// Written to JSON without type-name metadata. It starts empty rather than null, so Equals
        /// can call SequenceEqual on it.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.None)]
        public IEnumerable<ImageItemValue> Values = Enumerable.Empty<ImageItemValue>();

        private ImagePermissions _imagePermissions;

        /// <summary>
        /// Compared in Equals; AllowedTabs may be null there, and null equals only null.
        /// </summary>
        public string AllowedSubfolder;
        public List<string> AllowedTabs;

        public ImagePermissions ImagePermissions
        {
            get { return _imagePermissions; }
            // Null is refused. The handler is moved from the old permissions object to the new one
            // and then run once, so the new values take effect without waiting for a change event.
            // The old object is expected to be non-null, which the constructor ensures.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("ImagePermissions cannot be null");

                _imagePermissions.PropertyChanged -= OnPermissionsChanged;
                _imagePermissions = value;
                _imagePermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged(null, null);
            }
        }

        /// <summary>
        /// Extends the base subscription so that image permission changes reach the same handler as
        /// the shared permissions.
        /// </summary>
        protected override void SubscribeToPermissionChanged()
        {
            base.SubscribeToPermissionChanged();
            _imagePermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected override void UnsubscribeFromPermissionChanged()
        {
            base.UnsubscribeFromPermissionChanged();
            _imagePermissions.PropertyChanged -= OnPermissionsChanged;
        }

        /// <summary>
        /// Runs the base constraints first. When editing the image is disallowed, the edit button
        /// constraint is forced to false; otherwise it is cleared with null. When changing the
        /// image is disallowed, the select button is hidden; otherwise ShowSelectButton is left as
        /// it is.
        /// </summary>
        public override void ApplyPermissionsConstrain()
        {
            base.ApplyPermissionsConstrain();
            ItemPermissions.ItemToolbarPermissions.ShowEditButtonConstraint = !ImagePermissions.AllowEditImage ? false : (bool?)null;
            if (!ImagePermissions.AllowChangeImage)
                ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
        }

        /// <summary>
        /// Stored effect; the Effect getter may report None instead of it.
        /// </summary>
        private ImageEffect _effect;

        /// <summary>
        /// Gets or sets image effect.
        /// </summary>
        public ImageEffect Effect
        {
            // When the parent placeholder has a barcode format, Mask and Barcode read as None. The
            // stored value is kept, so it reappears once the barcode format is removed, and Equals
            // sees the reported value.
            get
            {
                if (ParentPlaceholder?.BarcodeFormat != null &&
                    (_effect == ImageEffect.Mask ||
                     _effect == ImageEffect.Barcode))
                    return ImageEffect.None;
                else
                    return _effect;
            }
            set { _effect = value; }
        }

        /// <summary>
        /// Delegates to the JSON constructor with no location or size, giving an empty source.
        /// </summary>
        public ImageItem()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Used by JSON deserialization. The source starts with Type None, so a width or height
        /// given alone is set without proportional recalculation.
        /// </summary>
        [JsonConstructor]
        public ImageItem(PointF? location = null, float? width = null, float? height = null)
            : this(new ImageSource { Type = ImageSource.SourceType.None }, location, width, height)
        {
        }

        /// <summary>
        /// Size is applied before location. Both dimensions give a rectangle at the origin. A
        /// single dimension keeps proportions through SetWidth or SetHeight, which throw if a
        /// non-empty source has no known size. The location then moves the rectangle without
        /// resizing it; RectangleF is a struct, so it is changed on a copy and assigned back.
        /// </summary>
        public ImageItem(ImageSource source, PointF? location = null, float? width = null, float? height = null)
        {
            Source = source;

            if (width != null && height != null)
            {
                SourceRectangle = new RectangleF(0, 0, width.Value, height.Value);
            }
            else if (width != null)
            {
                SetWidth((float)width, true);
            }
            else if (height != null)
            {
                SetHeight((float)height, true);
            }

            if (location != null)
            {
                var rectangle = SourceRectangle;
                rectangle.Location = location.Value;
                SourceRectangle = rectangle;
            }

            // The permissions object must exist before the default writes below, which go through
            // ImagePermissions.
            _imagePermissions = new ImagePermissions();
            _imagePermissions.PropertyChanged += OnPermissionsChanged;

            // The image defaults are written while _ignorePermissionsChange is set, and the flag
            // is cleared afterwards so that only later changes are handled as changes.
            _ignorePermissionsChange = true;
            ManipulationPermissions.ResizeGrips = new ResizeGripsPermissions(true, false, true);
            ShapePermissions.AllowChangeFillColor = false;
            ImagePermissions.AllowKeepOverlayColor = false;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = true;
            _ignorePermissionsChange = false;
        }

        public ImageItem(FileInfo sourceFile, PointF? location = null, float? width = null, float? height = null, int pageIndex = 0)
            : this(new ImageSource(sourceFile, pageIndex), location, width, height)
        {
        }

        public ImageItem(string storageId, PointF? location = null, float? width = null, float? height = null, 
            int pageIndex = 0)
            : this(new ImageSource(storageId, pageIndex), location, width, height)
        {
        }

        /// <summary>
        /// A null bitmap leaves the source empty, with Type None.
        /// </summary>
        public ImageItem(Bitmap bitmap, PointF? location = null, float? width = null, float? height = null)
            : this(new ImageSource { Bitmap = bitmap }, location, width, height)
        {
        }

        /// <summary>
        ///     Sets the width of the image item object without changing it's location.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="calculateHeight">Whethe the height should be rescaled proportionally.</param>
        public void SetWidth(float width, bool calculateHeight = true)
        {
            // Example: for an 800 x 600 source, SetWidth(200) gives a height of 200 / (800 / 600)
            // = 150. With an empty source only the width changes, and the location is untouched
            // because only the size of the copy changes.
            var rectangle = SourceRectangle;
            rectangle.Width = width;
            if (calculateHeight && Source.Type != ImageSource.SourceType.None)
            {
                rectangle.Height = CalculateHeight(width);
            }

            SourceRectangle = rectangle;
        }

        /// <summary>
        ///     Sets the height of the image item object without changing it's location.
        /// </summary>
        /// <param name="height">The width.</param>
        /// <param name="calculateWidth">Whethe the width should be rescaled proportionally.</param>
        public void SetHeight(float height, bool calculateWidth = true)
        {
            // Mirror of SetWidth: for an 800 x 600 source, SetHeight(150) gives a width of 150 ×
            // 1.333 = 200.
            var rectangle = SourceRectangle;
            rectangle.Height = height;
            if (calculateWidth && Source.Type != ImageSource.SourceType.None)
            {
                rectangle.Width = CalculateWidth(height);
            }

            SourceRectangle = rectangle;
        }

        /// <summary>
        ///     Calculates the height for image item. Works only for existing items. 
        /// </summary>
        /// <param name="width">The width.</param>
        private float CalculateHeight(float width)
        {
            // Throws through GetRatioWidthToHeight when the source has no known size.
            var ratio = GetRatioWidthToHeight();

            // calculate height proportionally
            return width / ratio;
        }

        /// <summary>
        /// Calculates the width for image item. Works only for existing items.
        /// </summary>
        /// <param name="height">The height.</param>
        private float CalculateWidth(float height)
        {
            var ratio = GetRatioWidthToHeight();

            // calculate width proportionally
            return height * ratio;
        }

        /// <summary>
        /// Gets width/height ratio of the source image.
        /// </summary>
        /// <exception cref="InvalidOperationException">The source is empty or its size is unknown.</exception>
        private float GetRatioWidthToHeight()
        {
            // An empty source has no size, and a storage source built through the size-argument
            // constructor can lack a width or height. A height of 0 gives an infinite ratio rather
            // than an exception.
            if (Source.Type == ImageSource.SourceType.None)
            {
                throw new InvalidOperationException(string.Format("Cannot calculate image size for source type {0}.", Source.Type));
            }
            if (Source.Width == null || Source.Height == null)
            {
                throw new InvalidOperationException("Cannot calculate image size because source width or heigth is empty.");
            }

            return ((float)Source.Width.Value) / (float)Source.Height.Value;
        }

        public void UpdateRectangle(bool keepLocation, PlaceholderItem.ResizeMode resizeMode, PlaceholderItem parentPlaceholder)
        {
            // Starts from the item's current rectangle. Both branches need Source.Width and
            // Source.Height to have values, or reading Value throws.
            var transformedRectangle = GetTransformedRectangle();

            if (keepLocation)
            {
                // keepLocation keeps the current height and recomputes the width from the source
                // aspect ratio. For example, height 150 on an 800 x 600 source gives width 200.
                // The saved location is reapplied after the width change.
                var ratio = (float)Source.Width.Value / (float)Source.Height.Value;
                var location = transformedRectangle.Location;
                transformedRectangle.Width = transformedRectangle.Height*ratio;
                transformedRectangle.Location = location;
            }
            else
            {
                // Otherwise the item is sized against its placeholder, when it has one, and
                // rescaled from the source pixels by the resize mode.
                if(ParentPlaceholder!=null)
                    transformedRectangle = ParentPlaceholder.GetTransformedRectangle();

                transformedRectangle = ApplyResizeMode(transformedRectangle, resizeMode);
            }

            // Alignment uses the parentPlaceholder argument, which may differ from the
            // ParentPlaceholder property used above. Example for Top: placeholder center Y 100 and
            // height 80 with item height 40 gives center Y 100 - (80 - 40) / 2 = 80, so both tops
            // sit at 60.
            if (parentPlaceholder != null)
            {
                var phRectangle = parentPlaceholder.GetTransformedRectangle();

                switch (parentPlaceholder.ContentVerticalAlignment)
                {
                    case PlaceholderItem.VerticalContentAlignment.Top:
                        transformedRectangle.CenterY = phRectangle.CenterY - (phRectangle.Height - transformedRectangle.Height) / 2;
                        break;
                    case PlaceholderItem.VerticalContentAlignment.Center:
                        transformedRectangle.CenterY = phRectangle.CenterY;
                        break;
                    case PlaceholderItem.VerticalContentAlignment.Bottom:
                        transformedRectangle.CenterY = phRectangle.CenterY + (phRectangle.Height - transformedRectangle.Height) / 2;
                        break;
                }

                // Left and Right work the same way along X; any other alignment value leaves that
                // coordinate as it was.
                switch (parentPlaceholder.ContentHorizontalAlignment)
                {
                    case PlaceholderItem.HorizontalContentAlignment.Left:
                        transformedRectangle.CenterX = phRectangle.CenterX - (phRectangle.Width - transformedRectangle.Width) / 2;
                        break;
                    case PlaceholderItem.HorizontalContentAlignment.Center:
                        transformedRectangle.CenterX = phRectangle.CenterX;
                        break;
                    case PlaceholderItem.HorizontalContentAlignment.Right:
                        transformedRectangle.CenterX = phRectangle.CenterX + (phRectangle.Width - transformedRectangle.Width) / 2;
                        break;
                }
            }

            SetTransformedRectangle(transformedRectangle);
        }


        /// <summary>
        /// factorX and factorY give how many rectangle units each source pixel gets along each
        /// axis. Example: a 300 x 200 rectangle and a 600 x 200 source give 0.5 and 1.0. Fit uses
        /// 0.5 for a 300 x 100 result that lies inside; Fill uses 1.0 for 600 x 200 that covers it.
        /// An unlisted mode keeps the factor at 1, one unit per pixel.
        /// </summary>
        private RotatedRectangleF ApplyResizeMode(RotatedRectangleF rectangle, PlaceholderItem.ResizeMode resizeMode)
        {
            var resizeFactor = 1.0f;
            var factorX = rectangle.Width / Source.Width.Value;
            var factorY = rectangle.Height / Source.Height.Value;

            switch (resizeMode)
            {
                case PlaceholderItem.ResizeMode.Fit:
                    resizeFactor = Math.Min(factorX, factorY);
                    break;
                case PlaceholderItem.ResizeMode.Fill:
                    resizeFactor = Math.Max(factorX, factorY);
                    break;
                case PlaceholderItem.ResizeMode.Original:
                    // A storage-id source can be built without its DPI, so that is read from the
                    // file cache for its page; file and bitmap sources carry their own.
                    var sourceImageParams = Source.Type == ImageSource.SourceType.StorageId ? Configuration.FileCache.GetSourceImageParams(Source.StorageId, Source.PageIndex) : null;
                    // Original ignores the rectangle's size and converts the pixel size to points
                    // using the source DPI.
                    rectangle.Width = Common.ConvertPixelsToPoints(sourceImageParams?.DpiX ?? Source.DpiX, Source.Width.Value);
                    rectangle.Height = Common.ConvertPixelsToPoints(sourceImageParams?.DpiY ?? Source.DpiY, Source.Height.Value);
                    return rectangle;
            }

            // Only width and height are replaced; everything else in the rectangle comes from the
            // input.
            rectangle.Width = Source.Width.Value*resizeFactor;
            rectangle.Height = Source.Height.Value*resizeFactor;

            return rectangle;
        }

        /// <summary>
        /// Double dispatch: the visitor's ImageItem overload is picked here.
        /// </summary>
        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Every comparison is computed before they are combined. OverlayBlendMode and
        /// OverlayOpacity take no part. Effect is compared through its getter, so under a
        /// placeholder with a barcode format a stored Mask compares equal to None.
        /// </summary>
        protected bool Equals(ImageItem other)
        {
            var baseEquals = base.Equals(other);

            var imagePermissionsEquals = Equals(ImagePermissions, other.ImagePermissions);
            var sourceEquals = Equals(Source, other.Source);
            var valuesEquals = Values.SequenceEqual(other.Values);
            var allowedSubfolderEquals = Equals(AllowedSubfolder, other.AllowedSubfolder);
            var allowedTabsEquals = 
                (AllowedTabs == null && other.AllowedTabs == null)
                || ((AllowedTabs != null) && (other.AllowedTabs != null) && AllowedTabs.SequenceEqual(other.AllowedTabs));

            var userImageEquals = Equals(IsUserImage, other.IsUserImage);
            var effectEquals = Effect.Equals(other.Effect);
            // OverlayColor may be null on either side; null equals only null.
            var overlayColorEquals =
                (OverlayColor == null && other.OverlayColor == null)
                || ((OverlayColor != null) && (other.OverlayColor != null) && OverlayColor.Equals(other.OverlayColor));

            var mviKeepTemplateTransformEquals = MviKeepTemplateTransform == other.MviKeepTemplateTransform;

            return baseEquals && imagePermissionsEquals && sourceEquals && valuesEquals && allowedSubfolderEquals && allowedTabsEquals && userImageEquals && effectEquals && overlayColorEquals && mviKeepTemplateTransformEquals;
        }

        /// <summary>
        /// Requires the exact same runtime type, so an ImageItem never equals an instance of a
        /// subclass.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((ImageItem)obj);
        }
    }
}
