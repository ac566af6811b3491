// Stand-in for the imaging library: reads PNG, JPEG, TIFF, BMP and GIF through System.Drawing.
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.Codecs
{
    internal sealed class GdiImageReader : ImageReader
    {
        private readonly Stream _stream;
        private readonly Gdi.Image _image;
        private readonly List<Frame> _frames = new List<Frame>();
        private readonly ExifDictionary _exif;

        public GdiImageReader(Stream stream, FileFormat format)
        {
            _stream = stream;
            try
            {
                _image = Gdi.Image.FromStream(stream, false, false);
            }
            catch (System.ArgumentException ex)
            {
                throw new MediaCorruptedException($"The {format} data cannot be decoded.", ex);
            }
            FileFormat = format;
            _exif = format == FileFormat.Jpeg && stream is MemoryStream memory
                ? ExifDictionary.FromJpeg(memory.ToArray()) ?? new ExifDictionary()
                : ExifDictionary.FromPropertyItems(_image.PropertyItems);

            var dimension = FrameDimension.Page;
            var count = 1;
            try
            {
                if (format == FileFormat.Gif)
                    dimension = FrameDimension.Time;
                count = _image.GetFrameCount(dimension);
            }
            catch (System.Exception)
            {
                // Single-frame formats may not report frame dimensions.
            }
            for (var i = 0; i < count; i++)
                _frames.Add(new GdiFrame(this, dimension, i));
        }

        public override FileFormat FileFormat { get; }

        public override ExifDictionary Exif => _exif;

        protected override IReadOnlyList<Frame> GetFrames() => _frames;

        public override void Dispose()
        {
            _image.Dispose();
            _stream.Dispose();
        }

        private static PixelFormat GetPixelFormat(Gdi.Image image)
        {
            var flags = (ImageFlags)image.Flags;
            var hasAlpha = Gdi.Image.IsAlphaPixelFormat(image.PixelFormat) || (flags & ImageFlags.HasAlpha) != 0;
            if ((flags & ImageFlags.ColorSpaceCmyk) != 0 || (flags & ImageFlags.ColorSpaceYcck) != 0)
                return PixelFormat.Format32bppCmyk;
            if ((flags & ImageFlags.ColorSpaceGray) != 0 || image.PixelFormat == Gdi.Imaging.PixelFormat.Format16bppGrayScale)
                return hasAlpha ? PixelFormat.Format16bppAgrayscale : PixelFormat.Format8bppGrayscale;
            return hasAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
        }

        private sealed class GdiFrame : Frame
        {
            private readonly GdiImageReader _reader;
            private readonly FrameDimension _dimension;
            private readonly int _index;

            public GdiFrame(GdiImageReader reader, FrameDimension dimension, int index)
            {
                _reader = reader;
                _dimension = dimension;
                _index = index;
                Select();
                var image = reader._image;
                Width = image.Width;
                Height = image.Height;
                DpiX = image.HorizontalResolution > 0 ? image.HorizontalResolution : 72;
                DpiY = image.VerticalResolution > 0 ? image.VerticalResolution : 72;
                PixelFormat = GetPixelFormat(image);
            }

            private void Select()
            {
                if (_index > 0)
                    _reader._image.SelectActiveFrame(_dimension, _index);
            }

            internal override Bitmap GetBitmap()
            {
                Select();
                var pixels = new Gdi.Bitmap(Width, Height, Gdi.Imaging.PixelFormat.Format32bppArgb);
                using (var g = Gdi.Graphics.FromImage(pixels))
                    g.DrawImage(_reader._image, new Gdi.Rectangle(0, 0, Width, Height));
                return new Bitmap(pixels, PixelFormat, DpiX, DpiY);
            }
        }
    }
}
