// Stand-in for the vector-object library: a vector path of move/line/quadratic/cubic segments with SVG path strings.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math
{
    public enum PathSegmentType
    {
        MoveTo,
        LineTo,
        QuadraticTo,
        CubicTo,
        Close
    }

    public class PathSegment
    {
        public PathSegment(PathSegmentType type, params PointF[] points)
        {
            Type = type;
            Points = points;
        }

        public PathSegmentType Type { get; }

        /// <summary>Control points followed by the end point; empty for Close.</summary>
        public PointF[] Points { get; }

        public PointF EndPoint
        {
            get { return Points.Length > 0 ? Points[Points.Length - 1] : null; }
        }
    }

    public class Path : ICloneable
    {
        private const double Kappa = 0.5522847498;
        private static readonly Regex _svgTokens = new Regex(@"[MmLlHhVvCcSsQqTtAaZz]|[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?", RegexOptions.Compiled);

        private readonly List<PathSegment> _segments = new List<PathSegment>();

        public IReadOnlyList<PathSegment> Segments
        {
            get { return _segments; }
        }

        public bool IsEmpty
        {
            get { return _segments.Count == 0; }
        }

        public void MoveTo(float x, float y)
        {
            _segments.Add(new PathSegment(PathSegmentType.MoveTo, new PointF(x, y)));
        }

        public void LineTo(float x, float y)
        {
            _segments.Add(new PathSegment(PathSegmentType.LineTo, new PointF(x, y)));
        }

        public void QuadraticTo(float controlX, float controlY, float x, float y)
        {
            _segments.Add(new PathSegment(PathSegmentType.QuadraticTo, new PointF(controlX, controlY), new PointF(x, y)));
        }

        public void CubicTo(float control1X, float control1Y, float control2X, float control2Y, float x, float y)
        {
            _segments.Add(new PathSegment(PathSegmentType.CubicTo, new PointF(control1X, control1Y),
                new PointF(control2X, control2Y), new PointF(x, y)));
        }

        public void Close()
        {
            _segments.Add(new PathSegment(PathSegmentType.Close));
        }

        public PointF GetFirstPoint()
        {
            var first = _segments.FirstOrDefault(s => s.Points.Length > 0);
            return first == null ? new PointF() : first.EndPoint.Clone();
        }

        private IEnumerable<PointF> AllPoints
        {
            get { return _segments.SelectMany(s => s.Points); }
        }

        /// <summary>Exact bounds of the drawn outline (curve extrema included, control points excluded).</summary>
        public RectangleF GetBounds()
        {
            if (IsEmpty)
                return RectangleF.Empty;

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            Action<double, double> add = (x, y) =>
            {
                minX = System.Math.Min(minX, x);
                maxX = System.Math.Max(maxX, x);
                minY = System.Math.Min(minY, y);
                maxY = System.Math.Max(maxY, y);
            };

            PointF current = null;
            foreach (var segment in _segments)
            {
                var p = segment.Points;
                switch (segment.Type)
                {
                    case PathSegmentType.MoveTo:
                    case PathSegmentType.LineTo:
                        add(p[0].X, p[0].Y);
                        break;
                    case PathSegmentType.QuadraticTo:
                    case PathSegmentType.CubicTo:
                        var start = current ?? p[0];
                        var curve = segment.Type == PathSegmentType.QuadraticTo
                            ? ElevateQuadratic(start, p[0], p[1])
                            : new[] { start, p[0], p[1], p[2] };
                        add(curve[3].X, curve[3].Y);
                        foreach (var t in CubicExtrema(curve[0].X, curve[1].X, curve[2].X, curve[3].X)
                                     .Concat(CubicExtrema(curve[0].Y, curve[1].Y, curve[2].Y, curve[3].Y)))
                        {
                            add(CubicAt(curve[0].X, curve[1].X, curve[2].X, curve[3].X, t),
                                CubicAt(curve[0].Y, curve[1].Y, curve[2].Y, curve[3].Y, t));
                        }
                        break;
                }
                if (segment.Points.Length > 0)
                    current = segment.EndPoint;
            }

            if (minX > maxX)
                return RectangleF.Empty;
            return RectangleF.FromLTRB((float)minX, (float)minY, (float)maxX, (float)maxY);
        }

        private static PointF[] ElevateQuadratic(PointF start, PointF control, PointF end)
        {
            return new[]
            {
                start,
                new PointF(start.X + 2f / 3 * (control.X - start.X), start.Y + 2f / 3 * (control.Y - start.Y)),
                new PointF(end.X + 2f / 3 * (control.X - end.X), end.Y + 2f / 3 * (control.Y - end.Y)),
                end
            };
        }

        private static double CubicAt(double p0, double p1, double p2, double p3, double t)
        {
            var u = 1 - t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }

        private static IEnumerable<double> CubicExtrema(double p0, double p1, double p2, double p3)
        {
            // Roots of the derivative a*t^2 + b*t + c in (0, 1).
            var a = 3 * (-p0 + 3 * p1 - 3 * p2 + p3);
            var b = 6 * (p0 - 2 * p1 + p2);
            var c = 3 * (p1 - p0);
            var roots = new List<double>();
            if (System.Math.Abs(a) < 1e-12)
            {
                if (System.Math.Abs(b) > 1e-12)
                    roots.Add(-c / b);
            }
            else
            {
                var d = b * b - 4 * a * c;
                if (d >= 0)
                {
                    var sq = System.Math.Sqrt(d);
                    roots.Add((-b + sq) / (2 * a));
                    roots.Add((-b - sq) / (2 * a));
                }
            }
            return roots.Where(t => t > 0 && t < 1);
        }

        public void Translate(float dx, float dy)
        {
            foreach (var point in AllPoints)
                point.Translate(dx, dy);
        }

        public void Scale(float scaleX, float scaleY)
        {
            foreach (var point in AllPoints)
            {
                point.X *= scaleX;
                point.Y *= scaleY;
            }
        }

        public void Scale(double scaleX, double scaleY)
        {
            Scale((float)scaleX, (float)scaleY);
        }

        public void RotateAt(double angle, PointF center)
        {
            foreach (var point in AllPoints)
                point.RotateAt(angle, center);
        }

        public void RotateAt(double angle, System.Drawing.PointF center)
        {
            foreach (var point in AllPoints)
                point.RotateAt(angle, center);
        }

        public void ApplyTransform(Matrix matrix)
        {
            var points = AllPoints.ToArray();
            if (points.Length == 0)
                return;
            var gdiPoints = points.Select(p => p.ToPointF()).ToArray();
            matrix.TransformPoints(gdiPoints);
            for (var i = 0; i < points.Length; i++)
            {
                points[i].X = gdiPoints[i].X;
                points[i].Y = gdiPoints[i].Y;
            }
        }

        /// <summary>The path as the imaging library's drawing path (quadratic segments become cubic ones).</summary>
        public AdvancedDrawing.Path ToAdvancedPath()
        {
            var result = new AdvancedDrawing.Path();
            PointF current = null;
            foreach (var segment in _segments)
            {
                var p = segment.Points;
                switch (segment.Type)
                {
                    case PathSegmentType.MoveTo:
                        result.MoveTo(p[0].X, p[0].Y);
                        break;
                    case PathSegmentType.LineTo:
                        result.LineTo(p[0].X, p[0].Y);
                        break;
                    case PathSegmentType.QuadraticTo:
                        var c = ElevateQuadratic(current ?? p[0], p[0], p[1]);
                        result.CurveTo(c[1].X, c[1].Y, c[2].X, c[2].Y, c[3].X, c[3].Y);
                        break;
                    case PathSegmentType.CubicTo:
                        result.CurveTo(p[0].X, p[0].Y, p[1].X, p[1].Y, p[2].X, p[2].Y);
                        break;
                    case PathSegmentType.Close:
                        result.Close();
                        break;
                }
                if (p.Length > 0)
                    current = segment.EndPoint;
            }
            return result;
        }

        /// <summary>A path from the imaging library's drawing path; null gives null.</summary>
        public static Path FromAdvancedPath(AdvancedDrawing.Path advancedPath)
        {
            if (advancedPath == null)
                return null;

            var result = new Path();
            var points = advancedPath.Points;
            for (var i = 0; i < points.Count; i++)
            {
                var point = points[i];
                switch (point.Type)
                {
                    case AdvancedDrawing.PathPointType.MoveTo:
                        result.MoveTo(point.X, point.Y);
                        break;
                    case AdvancedDrawing.PathPointType.LineTo:
                        result.LineTo(point.X, point.Y);
                        break;
                    case AdvancedDrawing.PathPointType.BezierTo:
                        if (i + 2 >= points.Count)
                        {
                            result.LineTo(points[points.Count - 1].X, points[points.Count - 1].Y);
                            point = points[points.Count - 1];
                            i = points.Count - 1;
                            break;
                        }
                        result.CubicTo(point.X, point.Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
                        i += 2;
                        point = points[i];
                        break;
                }
                if (point.ClosesFigure)
                    result.Close();
            }
            return result;
        }

        public GraphicsPath ToGraphicsPath()
        {
            var result = new GraphicsPath(FillMode.Winding);
            PointF current = null;
            foreach (var segment in _segments)
            {
                var p = segment.Points;
                switch (segment.Type)
                {
                    case PathSegmentType.MoveTo:
                        result.StartFigure();
                        break;
                    case PathSegmentType.LineTo:
                        result.AddLine((current ?? p[0]).ToPointF(), p[0].ToPointF());
                        break;
                    case PathSegmentType.QuadraticTo:
                        var c = ElevateQuadratic(current ?? p[0], p[0], p[1]);
                        result.AddBezier(c[0].ToPointF(), c[1].ToPointF(), c[2].ToPointF(), c[3].ToPointF());
                        break;
                    case PathSegmentType.CubicTo:
                        result.AddBezier((current ?? p[0]).ToPointF(), p[0].ToPointF(), p[1].ToPointF(), p[2].ToPointF());
                        break;
                    case PathSegmentType.Close:
                        result.CloseFigure();
                        break;
                }
                if (p.Length > 0)
                    current = segment.EndPoint;
            }
            return result;
        }

        public object Clone()
        {
            var result = new Path();
            foreach (var segment in _segments)
                result._segments.Add(new PathSegment(segment.Type, segment.Points.Select(p => p.Clone()).ToArray()));
            return result;
        }

        public bool Equals(Path other, double tolerance)
        {
            if (other == null || other._segments.Count != _segments.Count)
                return false;

            for (var i = 0; i < _segments.Count; i++)
            {
                var a = _segments[i];
                var b = other._segments[i];
                if (a.Type != b.Type || a.Points.Length != b.Points.Length)
                    return false;
                for (var j = 0; j < a.Points.Length; j++)
                {
                    if (!Utils.EqualsOfPointF(a.Points[j], b.Points[j], tolerance))
                        return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Path, 0);
        }

        public override int GetHashCode()
        {
            return ToSvgString().GetHashCode();
        }

        public override string ToString()
        {
            return ToSvgString();
        }

        public string ToSvgString()
        {
            var sb = new StringBuilder();
            foreach (var segment in _segments)
            {
                if (sb.Length > 0)
                    sb.Append(' ');
                switch (segment.Type)
                {
                    case PathSegmentType.MoveTo: sb.Append('M'); break;
                    case PathSegmentType.LineTo: sb.Append('L'); break;
                    case PathSegmentType.QuadraticTo: sb.Append('Q'); break;
                    case PathSegmentType.CubicTo: sb.Append('C'); break;
                    case PathSegmentType.Close: sb.Append('Z'); break;
                }
                foreach (var point in segment.Points)
                {
                    sb.Append(' ').Append(point.X.ToString("R", CultureInfo.InvariantCulture))
                      .Append(' ').Append(point.Y.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        /// <summary>Parses SVG path data (all commands, absolute and relative; arcs become cubic curves).</summary>
        public static Path FromSvgString(string svg)
        {
            var path = new Path();
            if (string.IsNullOrWhiteSpace(svg))
                return path;

            var tokens = _svgTokens.Matches(svg).Cast<Match>().Select(m => m.Value).ToList();
            var index = 0;
            char command = ' ';
            double x = 0, y = 0, startX = 0, startY = 0;
            double lastControlX = 0, lastControlY = 0;
            char previous = ' ';

            Func<bool> hasNumber = () => index < tokens.Count && !char.IsLetter(tokens[index][0]);
            Func<double> next = () =>
            {
                if (!hasNumber())
                    throw new FormatException("Invalid SVG path data: " + svg);
                return double.Parse(tokens[index++], NumberStyles.Float, CultureInfo.InvariantCulture);
            };
            Func<bool> nextFlag = () =>
            {
                // Arc flags may be written without separators, e.g. "a1 1 0 011 1".
                var token = tokens[index];
                if (token.Length > 1 && (token[0] == '0' || token[0] == '1'))
                {
                    tokens[index] = token.Substring(1);
                    return token[0] == '1';
                }
                return next() != 0;
            };

            while (index < tokens.Count)
            {
                if (char.IsLetter(tokens[index][0]))
                    command = tokens[index++][0];
                else if (command == ' ')
                    throw new FormatException("Invalid SVG path data: " + svg);

                var relative = char.IsLower(command);
                double ox = relative ? x : 0, oy = relative ? y : 0;
                switch (char.ToUpperInvariant(command))
                {
                    case 'M':
                        x = ox + next();
                        y = oy + next();
                        path.MoveTo((float)x, (float)y);
                        startX = x;
                        startY = y;
                        // Following pairs are implicit line-tos.
                        command = relative ? 'l' : 'L';
                        break;
                    case 'L':
                        x = ox + next();
                        y = oy + next();
                        path.LineTo((float)x, (float)y);
                        break;
                    case 'H':
                        x = ox + next();
                        path.LineTo((float)x, (float)y);
                        break;
                    case 'V':
                        y = (relative ? y : 0) + next();
                        path.LineTo((float)x, (float)y);
                        break;
                    case 'C':
                    {
                        double x1 = ox + next(), y1 = oy + next(), x2 = ox + next(), y2 = oy + next();
                        x = ox + next();
                        y = oy + next();
                        path.CubicTo((float)x1, (float)y1, (float)x2, (float)y2, (float)x, (float)y);
                        lastControlX = x2;
                        lastControlY = y2;
                        break;
                    }
                    case 'S':
                    {
                        var smooth = "CcSs".IndexOf(previous) >= 0;
                        double x1 = smooth ? 2 * x - lastControlX : x, y1 = smooth ? 2 * y - lastControlY : y;
                        double x2 = ox + next(), y2 = oy + next();
                        x = ox + next();
                        y = oy + next();
                        path.CubicTo((float)x1, (float)y1, (float)x2, (float)y2, (float)x, (float)y);
                        lastControlX = x2;
                        lastControlY = y2;
                        break;
                    }
                    case 'Q':
                    {
                        double x1 = ox + next(), y1 = oy + next();
                        x = ox + next();
                        y = oy + next();
                        path.QuadraticTo((float)x1, (float)y1, (float)x, (float)y);
                        lastControlX = x1;
                        lastControlY = y1;
                        break;
                    }
                    case 'T':
                    {
                        var smooth = "QqTt".IndexOf(previous) >= 0;
                        double x1 = smooth ? 2 * x - lastControlX : x, y1 = smooth ? 2 * y - lastControlY : y;
                        x = ox + next();
                        y = oy + next();
                        path.QuadraticTo((float)x1, (float)y1, (float)x, (float)y);
                        lastControlX = x1;
                        lastControlY = y1;
                        break;
                    }
                    case 'A':
                    {
                        double rx = next(), ry = next(), rotation = next();
                        var largeArc = nextFlag();
                        var sweep = nextFlag();
                        double ex = ox + next(), ey = oy + next();
                        AddArc(path, x, y, rx, ry, rotation, largeArc, sweep, ex, ey);
                        x = ex;
                        y = ey;
                        break;
                    }
                    case 'Z':
                        path.Close();
                        x = startX;
                        y = startY;
                        break;
                    default:
                        throw new FormatException("Unsupported SVG path command: " + command);
                }
                previous = command;
                if (char.ToUpperInvariant(command) == 'Z' && hasNumber())
                    throw new FormatException("Invalid SVG path data: " + svg);
            }
            return path;
        }

        private static void AddArc(Path path, double x1, double y1, double rx, double ry, double rotationDegrees,
            bool largeArc, bool sweep, double x2, double y2)
        {
            if (rx == 0 || ry == 0 || (x1 == x2 && y1 == y2))
            {
                path.LineTo((float)x2, (float)y2);
                return;
            }

            // Endpoint to centre parameterisation (SVG implementation notes, F.6.5).
            rx = System.Math.Abs(rx);
            ry = System.Math.Abs(ry);
            var phi = rotationDegrees * System.Math.PI / 180;
            double cos = System.Math.Cos(phi), sin = System.Math.Sin(phi);
            double dx = (x1 - x2) / 2, dy = (y1 - y2) / 2;
            double x1p = cos * dx + sin * dy, y1p = -sin * dx + cos * dy;
            var lambda = x1p * x1p / (rx * rx) + y1p * y1p / (ry * ry);
            if (lambda > 1)
            {
                rx *= System.Math.Sqrt(lambda);
                ry *= System.Math.Sqrt(lambda);
            }
            var num = rx * rx * ry * ry - rx * rx * y1p * y1p - ry * ry * x1p * x1p;
            var den = rx * rx * y1p * y1p + ry * ry * x1p * x1p;
            var coef = System.Math.Sqrt(System.Math.Max(0, num / den)) * (largeArc == sweep ? -1 : 1);
            double cxp = coef * rx * y1p / ry, cyp = -coef * ry * x1p / rx;
            double cx = cos * cxp - sin * cyp + (x1 + x2) / 2, cy = sin * cxp + cos * cyp + (y1 + y2) / 2;
            var theta1 = System.Math.Atan2((y1p - cyp) / ry, (x1p - cxp) / rx);
            var delta = System.Math.Atan2((-y1p - cyp) / ry, (-x1p - cxp) / rx) - theta1;
            if (sweep && delta < 0)
                delta += 2 * System.Math.PI;
            else if (!sweep && delta > 0)
                delta -= 2 * System.Math.PI;

            var count = (int)System.Math.Ceiling(System.Math.Abs(delta) / (System.Math.PI / 2));
            var step = delta / count;
            var alpha = 4.0 / 3 * System.Math.Tan(step / 4);
            for (var i = 0; i < count; i++)
            {
                double t1 = theta1 + i * step, t2 = t1 + step;
                double c1 = System.Math.Cos(t1), s1 = System.Math.Sin(t1), c2 = System.Math.Cos(t2), s2 = System.Math.Sin(t2);
                Func<double, double, System.Drawing.PointF> map = (ux, uy) => new System.Drawing.PointF(
                    (float)(cx + cos * rx * ux - sin * ry * uy), (float)(cy + sin * rx * ux + cos * ry * uy));
                var p1 = map(c1 - alpha * s1, s1 + alpha * c1);
                var p2 = map(c2 + alpha * s2, s2 - alpha * c2);
                var p3 = map(c2, s2);
                path.CubicTo(p1.X, p1.Y, p2.X, p2.Y, p3.X, p3.Y);
            }
        }

        public static Path CreateRectanglePath(RectangleF rectangle)
        {
            return CreateRectanglePath(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        public static Path CreateRectanglePath(float x, float y, float width, float height)
        {
            var path = new Path();
            path.MoveTo(x, y);
            path.LineTo(x + width, y);
            path.LineTo(x + width, y + height);
            path.LineTo(x, y + height);
            path.Close();
            return path;
        }

        public static Path CreateEllipsePath(RectangleF rectangle)
        {
            var path = new Path();
            float rx = rectangle.Width / 2, ry = rectangle.Height / 2;
            float cx = rectangle.X + rx, cy = rectangle.Y + ry;
            float kx = (float)(rx * Kappa), ky = (float)(ry * Kappa);
            path.MoveTo(cx + rx, cy);
            path.CubicTo(cx + rx, cy + ky, cx + kx, cy + ry, cx, cy + ry);
            path.CubicTo(cx - kx, cy + ry, cx - rx, cy + ky, cx - rx, cy);
            path.CubicTo(cx - rx, cy - ky, cx - kx, cy - ry, cx, cy - ry);
            path.CubicTo(cx + kx, cy - ry, cx + rx, cy - ky, cx + rx, cy);
            path.Close();
            return path;
        }

        /// <summary>Rounded rectangle; radiuses are the corner radii (x, y) from the top-left corner clockwise.
        /// Fewer than four values repeat the last one; each radius is clipped to half the side.</summary>
        public static Path CreateRoundedRectanglePath(RectangleF rectangle, SizeF[] radiuses)
        {
            if (radiuses == null || radiuses.Length == 0 || radiuses.All(r => r.IsEmpty))
                return CreateRectanglePath(rectangle);

            var r = Enumerable.Range(0, 4)
                .Select(i => radiuses[System.Math.Min(i, radiuses.Length - 1)])
                .Select(s => new SizeF(System.Math.Min(System.Math.Abs(s.Width), rectangle.Width / 2),
                    System.Math.Min(System.Math.Abs(s.Height), rectangle.Height / 2)))
                .ToArray();
            float left = rectangle.Left, top = rectangle.Top, right = rectangle.Right, bottom = rectangle.Bottom;
            float k = (float)Kappa;

            var path = new Path();
            path.MoveTo(left + r[0].Width, top);
            path.LineTo(right - r[1].Width, top);
            if (!r[1].IsEmpty)
                path.CubicTo(right - r[1].Width * (1 - k), top, right, top + r[1].Height * (1 - k), right, top + r[1].Height);
            path.LineTo(right, bottom - r[2].Height);
            if (!r[2].IsEmpty)
                path.CubicTo(right, bottom - r[2].Height * (1 - k), right - r[2].Width * (1 - k), bottom, right - r[2].Width, bottom);
            path.LineTo(left + r[3].Width, bottom);
            if (!r[3].IsEmpty)
                path.CubicTo(left + r[3].Width * (1 - k), bottom, left, bottom - r[3].Height * (1 - k), left, bottom - r[3].Height);
            path.LineTo(left, top + r[0].Height);
            if (!r[0].IsEmpty)
                path.CubicTo(left, top + r[0].Height * (1 - k), left + r[0].Width * (1 - k), top, left + r[0].Width, top);
            path.Close();
            return path;
        }
    }
}
