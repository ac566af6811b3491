// Stand-in for the imaging library: a plain PDF reader over PDFsharp: page count and page sizes; pages are not rendered (blank white pages).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf.IO;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.Codecs
{
    public class PdfReader : ImageReader
    {
        private readonly List<Frame> _frames;

        public PdfReader(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                _frames = ReadPages(stream);
        }

        public PdfReader(Stream stream)
        {
            _frames = ReadPages(stream);
        }

        public override FileFormat FileFormat => FileFormat.Pdf;

        protected override IReadOnlyList<Frame> GetFrames() => _frames;

        private static List<Frame> ReadPages(Stream stream)
        {
            var data = ReadAll(stream);
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Import))
                return document.Pages.Cast<PdfSharp.Pdf.PdfPage>()
                    .Select(page => (Frame)new PdfPageFrame((int)System.Math.Round(page.Width.Point), (int)System.Math.Round(page.Height.Point)))
                    .ToList();
        }

        private sealed class PdfPageFrame : Frame
        {
            public PdfPageFrame(int width, int height)
            {
                Width = width;
                Height = height;
                PixelFormat = PixelFormat.Format24bppRgb;
            }

            /// <summary>
            /// Graphics Mill renders the page content. Here the frame is a plain white bitmap at
            /// the page size in points, rounded, so a 595.28 x 841.89 pt page reads as a 595 x 842
            /// frame.
            /// </summary>
            internal override Bitmap GetBitmap() => new Bitmap(Width, Height, PixelFormat, RgbColor.White);
        }
    }
}
