// Stand-in for the imaging library: a single-style text placed at a baseline point, drawn as a System.Drawing glyph path.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Aurigma.GraphicsMill.AdvancedDrawing
{
    public class PlainText
    {
        public PlainText(string text, Font font, Brush brush)
        {
            String = text ?? "";
            Font = font;
            Brush = brush;
        }

        public string String { get; set; }

        public Font Font { get; set; }

        public Brush Brush { get; set; }

        public Pen Pen { get; set; }

        /// <summary>Left end of the first baseline.</summary>
        public PointF Position { get; set; }

        /// <summary>Applied after the text is placed at Position.</summary>
        public Matrix Transform { get; set; } = new Matrix();

        /// <summary>Bounds of the glyphs' ink.</summary>
        public RectangleF GetBlackBox()
        {
            using (var path = CreatePath())
                return path.PointCount == 0 ? new RectangleF(Position, SizeF.Empty) : path.GetBounds();
        }

        internal GraphicsPath CreatePath()
        {
            var path = new GraphicsPath(FillMode.Winding);
            var family = Font.Family;
            var emSize = Font.EmSizeInPixels;
            var ascent = emSize * family.GetCellAscent(Font.Style) / family.GetEmHeight(Font.Style);
            path.AddString(String, family, (int)Font.Style, emSize, new PointF(Position.X, Position.Y - ascent), StringFormat.GenericTypographic);
            if (path.PointCount > 0 && Transform != null)
                path.Transform(Transform);
            return path;
        }
    }
}
