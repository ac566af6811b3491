// Stand-in for the imaging library: a vector path held as a System.Drawing GraphicsPath; boolean operations go through regions (approximate).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Aurigma.GraphicsMill.AdvancedDrawing
{
    public enum PathPointType
    {
        MoveTo,
        LineTo,
        /// <summary>A cubic Bezier point (control points and end point come as three such points).</summary>
        BezierTo
    }

    public struct PathPoint
    {
        public PathPoint(float x, float y, PathPointType type, bool closesFigure)
        {
            X = x;
            Y = y;
            Type = type;
            ClosesFigure = closesFigure;
        }

        public float X { get; }
        public float Y { get; }
        public PathPointType Type { get; }
        public bool ClosesFigure { get; }
    }

    public class PathPointCollection : System.Collections.ObjectModel.ReadOnlyCollection<PathPoint>
    {
        internal PathPointCollection(IList<PathPoint> points) : base(points)
        {
        }

        public bool Empty() => Count == 0;
    }

    public class Path : IDisposable
    {
        // Region scans are taken at this many steps per unit, so boolean results keep 1/8 unit detail.
        private const float RegionScale = 8;

        public Path()
        {
            GdiPath = new GraphicsPath(FillMode.Winding);
        }

        internal Path(GraphicsPath path)
        {
            GdiPath = path;
        }

        private PointF _current;

        internal GraphicsPath GdiPath { get; private set; }

        public PathPointCollection Points
        {
            get
            {
                if (GdiPath.PointCount == 0)
                    return new PathPointCollection(new PathPoint[0]);
                var points = GdiPath.PathPoints;
                var types = GdiPath.PathTypes;
                var result = new PathPoint[points.Length];
                for (var i = 0; i < points.Length; i++)
                {
                    var kind = types[i] & (byte)System.Drawing.Drawing2D.PathPointType.PathTypeMask;
                    var type = kind == 0 ? PathPointType.MoveTo : kind == 3 ? PathPointType.BezierTo : PathPointType.LineTo;
                    result[i] = new PathPoint(points[i].X, points[i].Y, type, (types[i] & (byte)System.Drawing.Drawing2D.PathPointType.CloseSubpath) != 0);
                }
                return new PathPointCollection(result);
            }
        }

        public void MoveTo(float x, float y)
        {
            GdiPath.StartFigure();
            _current = new PointF(x, y);
        }

        public void LineTo(float x, float y)
        {
            var point = new PointF(x, y);
            GdiPath.AddLine(_current, point);
            _current = point;
        }

        public void CurveTo(float x1, float y1, float x2, float y2, float x3, float y3)
        {
            var end = new PointF(x3, y3);
            GdiPath.AddBezier(_current, new PointF(x1, y1), new PointF(x2, y2), end);
            _current = end;
        }

        public void Close() => GdiPath.CloseFigure();

        public void DrawRectangle(float x, float y, float width, float height) =>
            GdiPath.AddRectangle(new RectangleF(x, y, width, height));

        public void DrawRectangle(RectangleF rectangle) => GdiPath.AddRectangle(rectangle);

        public void DrawPath(Path path) => GdiPath.AddPath(path.GdiPath, false);

        public void ApplyTransform(Matrix matrix)
        {
            if (matrix != null && GdiPath.PointCount > 0)
                GdiPath.Transform(matrix);
        }

        public RectangleF GetBounds() => GdiPath.PointCount == 0 ? RectangleF.Empty : GdiPath.GetBounds();

        public float GetLength()
        {
            if (GdiPath.PointCount == 0)
                return 0;
            using (var flat = (GraphicsPath)GdiPath.Clone())
            {
                flat.Flatten(null, 0.01f);
                var points = flat.PathPoints;
                var types = flat.PathTypes;
                double length = 0;
                var figureStart = points[0];
                for (var i = 1; i < points.Length; i++)
                {
                    if ((types[i] & (byte)System.Drawing.Drawing2D.PathPointType.PathTypeMask) == 0)
                    {
                        figureStart = points[i];
                        continue;
                    }
                    length += Distance(points[i - 1], points[i]);
                    if ((types[i] & (byte)System.Drawing.Drawing2D.PathPointType.CloseSubpath) != 0)
                        length += Distance(points[i], figureStart);
                }
                return (float)length;
            }
        }

        /// <summary>Moves the outline outward (positive offset) or inward (negative offset); curves are flattened first.</summary>
        public void OffsetContour(float offset)
        {
            if (Math.Abs(offset) < 1e-6 || GdiPath.PointCount == 0)
                return;
            var result = new GraphicsPath(FillMode.Winding);
            using (var flat = (GraphicsPath)GdiPath.Clone())
            {
                flat.Flatten(null, 0.05f);
                var points = flat.PathPoints;
                var types = flat.PathTypes;
                var figure = new List<PointF>();
                for (var i = 0; i <= points.Length; i++)
                {
                    if (i == points.Length || (types[i] & (byte)System.Drawing.Drawing2D.PathPointType.PathTypeMask) == 0)
                    {
                        if (figure.Count > 2)
                            result.AddPolygon(OffsetPolygon(figure, offset));
                        figure.Clear();
                    }
                    if (i < points.Length)
                        figure.Add(points[i]);
                }
            }
            GdiPath.Dispose();
            GdiPath = result;
        }

        private static PointF[] OffsetPolygon(List<PointF> polygon, float offset)
        {
            double area = 0;
            for (var i = 0; i < polygon.Count; i++)
            {
                var a = polygon[i];
                var b = polygon[(i + 1) % polygon.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            // Outward normals: left of the edges when the signed area (y down) is positive, right otherwise.
            var sign = area > 0 ? 1 : -1;
            var result = new PointF[polygon.Count];
            for (var i = 0; i < polygon.Count; i++)
            {
                var prev = polygon[(i + polygon.Count - 1) % polygon.Count];
                var point = polygon[i];
                var next = polygon[(i + 1) % polygon.Count];
                var n1 = Normal(prev, point, sign);
                var n2 = Normal(point, next, sign);
                double nx = n1.X + n2.X, ny = n1.Y + n2.Y;
                var length = Math.Sqrt(nx * nx + ny * ny);
                if (length < 1e-9)
                {
                    result[i] = new PointF(point.X + offset * n1.X, point.Y + offset * n1.Y);
                    continue;
                }
                // Miter: the bisector scaled so that both edges move by the offset (limited at sharp corners).
                var cosHalf = Math.Max(0.25, length / 2);
                result[i] = new PointF((float)(point.X + offset * nx / length / cosHalf), (float)(point.Y + offset * ny / length / cosHalf));
            }
            return result;
        }

        private static PointF Normal(PointF from, PointF to, int sign)
        {
            double dx = to.X - from.X, dy = to.Y - from.Y;
            var length = Math.Sqrt(dx * dx + dy * dy);
            return length < 1e-9 ? PointF.Empty : new PointF((float)(sign * dy / length), (float)(-sign * dx / length));
        }

        public static Path Subtract(Path first, Path second) => Combine(first, second, CombineMode.Exclude);

        public static Path Intersect(Path first, Path second) => Combine(first, second, CombineMode.Intersect);

        private static Path Combine(Path first, Path second, CombineMode mode)
        {
            var result = new GraphicsPath(FillMode.Winding);
            if (first.GdiPath.PointCount == 0)
                return new Path(result);
            using (var region = new Region(first.GdiPath))
            using (var scale = new Matrix())
            {
                if (second.GdiPath.PointCount > 0)
                {
                    switch (mode)
                    {
                        case CombineMode.Exclude: region.Exclude(second.GdiPath); break;
                        case CombineMode.Intersect: region.Intersect(second.GdiPath); break;
                        default: region.Union(second.GdiPath); break;
                    }
                }
                else if (mode == CombineMode.Intersect)
                {
                    return new Path(result);
                }
                scale.Scale(RegionScale, RegionScale);
                foreach (var scan in region.GetRegionScans(scale).Where(r => r.Width > 0 && r.Height > 0))
                    result.AddRectangle(new RectangleF(scan.X / RegionScale, scan.Y / RegionScale, scan.Width / RegionScale, scan.Height / RegionScale));
            }
            return new Path(result);
        }

        private static double Distance(PointF a, PointF b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        public void Dispose() => GdiPath.Dispose();
    }
}
