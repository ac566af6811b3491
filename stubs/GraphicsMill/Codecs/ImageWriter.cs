// Stand-in for the imaging library: image writers; PNG, JPEG, TIFF, BMP and GIF are encoded by System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.Codecs
{
    public enum CompressionType
    {
        Uncompressed,
        Lzw,
        Zip,
        Jpeg
    }

    public class JpegMarkerException : GMException
    {
        public JpegMarkerException(string message) : base(message) { }
    }

    public abstract class ImageWriter : PipelineElement
    {
        private readonly Stream _stream;
        private readonly bool _ownsStream;

        protected ImageWriter(string fileName) : this(File.Create(fileName), true)
        {
        }

        protected ImageWriter(Stream stream) : this(stream, false)
        {
        }

        private ImageWriter(Stream stream, bool ownsStream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _ownsStream = ownsStream;
        }

        internal Stream Stream => _stream;

        public static ImageWriter Create(string fileName)
        {
            switch (Path.GetExtension(fileName)?.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return new JpegWriter(fileName);
                case ".png":
                case ".gmp": return new PngWriter(fileName);
                case ".tif":
                case ".tiff": return new TiffWriter(fileName);
                case ".bmp": return new GdiImageWriter(fileName, ImageFormat.Bmp);
                case ".gif": return new GdiImageWriter(fileName, ImageFormat.Gif);
                case ".pdf": return new PdfWriter(fileName);
                // Only these extensions get a writer in this stub, and any other extension throws,
                // whereas the library also has writers for further formats such as TGA and WebP.
                default: throw new MediaUnsupportedException($"No writer for {fileName}.");
            }
        }

        public static ImageWriter Create(FileFormat format, Stream stream)
        {
            switch (format)
            {
                case FileFormat.Jpeg: return new JpegWriter(stream);
                case FileFormat.Png:
                case FileFormat.Gmp: return new PngWriter(stream);
                case FileFormat.Tiff: return new TiffWriter(stream);
                case FileFormat.Bmp: return new GdiImageWriter(stream, ImageFormat.Bmp);
                case FileFormat.Gif: return new GdiImageWriter(stream, ImageFormat.Gif);
                case FileFormat.Pdf: return new PdfWriter(stream);
                // As with file names, any format outside this list throws in this stub, though the
                // library can write more formats than these.
                default: throw new MediaUnsupportedException($"No writer for the {format} format.");
            }
        }

        /// <summary>Writes one frame (page) of the output.</summary>
        internal abstract void WriteFrame(Bitmap bitmap);

        internal override void Consume(Bitmap result) => WriteFrame(result);

        /// <summary>Completes the output before the stream is released.</summary>
        protected virtual void Finish()
        {
        }

        public override void Dispose()
        {
            try
            {
                Finish();
                _stream.Flush();
            }
            finally
            {
                if (_ownsStream)
                    _stream.Dispose();
            }
        }
    }

    /// <summary>Writer settings, for saving a bitmap to a stream.</summary>
    public abstract class WriterSettings
    {
        internal abstract ImageWriter CreateWriter(Stream stream);
    }

    public class PngSettings : WriterSettings
    {
        internal override ImageWriter CreateWriter(Stream stream) => new PngWriter(stream);
    }

    public class GdiImageWriter : ImageWriter
    {
        private readonly ImageFormat _format;

        internal GdiImageWriter(string fileName, ImageFormat format) : base(fileName)
        {
            _format = format;
        }

        internal GdiImageWriter(Stream stream, ImageFormat format) : base(stream)
        {
            _format = format;
        }

        /// <summary>The frame in the pixel layout the encoder takes, with the bitmap's resolution.</summary>
        internal static Gdi.Bitmap ToEncodable(Bitmap bitmap, bool keepAlpha)
        {
            var format = keepAlpha && bitmap.PixelFormat.HasAlpha
                ? Gdi.Imaging.PixelFormat.Format32bppArgb
                : Gdi.Imaging.PixelFormat.Format24bppRgb;
            var bounds = new Gdi.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var flatten = !keepAlpha && bitmap.PixelFormat.HasAlpha;
            var pixels = flatten ? new Gdi.Bitmap(bitmap.Width, bitmap.Height, format) : bitmap.Image.Clone(bounds, format);
            if (flatten)
            {
                // A format without alpha: transparent areas are flattened onto white, not left black.
                using (var graphics = Gdi.Graphics.FromImage(pixels))
                {
                    graphics.Clear(Gdi.Color.White);
                    graphics.DrawImage(bitmap.Image, bounds, bounds, Gdi.GraphicsUnit.Pixel);
                }
            }
            pixels.SetResolution(bitmap.DpiX, bitmap.DpiY);
            return pixels;
        }

        internal static ImageCodecInfo Codec(ImageFormat format) =>
            ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == format.Guid);

        internal override void WriteFrame(Bitmap bitmap)
        {
            using (var pixels = ToEncodable(bitmap, _format.Equals(ImageFormat.Png)))
                Save(pixels);
        }

        internal virtual void Save(Gdi.Bitmap pixels) => pixels.Save(Stream, _format);
    }

    public class PngWriter : GdiImageWriter
    {
        public PngWriter(string fileName) : base(fileName, ImageFormat.Png) { }

        public PngWriter(Stream stream) : base(stream, ImageFormat.Png) { }

        /// <summary>Adds the resolution (a pHYs chunk after IHDR) when the encoder leaves it out.</summary>
        internal override void Save(Gdi.Bitmap pixels)
        {
            using (var encoded = new MemoryStream())
            {
                pixels.Save(encoded, ImageFormat.Png);
                var png = encoded.ToArray();
                const int afterHeader = 8 + 8 + 13 + 4;
                if (System.Text.Encoding.ASCII.GetString(png).Contains("pHYs"))
                {
                    Stream.Write(png, 0, png.Length);
                    return;
                }
                var chunk = new byte[4 + 4 + 9 + 4];
                chunk[3] = 9;
                System.Text.Encoding.ASCII.GetBytes("pHYs", 0, 4, chunk, 4);
                PutUInt32(chunk, 8, (uint)Math.Round(pixels.HorizontalResolution / 0.0254));
                PutUInt32(chunk, 12, (uint)Math.Round(pixels.VerticalResolution / 0.0254));
                chunk[16] = 1;
                PutUInt32(chunk, 17, Crc32(chunk, 4, 13));
                Stream.Write(png, 0, afterHeader);
                Stream.Write(chunk, 0, chunk.Length);
                Stream.Write(png, afterHeader, png.Length - afterHeader);
            }
        }

        private static void PutUInt32(byte[] buffer, int offset, uint value)
        {
            for (var i = 0; i < 4; i++)
                buffer[offset + i] = (byte)(value >> (24 - 8 * i));
        }

        private static uint Crc32(byte[] data, int offset, int count)
        {
            var crc = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }

    public class JpegWriter : GdiImageWriter, IMetadataWriter
    {
        public JpegWriter(string fileName) : base(fileName, ImageFormat.Jpeg) { }

        public JpegWriter(Stream stream) : base(stream, ImageFormat.Jpeg) { }

        public int Quality { get; set; } = 75;

        /// <summary>Kept for the caller; the System.Drawing encoder writes baseline JPEG.</summary>
        public bool IsProgressive { get; set; }

        /// <summary>Kept for the caller; the System.Drawing encoder chooses its own subsampling.</summary>
        public bool UseSubsampling { get; set; } = true;

        public ExifDictionary Exif { get; set; }

        internal override void Save(Gdi.Bitmap pixels)
        {
            var app1 = Exif?.ToApp1Segment();
            using (var encoded = new MemoryStream())
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(0, Math.Min(100, Quality)));
                pixels.Save(encoded, Codec(ImageFormat.Jpeg), parameters);
                var jpeg = encoded.ToArray();
                // The resolution goes into the JFIF header (units: dots per inch).
                if (jpeg.Length > 18 && jpeg[2] == 0xFF && jpeg[3] == 0xE0 && System.Text.Encoding.ASCII.GetString(jpeg, 6, 4) == "JFIF")
                {
                    var dpiX = (int)Math.Round(pixels.HorizontalResolution);
                    var dpiY = (int)Math.Round(pixels.VerticalResolution);
                    jpeg[13] = 1;
                    jpeg[14] = (byte)(dpiX >> 8); jpeg[15] = (byte)dpiX;
                    jpeg[16] = (byte)(dpiY >> 8); jpeg[17] = (byte)dpiY;
                }
                if (app1 == null)
                {
                    Stream.Write(jpeg, 0, jpeg.Length);
                    return;
                }
                // The EXIF segment goes right after the start-of-image marker.
                Stream.Write(jpeg, 0, 2);
                Stream.Write(app1, 0, app1.Length);
                Stream.Write(jpeg, 2, jpeg.Length - 2);
            }
        }
    }

    /// <summary>Writes all frames as pages of one TIFF file when the writer is disposed.</summary>
    public class TiffWriter : GdiImageWriter, IMetadataWriter
    {
        private readonly List<Gdi.Bitmap> _pages = new List<Gdi.Bitmap>();

        public TiffWriter(string fileName) : base(fileName, ImageFormat.Tiff) { }

        public TiffWriter(Stream stream) : base(stream, ImageFormat.Tiff) { }

        public CompressionType Compression { get; set; } = CompressionType.Lzw;

        /// <summary>JPEG quality when Compression is Jpeg.</summary>
        public int Quality { get; set; } = 75;

        /// <summary>Kept for the caller; System.Drawing on Mono cannot write TIFF tags, so no EXIF is written.</summary>
        public ExifDictionary Exif { get; set; }

        internal override void WriteFrame(Bitmap bitmap) => _pages.Add(ToEncodable(bitmap, true));

        protected override void Finish()
        {
            if (_pages.Count == 0)
                return;
            try
            {
                if (_pages.Count == 1)
                {
                    // Only no compression and LZW reach the encoder in this stub: Zip and Jpeg are
                    // both written as LZW, and Quality is never read, whereas the library's TIFF
                    // writer applies the chosen compression and uses Quality for JPEG-compressed
                    // pages.
                    var compression = Compression == CompressionType.Uncompressed ? EncoderValue.CompressionNone : EncoderValue.CompressionLZW;
                    using (var parameters = new EncoderParameters(1))
                    {
                        parameters.Param[0] = new EncoderParameter(Encoder.Compression, (long)compression);
                        _pages[0].Save(Stream, Codec(ImageFormat.Tiff), parameters);
                    }
                }
                else
                {
                    // System.Drawing on Mono cannot append TIFF pages: several pages are written here, uncompressed.
                    MultiPageTiff.Write(Stream, _pages);
                }
            }
            finally
            {
                _pages.ForEach(page => page.Dispose());
                _pages.Clear();
            }
        }
    }

    /// <summary>A baseline little-endian TIFF with one uncompressed 8-bit RGB(A) page per bitmap.</summary>
    internal static class MultiPageTiff
    {
        public static void Write(Stream output, IList<Gdi.Bitmap> pages)
        {
            var buffer = new MemoryStream();
            var file = new BinaryWriter(buffer);
            file.Write((ushort)0x4949);
            file.Write((ushort)42);
            var nextIfdPointer = buffer.Position;
            file.Write(0u);
            foreach (var page in pages)
            {
                var alpha = page.PixelFormat == Gdi.Imaging.PixelFormat.Format32bppArgb;
                var samples = alpha ? 4 : 3;
                var pixels = ReadPixels(page, alpha);
                var dataOffset = (uint)buffer.Position;
                file.Write(pixels);
                if (buffer.Position % 2 == 1)
                    file.Write((byte)0);
                var bitsOffset = (uint)buffer.Position;
                for (var i = 0; i < samples; i++)
                    file.Write((ushort)8);
                var resolutionOffset = (uint)buffer.Position;
                file.Write((uint)Math.Round(page.HorizontalResolution * 100)); file.Write(100u);
                file.Write((uint)Math.Round(page.VerticalResolution * 100)); file.Write(100u);

                var entries = new List<(ushort Tag, ushort Type, uint Count, uint Value)>
                {
                    (256, 4, 1, (uint)page.Width),
                    (257, 4, 1, (uint)page.Height),
                    (258, 3, (uint)samples, bitsOffset),
                    (259, 3, 1, 1),
                    (262, 3, 1, 2),
                    (273, 4, 1, dataOffset),
                    (277, 3, 1, (uint)samples),
                    (278, 4, 1, (uint)page.Height),
                    (279, 4, 1, (uint)pixels.Length),
                    (282, 5, 1, resolutionOffset),
                    (283, 5, 1, resolutionOffset + 8),
                    (296, 3, 1, 2)
                };
                if (alpha)
                    entries.Add((338, 3, 1, 2));

                var ifdOffset = (uint)buffer.Position;
                buffer.Position = nextIfdPointer;
                file.Write(ifdOffset);
                buffer.Position = ifdOffset;
                file.Write((ushort)entries.Count);
                foreach (var entry in entries)
                {
                    file.Write(entry.Tag);
                    file.Write(entry.Type);
                    file.Write(entry.Count);
                    if (entry.Type == 3 && entry.Count == 1)
                    {
                        file.Write((ushort)entry.Value);
                        file.Write((ushort)0);
                    }
                    else
                    {
                        file.Write(entry.Value);
                    }
                }
                nextIfdPointer = buffer.Position;
                file.Write(0u);
            }
            file.Flush();
            buffer.Position = 0;
            buffer.CopyTo(output);
        }

        private static byte[] ReadPixels(Gdi.Bitmap page, bool alpha)
        {
            var samples = alpha ? 4 : 3;
            var result = new byte[page.Width * page.Height * samples];
            var data = page.LockBits(new Gdi.Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, Gdi.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[page.Width * 4];
                for (var y = 0; y < page.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (var x = 0; x < page.Width; x++)
                    {
                        var o = (y * page.Width + x) * samples;
                        result[o] = row[x * 4 + 2];
                        result[o + 1] = row[x * 4 + 1];
                        result[o + 2] = row[x * 4];
                        if (alpha)
                            result[o + 3] = row[x * 4 + 3];
                    }
                }
            }
            finally
            {
                page.UnlockBits(data);
            }
            return result;
        }
    }
}
