// Stand-in for the imaging library: an SVG reader; the Svg package draws the document into a System.Drawing bitmap (one SVG unit = one pixel).
using System.Collections.Generic;
using System.IO;
using Svg;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.Codecs
{
    public class SvgReader : ImageReader
    {
        private readonly Frame[] _frames;

        public SvgReader(string fileName) : this(File.OpenRead(fileName), 72, 72, true)
        {
        }

        public SvgReader(Stream stream) : this(stream, 72, 72)
        {
        }

        public SvgReader(Stream stream, float dpiX, float dpiY) : this(stream, dpiX, dpiY, false)
        {
        }

        private SvgReader(Stream stream, float dpiX, float dpiY, bool ownsStream)
        {
            try
            {
                Document = SvgDocument.Open<SvgDocument>(new MemoryStream(ReadAll(stream)));
            }
            finally
            {
                if (ownsStream)
                    stream.Dispose();
            }
            var size = Document.GetDimensions();
            _frames = new Frame[] { new SvgFrame(Document, size, dpiX, dpiY) };
        }

        internal SvgDocument Document { get; }

        public override FileFormat FileFormat => FileFormat.Svg;

        protected override IReadOnlyList<Frame> GetFrames() => _frames;

        private sealed class SvgFrame : Frame
        {
            private readonly SvgDocument _document;

            public SvgFrame(SvgDocument document, Gdi.SizeF size, float dpiX, float dpiY)
            {
                _document = document;
                Width = System.Math.Max(1, (int)System.Math.Ceiling(size.Width));
                Height = System.Math.Max(1, (int)System.Math.Ceiling(size.Height));
                DpiX = dpiX;
                DpiY = dpiY;
                PixelFormat = PixelFormat.Format32bppArgb;
            }

            internal override Bitmap GetBitmap() =>
                new Bitmap(_document.Draw(Width, Height), PixelFormat, DpiX, DpiY);
        }
    }
}
