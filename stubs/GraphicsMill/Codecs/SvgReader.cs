// Stand-in for the imaging library: an SVG reader; the Svg package draws the document into a System.Drawing bitmap (one SVG unit = one pixel) and gives its shapes' outlines.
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

        /// <summary>The outlines of the document's shapes (in its groups, not in definitions) as one path, in pixels: where the frame draws them.</summary>
        public AdvancedDrawing.Path GetPath()
        {
            var path = new Gdi.Drawing2D.GraphicsPath(Gdi.Drawing2D.FillMode.Winding);
            // With no renderer the shapes add dots at their ends (for their bounds); a renderer gives the bare outlines.
            using (var image = new Gdi.Bitmap(1, 1))
            using (var renderer = SvgRenderer.FromImage(image))
            using (var matrix = new Gdi.Drawing2D.Matrix())
            {
                var viewBox = Document.ViewBox;
                if (viewBox.Width > 0 && viewBox.Height > 0)
                {
                    var size = Document.GetDimensions();
                    matrix.Scale(size.Width / viewBox.Width, size.Height / viewBox.Height);
                    matrix.Translate(-viewBox.MinX, -viewBox.MinY);
                }
                AddOutlines(Document, renderer, matrix, path);
            }
            return new AdvancedDrawing.Path(path);
        }

        private static void AddOutlines(SvgElement parent, ISvgRenderer renderer, Gdi.Drawing2D.Matrix parentMatrix, Gdi.Drawing2D.GraphicsPath result)
        {
            foreach (var element in parent.Children)
            {
                if (!(element is SvgGroup || element is SvgPathBasedElement || element is SvgPath || element is SvgPolygon || element is SvgLine) ||
                    element is SvgMarker || element is SvgGlyph)
                    continue;
                using (var matrix = parentMatrix.Clone())
                {
                    if (element.Transforms != null)
                        using (var own = element.Transforms.GetMatrix())
                            matrix.Multiply(own);
                    if (element is SvgGroup)
                        AddOutlines(element, renderer, matrix, result);
                    else if (((SvgVisualElement)element).Path(renderer)?.Clone() is Gdi.Drawing2D.GraphicsPath outline && outline.PointCount > 0)
                    {
                        outline.Transform(matrix);
                        result.AddPath(outline, false);
                        outline.Dispose();
                    }
                }
            }
        }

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
