// Stand-in for the vector-object library: an image object whose picture is kept in the file cache.
using System;
using System.Drawing;
using System.IO;
using Aurigma.GraphicsMill.Codecs;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class ImageVObject : ContentVObject
    {
        private readonly bool _actualSize;

        /// <summary>An image at its own size (points from pixels and resolution) at the origin.</summary>
        public ImageVObject(Bitmap bitmap)
            : this(true, new PointF(0, 0), 0, 0)
        {
            LoadImage(bitmap, FileFormat.Png, true, false);
        }

        public ImageVObject(FileInfo file)
            : this(true, new PointF(0, 0), 0, 0)
        {
            LoadImage(file, true, false, false, 0);
        }

        /// <param name="actualSize">True makes a loaded picture set the object's size to its own.</param>
        public ImageVObject(bool actualSize, PointF location, float width, float height)
            : base(new RectangleF(location.X, location.Y, width, height))
        {
            _actualSize = actualSize;
            OverlayColor = RgbColor.Transparent;
        }

        /// <summary>The file cache id of the picture; null when none is loaded.</summary>
        public string SourceFileId { get; private set; }

        /// <summary>The page (frame) of a multipage picture.</summary>
        public int SourcePageIndex { get; private set; }

        public ImageEffect Effect { get; set; }

        /// <summary>A colour laid over the picture (when OverlayOpacity is above 0).</summary>
        public Color OverlayColor { get; set; }

        public BlendMode? OverlayBlendMode { get; set; }

        public float? OverlayOpacity { get; set; }

        /// <summary>Puts the bitmap in the file cache in the format and shows it.</summary>
        public void LoadImage(Bitmap bitmap, FileFormat format, bool actualSize, bool saveAspectRatio)
        {
            if (bitmap == null)
                throw new ArgumentNullException(nameof(bitmap));

            using (var stream = new MemoryStream())
            {
                using (var writer = ImageWriter.Create(format, stream))
                    Pipeline.Run(bitmap + writer);
                stream.Position = 0;
                SetSource(Configuration.FileCache.AddFile(Common.GetImageExtension(format), stream, true), 0,
                    bitmap.Width, bitmap.Height, bitmap.DpiX, bitmap.DpiY, actualSize, saveAspectRatio);
            }
        }

        /// <summary>Copies the file into the file cache (and deletes it when removeFile is set) and shows the page.</summary>
        public void LoadImage(FileInfo file, bool actualSize, bool saveAspectRatio, bool removeFile, int pageIndex)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            string id;
            using (var stream = file.OpenRead())
                id = Configuration.FileCache.AddFile(Common.GetImageExtension(stream), stream, true);
            if (removeFile)
                file.Delete();
            LoadImage(id, pageIndex, actualSize, saveAspectRatio);
        }

        /// <summary>Shows a picture already in the file cache.</summary>
        public void LoadImage(string storageId, int pageIndex, bool actualSize, bool saveAspectRatio)
        {
            if (string.IsNullOrEmpty(storageId))
                throw new ArgumentException("The storage id is empty.", nameof(storageId));

            var parameters = Configuration.FileCache.GetSourceImageParams(storageId, pageIndex);
            SetSource(storageId, pageIndex, parameters.Width, parameters.Height, parameters.DpiX, parameters.DpiY, actualSize, saveAspectRatio);
        }

        /// <summary>True for the formats whose pages keep vector content (PDF and SVG).</summary>
        public static bool VectorContentSupported(FileFormat format, string storageId = null)
        {
            return format == FileFormat.Pdf || format == FileFormat.Svg;
        }

        private void SetSource(string id, int pageIndex, int width, int height, float dpiX, float dpiY, bool actualSize, bool saveAspectRatio)
        {
            SourceFileId = id;
            SourcePageIndex = pageIndex;

            var rectangle = Path.GetBounds();
            var imageWidth = width * 72f / (dpiX > 0 ? dpiX : 72);
            var imageHeight = height * 72f / (dpiY > 0 ? dpiY : 72);
            if (actualSize || _actualSize && rectangle.Width <= 0 && rectangle.Height <= 0)
            {
                rectangle.Size = new SizeF(imageWidth, imageHeight);
            }
            else if (saveAspectRatio && imageWidth > 0 && imageHeight > 0 && rectangle.Width > 0 && rectangle.Height > 0)
            {
                var scale = System.Math.Min(rectangle.Width / imageWidth, rectangle.Height / imageHeight);
                rectangle = new RectangleF(rectangle.X + (rectangle.Width - imageWidth * scale) / 2,
                    rectangle.Y + (rectangle.Height - imageHeight * scale) / 2, imageWidth * scale, imageHeight * scale);
            }
            Path = Math.Path.CreateRectanglePath(rectangle);
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            base.ForEachColor(change);
            OverlayColor = change(OverlayColor);
        }
    }
}
