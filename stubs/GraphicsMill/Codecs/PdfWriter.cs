// Stand-in for the imaging library: a PDF writer over PDFsharp; each page is drawn as a raster (System.Drawing) and embedded as one image.
using System;
using System.Drawing.Drawing2D;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.Codecs
{
    public class OutputIntent
    {
        public ColorProfile Profile { get; set; }
    }

    public class PdfWriter : ImageWriter
    {
        // Pages are rasterised at this resolution, lowered for pages that would exceed MaxPagePixels.
        private const float PageDpi = 300;
        private const double MaxPagePixels = 64e6;

        private readonly PdfDocument _document = new PdfDocument();
        private Bitmap _page;
        private float _pageScale;

        public PdfWriter(string fileName) : this(fileName, null)
        {
        }

        public PdfWriter(string fileName, OutputIntent outputIntent) : base(fileName)
        {
            OutputIntent = outputIntent;
        }

        public PdfWriter(Stream stream) : base(stream)
        {
        }

        /// <summary>Kept for the caller; no output intent is written into the file.</summary>
        public OutputIntent OutputIntent { get; }

        public CompressionType Compression { get; set; } = CompressionType.Zip;

        /// <summary>JPEG quality of page images when Compression is Jpeg.</summary>
        public int Quality { get; set; } = 85;

        public string Author { get; set; }
        public string Creator { get; set; }
        public string Keywords { get; set; }
        public string Subject { get; set; }
        public string Title { get; set; }

        /// <summary>Starts a page of the given size in points, filled with the colour.</summary>
        public void AddPage(int width, int height, Color backgroundColor, ColorProfile colorProfile)
        {
            FlushPage();
            var dpi = PageDpi;
            var pixels = (double)width * height * (dpi / 72) * (dpi / 72);
            if (pixels > MaxPagePixels)
                dpi = (float)(dpi * Math.Sqrt(MaxPagePixels / pixels));
            _pageScale = dpi / 72;
            var format = PixelFormat.For(colorProfile?.ColorSpace ?? backgroundColor?.ColorSpace ?? ColorSpace.Rgb, true);
            _page = new Bitmap(Math.Max(1, (int)Math.Ceiling(width * _pageScale)), Math.Max(1, (int)Math.Ceiling(height * _pageScale)),
                format == PixelFormat.FormatUnknown ? PixelFormat.Format32bppArgb : format, backgroundColor ?? RgbColor.Transparent)
            {
                DpiX = dpi,
                DpiY = dpi
            };
            _page.Image.SetResolution(dpi, dpi);
        }

        /// <summary>Graphics on the current page, in points.</summary>
        public AdvancedDrawing.Graphics GetGraphics()
        {
            if (_page == null)
                throw new InvalidOperationException("AddPage must be called before GetGraphics.");
            var scale = new Matrix();
            scale.Scale(_pageScale, _pageScale);
            // Anything drawn through this Graphics lands on the page bitmap, text included, so the
            // PDF holds neither selectable text nor vector shapes. Graphics Mill's own PdfWriter
            // writes such drawing as PDF vector content.
            return new AdvancedDrawing.Graphics(_page.Image, scale, _page, 72);
        }

        /// <summary>A bitmap at the end of a pipeline becomes a page of its physical size.</summary>
        internal override void WriteFrame(Bitmap bitmap)
        {
            FlushPage();
            AddPage(bitmap, bitmap.Width * 72.0 / bitmap.DpiX, bitmap.Height * 72.0 / bitmap.DpiY);
        }

        private void FlushPage()
        {
            if (_page == null)
                return;
            using (_page)
                AddPage(_page, _page.Width / _pageScale, _page.Height / _pageScale);
            _page = null;
        }

        private void AddPage(Bitmap bitmap, double widthInPoints, double heightInPoints)
        {
            var page = _document.AddPage();
            page.Width = XUnit.FromPoint(widthInPoints);
            page.Height = XUnit.FromPoint(heightInPoints);
            var stream = new MemoryStream();
            var jpeg = Compression == CompressionType.Jpeg && !bitmap.PixelFormat.HasAlpha;
            using (var pixels = GdiImageWriter.ToEncodable(bitmap, !jpeg))
            {
                if (jpeg)
                {
                    using (var parameters = new Gdi.Imaging.EncoderParameters(1))
                    {
                        parameters.Param[0] = new Gdi.Imaging.EncoderParameter(Gdi.Imaging.Encoder.Quality, (long)Math.Max(0, Math.Min(100, Quality)));
                        pixels.Save(stream, GdiImageWriter.Codec(Gdi.Imaging.ImageFormat.Jpeg), parameters);
                    }
                }
                else
                {
                    pixels.Save(stream, Gdi.Imaging.ImageFormat.Png);
                }
            }
            stream.Position = 0;
            using (var image = XImage.FromStream(stream))
            using (var graphics = XGraphics.FromPdfPage(page))
                graphics.DrawImage(image, 0, 0, widthInPoints, heightInPoints);
        }

        protected override void Finish()
        {
            FlushPage();
            if (_document.PageCount == 0)
                return;
            _document.Info.Author = Author ?? "";
            _document.Info.Creator = Creator ?? "";
            _document.Info.Keywords = Keywords ?? "";
            _document.Info.Subject = Subject ?? "";
            _document.Info.Title = Title ?? "";
            _document.Options.CompressContentStreams = Compression != CompressionType.Uncompressed;
            _document.Save(Stream, false);
        }

        public override void Dispose()
        {
            try
            {
                base.Dispose();
            }
            finally
            {
                _document.Dispose();
            }
        }
    }
}
