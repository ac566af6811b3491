// Stand-in for the imaging library: the base of the image readers, with format recognition by signature.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Aurigma.GraphicsMill.Codecs
{
    public abstract class ImageReader : PipelineElement
    {
        public IReadOnlyList<Frame> Frames => GetFrames();

        /// <summary>The frames (pages, layers) of the file, the first one giving the image.</summary>
        protected abstract IReadOnlyList<Frame> GetFrames();

        public abstract FileFormat FileFormat { get; }

        public virtual int Width => FirstFrame?.Width ?? 0;

        public virtual int Height => FirstFrame?.Height ?? 0;

        public virtual float DpiX => FirstFrame?.DpiX ?? 72;

        public virtual float DpiY => FirstFrame?.DpiY ?? 72;

        public virtual PixelFormat PixelFormat => FirstFrame?.PixelFormat ?? PixelFormat.FormatUnknown;

        /// <summary>
        /// The base property gives null for every file in this stub, while the library's reader
        /// returns the EXIF data that a file carries.
        /// </summary>
        public virtual ExifDictionary Exif => null;

        private Frame FirstFrame => Frames.Count > 0 ? Frames[0] : null;

        internal override Bitmap Produce()
        {
            var frame = FirstFrame ?? throw new ObjectEmptyException("The image has no frames.");
            return frame.GetBitmap();
        }

        public static ImageReader Create(string fileName)
        {
            var format = RecognizeFormat(fileName);
            switch (format)
            {
                case FileFormat.Pdf: return new PdfReader(fileName);
                case FileFormat.Svg: return new SvgReader(fileName);
                default: return Create(File.ReadAllBytes(fileName), format);
            }
        }

        public static ImageReader Create(Stream stream)
        {
            var data = ReadAll(stream);
            return Create(data, RecognizeFormat(data));
        }

        private static ImageReader Create(byte[] data, FileFormat format)
        {
            switch (format)
            {
                case FileFormat.Bmp:
                case FileFormat.Gif:
                case FileFormat.Jpeg:
                case FileFormat.Png:
                case FileFormat.Tiff:
                    return new GdiImageReader(new MemoryStream(data), format);
                case FileFormat.Pdf:
                    return new PdfReader(new MemoryStream(data));
                case FileFormat.Svg:
                    return new SvgReader(new MemoryStream(data));
                case FileFormat.Psd:
                    return new Psd.PsdReader(new MemoryStream(data));
                default:
                    // Only BMP, GIF, JPEG, PNG, TIFF, PDF, SVG and PSD get a reader in this stub,
                    // and any other format throws, whereas the library also reads further formats
                    // such as TGA and WebP.
                    throw new MediaUnsupportedException($"The image format ({format}) is not supported for reading.");
            }
        }

        public static FileFormat RecognizeFormat(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return RecognizeFormat(stream);
        }

        /// <summary>Recognises the format from the first bytes; the stream position is kept when it can seek.</summary>
        public static FileFormat RecognizeFormat(Stream stream)
        {
            var position = stream.CanSeek ? stream.Position : 0;
            var head = new byte[1024];
            var count = 0;
            int read;
            while (count < head.Length && (read = stream.Read(head, count, head.Length - count)) > 0)
                count += read;
            if (stream.CanSeek)
                stream.Position = position;
            Array.Resize(ref head, count);
            return RecognizeFormat(head);
        }

        private static FileFormat RecognizeFormat(byte[] head)
        {
            bool StartsWith(params byte[] signature)
            {
                if (head.Length < signature.Length)
                    return false;
                for (var i = 0; i < signature.Length; i++)
                    if (head[i] != signature[i])
                        return false;
                return true;
            }

            if (StartsWith(0x89, 0x50, 0x4E, 0x47)) return FileFormat.Png;
            if (StartsWith(0xFF, 0xD8, 0xFF)) return FileFormat.Jpeg;
            if (StartsWith(0x49, 0x49, 0x2A, 0x00) || StartsWith(0x4D, 0x4D, 0x00, 0x2A)) return FileFormat.Tiff;
            if (StartsWith(0x42, 0x4D)) return FileFormat.Bmp;
            if (StartsWith(0x47, 0x49, 0x46, 0x38)) return FileFormat.Gif;
            if (StartsWith(0x38, 0x42, 0x50, 0x53)) return FileFormat.Psd;
            if (StartsWith(0x25, 0x50, 0x44, 0x46)) return FileFormat.Pdf;
            // IDML is a ZIP package whose first entry is "mimetype" naming the InDesign package type.
            if (StartsWith(0x50, 0x4B, 0x03, 0x04) && Encoding.ASCII.GetString(head).Contains("application/vnd.adobe.indesign-idml-package"))
                return FileFormat.Idml;
            var text = Encoding.UTF8.GetString(head).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            if (text.StartsWith("<") && text.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0)
                return FileFormat.Svg;
            return FileFormat.Unknown;
        }

        internal static byte[] ReadAll(Stream stream)
        {
            if (stream is MemoryStream memory && memory.Position == 0)
                return memory.ToArray();
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
