// Stand-in for the vector-object library: lines, dashed lines, polylines and grids.
using System;
using System.Drawing;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class LineVObject : BaseRectangleVObject
    {
        public LineVObject(PointF point0, PointF point1)
        {
            ControlPoints = new[] { point0.Clone(), point1.Clone() };
            Width = 1;
            Color = RgbColor.Black;
        }

        public LineVObject(float x0, float y0, float x1, float y1)
            : this(new PointF(x0, y0), new PointF(x1, y1))
        {
        }

        public float Width { get; set; }

        /// <summary>True keeps the width on screen when the object is scaled.</summary>
        public bool FixedWidth { get; set; }

        public Color Color { get; set; }

        /// <summary>The first end after the transform.</summary>
        public PointF Point0
        {
            get { return TransformPoint(ControlPoints[0]); }
        }

        /// <summary>The second end after the transform.</summary>
        public PointF Point1
        {
            get { return TransformPoint(ControlPoints[1]); }
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            Color = change(Color);
        }
    }

    /// <summary>A line of dashes of Color alternating with dashes of AltColor.</summary>
    public class DashedLineVObject : LineVObject
    {
        public DashedLineVObject(PointF point0, PointF point1)
            : base(point0, point1)
        {
            DashWidth = 3;
            AltDashWidth = 3;
            AltColor = RgbColor.Transparent;
        }

        public float DashWidth { get; set; }

        public float AltDashWidth { get; set; }

        public Color AltColor { get; set; }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            base.ForEachColor(change);
            AltColor = change(AltColor);
        }
    }

    public class PolylineVObject : BaseRectangleVObject
    {
        public PolylineVObject(PointF[] points)
        {
            ControlPoints = ClonePoints(points);
            Width = 1;
            Color = RgbColor.Black;
        }

        public float Width { get; set; }

        public Color Color { get; set; }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            Color = change(Color);
        }
    }

    /// <summary>Cols x Rows cells of StepX x StepY from a top-left point.</summary>
    public class GridVObject : BaseRectangleVObject
    {
        public GridVObject(float left, float top, int cols, int rows, float stepX, float stepY)
        {
            Location = new PointF(left, top);
            Cols = cols;
            Rows = rows;
            StepX = stepX;
            StepY = stepY;
            LineWidth = 1;
            HorizontalLineColor = RgbColor.Black;
            VerticalLineColor = RgbColor.Black;
        }

        private PointF Location { get; }

        public int Cols { get; set; }

        public int Rows { get; set; }

        public float StepX { get; set; }

        public float StepY { get; set; }

        public float LineWidth { get; set; }

        public Color HorizontalLineColor { get; set; }

        public Color VerticalLineColor { get; set; }

        public override PointF[] ControlPoints
        {
            get { return new[] { Location.Clone(), new PointF(Location.X + Cols * StepX, Location.Y + Rows * StepY) }; }
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            HorizontalLineColor = change(HorizontalLineColor);
            VerticalLineColor = change(VerticalLineColor);
        }
    }
}
