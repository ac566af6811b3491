// Stand-in for the imaging library: transforms that run in a pipeline or on a bitmap, over System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.Transforms
{
    /// <summary>A pipeline step that makes a new bitmap from the one before.</summary>
    public abstract class BitmapTransform : PipelineElement
    {
        internal abstract Bitmap Apply(Bitmap source);

        internal override Bitmap Process(Bitmap source) => Apply(source);

        /// <summary>
        /// New pixels are always 32-bit ARGB in this stub, even when the bitmap reports a CMYK or
        /// grayscale PixelFormat, whereas Graphics Mill keeps CMYK and grayscale bitmaps in those
        /// pixel formats.
        /// </summary>
        internal static Gdi.Bitmap NewPixels(int width, int height) =>
            new Gdi.Bitmap(Math.Max(1, width), Math.Max(1, height), Gdi.Imaging.PixelFormat.Format32bppArgb);
    }

    public class Resize : BitmapTransform
    {
        public Resize(Size size) : this(size, ResizeInterpolationMode.Auto, ResizeMode.AllowDistortion)
        {
        }

        public Resize(Size size, ResizeMode resizeMode) : this(size, ResizeInterpolationMode.Auto, resizeMode)
        {
        }

        public Resize(Size size, ResizeInterpolationMode interpolationMode) : this(size, interpolationMode, ResizeMode.AllowDistortion)
        {
        }

        public Resize(Size size, ResizeInterpolationMode interpolationMode, ResizeMode resizeMode)
        {
            Size = size;
            InterpolationMode = interpolationMode;
            ResizeMode = resizeMode;
        }

        public Size Size { get; }

        public ResizeInterpolationMode InterpolationMode { get; }

        public ResizeMode ResizeMode { get; }

        public static Size CalculateDimensions(Size source, Size target, ResizeMode resizeMode)
        {
            if (source.Width <= 0 || source.Height <= 0)
                return target;
            double scaleX = (double)target.Width / source.Width, scaleY = (double)target.Height / source.Height;
            switch (resizeMode)
            {
                case ResizeMode.MaxSizeMaintainingAspectRatio:
                case ResizeMode.MinSizeMaintainingAspectRatio:
                case ResizeMode.Fit:
                    return Scaled(source, Math.Min(scaleX, scaleY));
                case ResizeMode.ShrinkOnly:
                    return Scaled(source, Math.Min(1, Math.Min(scaleX, scaleY)));
                case ResizeMode.Compatible:
                    if (target.Width <= 0 && target.Height > 0)
                        return Scaled(source, scaleY);
                    if (target.Height <= 0 && target.Width > 0)
                        return Scaled(source, scaleX);
                    return target;
                default:
                    return target;
            }
        }

        private static Size Scaled(Size source, double scale) =>
            new Size(Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale)));

        internal override Bitmap Apply(Bitmap source)
        {
            var size = CalculateDimensions(new Size(source.Width, source.Height), Size, ResizeMode);
            var pixels = NewPixels(size.Width, size.Height);
            using (var g = Gdi.Graphics.FromImage(pixels))
            using (var attributes = new ImageAttributes())
            {
                g.InterpolationMode = InterpolationMode == ResizeInterpolationMode.NearestNeighbor
                    ? Gdi.Drawing2D.InterpolationMode.NearestNeighbor
                    : InterpolationMode == ResizeInterpolationMode.Linear ? Gdi.Drawing2D.InterpolationMode.HighQualityBilinear
                    : Gdi.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.CompositingMode = CompositingMode.SourceCopy;
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                g.DrawImage(source.Image, new Rectangle(0, 0, size.Width, size.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }
            return source.With(pixels);
        }
    }

    public class Crop : BitmapTransform
    {
        public Crop(Rectangle rectangle)
        {
            Rectangle = rectangle;
        }

        public Rectangle Rectangle { get; }

        internal override Bitmap Apply(Bitmap source)
        {
            var area = Rectangle.Intersect(Rectangle, new Rectangle(0, 0, source.Width, source.Height));
            if (area.Width <= 0 || area.Height <= 0)
                throw new ArgumentOutOfRangeException(nameof(Rectangle), "The crop rectangle lies outside the image.");
            return source.With(source.Image.Clone(area, Gdi.Imaging.PixelFormat.Format32bppArgb));
        }
    }

    public class Flip : BitmapTransform
    {
        public Flip(FlipType type)
        {
            Type = type;
        }

        public FlipType Type { get; }

        internal override Bitmap Apply(Bitmap source)
        {
            var pixels = new Gdi.Bitmap(source.Image);
            switch (Type)
            {
                case FlipType.Horizontally: pixels.RotateFlip(RotateFlipType.RotateNoneFlipX); break;
                case FlipType.Vertically: pixels.RotateFlip(RotateFlipType.RotateNoneFlipY); break;
                case FlipType.Both: pixels.RotateFlip(RotateFlipType.RotateNoneFlipXY); break;
            }
            return source.With(pixels);
        }
    }

    /// <summary>Rotates clockwise by an angle in degrees; the canvas grows to hold the result, new area is filled with the background.</summary>
    public class Rotate : BitmapTransform
    {
        public Rotate(float angle) : this(angle, RgbColor.Transparent)
        {
        }

        public Rotate(float angle, Color backgroundColor)
        {
            Angle = angle;
            BackgroundColor = backgroundColor;
        }

        public float Angle { get; }

        public Color BackgroundColor { get; }

        internal override Bitmap Apply(Bitmap source)
        {
            var normalized = ((Angle % 360) + 360) % 360;
            if (Math.Abs(normalized % 90) < 1e-4)
            {
                var pixels = new Gdi.Bitmap(source.Image);
                var quarter = (int)Math.Round(normalized / 90) % 4;
                pixels.RotateFlip(quarter == 1 ? RotateFlipType.Rotate90FlipNone : quarter == 2 ? RotateFlipType.Rotate180FlipNone
                    : quarter == 3 ? RotateFlipType.Rotate270FlipNone : RotateFlipType.RotateNoneFlipNone);
                return source.With(pixels);
            }
            var radians = Angle * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(radians)), sin = Math.Abs(Math.Sin(radians));
            var width = (int)Math.Ceiling(source.Width * cos + source.Height * sin);
            var height = (int)Math.Ceiling(source.Width * sin + source.Height * cos);
            var result = NewPixels(width, height);
            using (var g = Gdi.Graphics.FromImage(result))
            {
                g.Clear(source.ToPixelColor(BackgroundColor));
                g.InterpolationMode = Gdi.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.TranslateTransform(width / 2f, height / 2f);
                g.RotateTransform(Angle);
                g.DrawImage(source.Image, new RectangleF(-source.Width / 2f, -source.Height / 2f, source.Width, source.Height));
            }
            return source.With(result);
        }
    }

    /// <summary>Drops the alpha channel: pixels are blended over white.</summary>
    public class RemoveAlpha : BitmapTransform
    {
        internal override Bitmap Apply(Bitmap source)
        {
            var pixels = NewPixels(source.Width, source.Height);
            using (var g = Gdi.Graphics.FromImage(pixels))
            {
                g.Clear(Gdi.Color.White);
                g.DrawImage(source.Image, new Rectangle(0, 0, source.Width, source.Height));
            }
            var format = PixelFormat.For(source.PixelFormat.ColorSpace, false);
            return new Bitmap(pixels, format == PixelFormat.FormatUnknown ? PixelFormat.Format24bppRgb : format, source.DpiX, source.DpiY);
        }
    }

    /// <summary>Multiplies the alpha of each pixel by the luminance of the mask's pixel at the same place.</summary>
    public class ScaleAlpha : BitmapTransform
    {
        private readonly Bitmap _mask;

        public ScaleAlpha(Bitmap mask)
        {
            _mask = mask;
        }

        internal override Bitmap Apply(Bitmap source)
        {
            var pixels = new Gdi.Bitmap(source.Image);
            var area = new Rectangle(0, 0, pixels.Width, pixels.Height);
            var data = pixels.LockBits(area, ImageLockMode.ReadWrite, Gdi.Imaging.PixelFormat.Format32bppArgb);
            var mask = _mask.Image.LockBits(new Rectangle(0, 0, _mask.Width, _mask.Height), ImageLockMode.ReadOnly, Gdi.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var row = new int[pixels.Width];
                var maskRow = new int[_mask.Width];
                for (var y = 0; y < pixels.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    if (y < _mask.Height)
                        System.Runtime.InteropServices.Marshal.Copy(mask.Scan0 + y * mask.Stride, maskRow, 0, maskRow.Length);
                    for (var x = 0; x < row.Length; x++)
                    {
                        var m = y < _mask.Height && x < maskRow.Length ? maskRow[x] : 0;
                        var luminance = (299 * (m >> 16 & 0xFF) + 587 * (m >> 8 & 0xFF) + 114 * (m & 0xFF)) / 1000;
                        var alpha = (row[x] >> 24 & 0xFF) * luminance / 255;
                        row[x] = alpha << 24 | row[x] & 0xFFFFFF;
                    }
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
            }
            finally
            {
                _mask.Image.UnlockBits(mask);
                pixels.UnlockBits(data);
            }
            var format = source.PixelFormat.HasAlpha ? source.PixelFormat : PixelFormat.For(source.PixelFormat.ColorSpace, true);
            return new Bitmap(pixels, format, source.DpiX, source.DpiY);
        }
    }
}
