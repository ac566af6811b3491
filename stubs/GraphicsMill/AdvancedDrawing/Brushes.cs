// Stand-in for the imaging library: brushes and pens, turned into System.Drawing ones when drawing.
using System.Drawing;
using System.Drawing.Drawing2D;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.AdvancedDrawing
{
    public abstract class Brush
    {
        internal abstract Gdi.Brush ToGdiBrush(RectangleF bounds, Bitmap target);
    }

    public class SolidBrush : Brush
    {
        public SolidBrush()
        {
        }

        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; } = RgbColor.Black;

        internal override Gdi.Brush ToGdiBrush(RectangleF bounds, Bitmap target) =>
            new Gdi.SolidBrush(target?.ToPixelColor(Color) ?? Color.ToGdiColor());
    }

    /// <summary>A linear gradient from StartColor at StartPoint to EndColor at EndPoint.</summary>
    public class GradientBrush : Brush
    {
        public GradientBrush(Color startColor, Color endColor, PointF startPoint, PointF endPoint)
        {
            StartColor = startColor;
            EndColor = endColor;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Color StartColor { get; }
        public Color EndColor { get; }
        public PointF StartPoint { get; }
        public PointF EndPoint { get; }

        internal override Gdi.Brush ToGdiBrush(RectangleF bounds, Bitmap target)
        {
            // Equal points give a zero-length gradient, which System.Drawing's LinearGradientBrush
            // rejects, so this stub moves the end one unit along x: (5,5) to (5,5) becomes (5,5)
            // to (6,5).
            var end = StartPoint == EndPoint ? new PointF(EndPoint.X + 1, EndPoint.Y) : EndPoint;
            return new LinearGradientBrush(StartPoint, end,
                target?.ToPixelColor(StartColor) ?? StartColor.ToGdiColor(),
                target?.ToPixelColor(EndColor) ?? EndColor.ToGdiColor());
        }
    }

    public enum LineJoin
    {
        Miter,
        Bevel,
        Round
    }

    public class Pen
    {
        public Pen()
        {
        }

        public Pen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; } = RgbColor.Black;

        public float Width { get; set; } = 1;

        public LineJoin LineJoin { get; set; } = LineJoin.Miter;

        internal Gdi.Pen ToGdiPen(Bitmap target)
        {
            var pen = new Gdi.Pen(target?.ToPixelColor(Color) ?? Color.ToGdiColor(), Width);
            pen.LineJoin = LineJoin == LineJoin.Round ? Gdi.Drawing2D.LineJoin.Round
                : LineJoin == LineJoin.Bevel ? Gdi.Drawing2D.LineJoin.Bevel : Gdi.Drawing2D.LineJoin.Miter;
            return pen;
        }
    }
}
