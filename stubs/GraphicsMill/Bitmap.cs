// Stand-in for the imaging library: a bitmap held as a 32-bit ARGB System.Drawing bitmap, tagged with its pixel format.
using System;
using System.IO;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Transforms;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill
{
    public class Bitmap : PipelineElement
    {
        private Gdi.Bitmap _image;
        private PixelFormat _pixelFormat = PixelFormat.FormatUnknown;

        public Bitmap()
        {
        }

        public Bitmap(int width, int height, PixelFormat pixelFormat)
            : this(width, height, pixelFormat, pixelFormat.HasAlpha ? (Color)RgbColor.Transparent : RgbColor.Black)
        {
        }

        public Bitmap(int width, int height, PixelFormat pixelFormat, Color color)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), "Bitmap dimensions must be positive.");
            SetImage(new Gdi.Bitmap(width, height, Gdi.Imaging.PixelFormat.Format32bppArgb), pixelFormat, 72, 72);
            Fill(color);
        }

        public Bitmap(string fileName)
        {
            using (var reader = ImageReader.Create(fileName))
                TakeOver(reader.Produce());
        }

        public Bitmap(Stream stream)
        {
            using (var reader = ImageReader.Create(stream))
                TakeOver(reader.Produce());
        }

        internal Bitmap(Gdi.Bitmap image, PixelFormat pixelFormat, float dpiX, float dpiY)
        {
            SetImage(image, pixelFormat, dpiX, dpiY);
        }

        public int Width => _image?.Width ?? 0;

        public int Height => _image?.Height ?? 0;

        public float DpiX { get; set; } = 72;

        public float DpiY { get; set; } = 72;

        public PixelFormat PixelFormat => _pixelFormat;

        public bool IsEmpty => _image == null;

        public bool HasAlpha => _pixelFormat.HasAlpha;

        public ChannelsProvider Channels => new ChannelsProvider(this);

        public TransformsProvider Transforms => new TransformsProvider(this);

        /// <summary>The pixels; in a CMYK or grayscale bitmap they hold the colours converted to RGB.</summary>
        internal Gdi.Bitmap Image => _image ?? throw new ObjectEmptyException("The bitmap is empty.");

        public void Fill(Color color)
        {
            using (var g = Gdi.Graphics.FromImage(Image))
            {
                g.CompositingMode = Gdi.Drawing2D.CompositingMode.SourceCopy;
                using (var brush = new Gdi.SolidBrush(ToPixelColor(color)))
                    g.FillRectangle(brush, 0, 0, Width, Height);
            }
        }

        public AdvancedDrawing.Graphics GetAdvancedGraphics() => new AdvancedDrawing.Graphics(this);

        public void Save(string fileName)
        {
            using (var writer = ImageWriter.Create(fileName))
                writer.WriteFrame(this);
        }

        public void Save(Stream stream, WriterSettings settings)
        {
            using (var writer = settings.CreateWriter(stream))
                writer.WriteFrame(this);
        }

        /// <summary>A colour as stored in this bitmap: converted into its colour space (and alpha dropped without an alpha channel).</summary>
        internal Gdi.Color ToPixelColor(Color color)
        {
            var converted = _pixelFormat == PixelFormat.FormatUnknown ? color : color.Convert(_pixelFormat);
            return converted.ToGdiColor();
        }

        /// <summary>Makes a bitmap of the same pixel format and resolution from new pixels.</summary>
        internal Bitmap With(Gdi.Bitmap image) => new Bitmap(image, _pixelFormat, DpiX, DpiY);

        internal Bitmap Clone() => With(new Gdi.Bitmap(Image));

        internal void SetPixelFormat(PixelFormat pixelFormat) => _pixelFormat = pixelFormat;

        internal void TakeOver(Bitmap other)
        {
            if (ReferenceEquals(other, this))
                return;
            var image = other._image;
            other._image = null;
            SetImage(image, other._pixelFormat, other.DpiX, other.DpiY);
        }

        private void SetImage(Gdi.Bitmap image, PixelFormat pixelFormat, float dpiX, float dpiY)
        {
            if (image != null && image.PixelFormat != Gdi.Imaging.PixelFormat.Format32bppArgb)
            {
                var argb = new Gdi.Bitmap(image.Width, image.Height, Gdi.Imaging.PixelFormat.Format32bppArgb);
                using (var g = Gdi.Graphics.FromImage(argb))
                    g.DrawImage(image, new Gdi.Rectangle(0, 0, image.Width, image.Height));
                image.Dispose();
                image = argb;
            }
            _image?.Dispose();
            _image = image;
            _pixelFormat = pixelFormat;
            DpiX = dpiX;
            DpiY = dpiY;
            _image?.SetResolution(dpiX, dpiY);
        }

        internal override Bitmap Produce() => this;

        internal override Bitmap Process(Bitmap source) =>
            throw new InvalidOperationException("A bitmap can only start or end a pipeline.");

        internal override void Consume(Bitmap result)
        {
            TakeOver(result);
        }

        public override void Dispose()
        {
            _image?.Dispose();
            _image = null;
        }
    }
}

namespace Aurigma.GraphicsMill
{
    public class ChannelsProvider
    {
        private readonly Bitmap _bitmap;

        internal ChannelsProvider(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        /// <summary>Gives the bitmap an alpha channel of one value (0 transparent .. 1 opaque).</summary>
        public void SetAlpha(float value)
        {
            var alpha = (int)System.Math.Round(System.Math.Max(0, System.Math.Min(1, value)) * 255);
            var image = _bitmap.Image;
            var area = new Gdi.Rectangle(0, 0, image.Width, image.Height);
            var data = image.LockBits(area, Gdi.Imaging.ImageLockMode.ReadWrite, Gdi.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var row = new int[image.Width];
                for (var y = 0; y < image.Height; y++)
                {
                    var line = data.Scan0 + y * data.Stride;
                    System.Runtime.InteropServices.Marshal.Copy(line, row, 0, row.Length);
                    for (var x = 0; x < row.Length; x++)
                        row[x] = alpha << 24 | row[x] & 0xFFFFFF;
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, line, row.Length);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
            _bitmap.SetPixelFormat(PixelFormat.For(_bitmap.PixelFormat.ColorSpace, true));
        }
    }
}
