// Stand-in for the vector-object library: a rectangle given by its centre, size and rotation angle (degrees).
using System.Drawing;
using Newtonsoft.Json;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math
{
    public class RotatedRectangleF
    {
        public RotatedRectangleF()
        {
        }

        public RotatedRectangleF(float centerX, float centerY, float width, float height, float angle)
        {
            CenterX = centerX;
            CenterY = centerY;
            Width = width;
            Height = height;
            Angle = angle;
        }

        public RotatedRectangleF(double centerX, double centerY, double width, double height, double angle)
            : this((float)centerX, (float)centerY, (float)width, (float)height, (float)angle)
        {
        }

        /// <summary>The rectangle turned by angle about its own centre.</summary>
        public RotatedRectangleF(RectangleF rectangle, float angle)
            : this(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2, rectangle.Width, rectangle.Height, angle)
        {
        }

        public RotatedRectangleF(RectangleF rectangle, double angle)
            : this(rectangle, (float)angle)
        {
        }

        public float CenterX { get; set; }

        public float CenterY { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public float Angle { get; set; }

        [JsonIgnore]
        public PointF Center
        {
            get { return new PointF(CenterX, CenterY); }
            set
            {
                CenterX = value.X;
                CenterY = value.Y;
            }
        }

        /// <summary>The top-left corner after rotation.</summary>
        [JsonIgnore]
        public PointF Location
        {
            get { return GetCorners()[0]; }
            set
            {
                var location = Location;
                CenterX += value.X - location.X;
                CenterY += value.Y - location.Y;
            }
        }

        /// <summary>Axis-aligned bounds of the rotated rectangle.</summary>
        [JsonIgnore]
        public RectangleF Bounds
        {
            get { return ToRectangleF(); }
        }

        /// <summary>Corners in the order top-left, top-right, bottom-right, bottom-left (before rotation).</summary>
        public PointF[] GetCorners()
        {
            float hw = Width / 2, hh = Height / 2;
            var corners = new[]
            {
                new PointF(CenterX - hw, CenterY - hh),
                new PointF(CenterX + hw, CenterY - hh),
                new PointF(CenterX + hw, CenterY + hh),
                new PointF(CenterX - hw, CenterY + hh)
            };
            if (Angle != 0)
            {
                foreach (var corner in corners)
                    corner.RotateAt(Angle, CenterX, CenterY);
            }
            return corners;
        }

        public RectangleF ToRectangleF()
        {
            if (Angle == 0)
                return new RectangleF(CenterX - Width / 2, CenterY - Height / 2, Width, Height);

            var corners = GetCorners();
            float minX = corners[0].X, maxX = minX, minY = corners[0].Y, maxY = minY;
            foreach (var c in corners)
            {
                minX = System.Math.Min(minX, c.X);
                maxX = System.Math.Max(maxX, c.X);
                minY = System.Math.Min(minY, c.Y);
                maxY = System.Math.Max(maxY, c.Y);
            }
            return RectangleF.FromLTRB(minX, minY, maxX, maxY);
        }

        /// <summary>Separating-axis test of two rotated rectangles (touching edges count as no overlap).</summary>
        public bool IntersectsWith(RotatedRectangleF other)
        {
            if (other == null)
                return false;

            var a = GetCorners();
            var b = other.GetCorners();
            return !HasSeparatingAxis(a, b) && !HasSeparatingAxis(b, a);
        }

        private static bool HasSeparatingAxis(PointF[] polygon, PointF[] other)
        {
            for (var i = 0; i < 2; i++)
            {
                double axisX = polygon[i + 1].Y - polygon[i].Y;
                double axisY = polygon[i].X - polygon[i + 1].X;
                Project(polygon, axisX, axisY, out var minA, out var maxA);
                Project(other, axisX, axisY, out var minB, out var maxB);
                if (maxA <= minB || maxB <= minA)
                    return true;
            }
            return false;
        }

        private static void Project(PointF[] polygon, double axisX, double axisY, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            foreach (var p in polygon)
            {
                var d = p.X * axisX + p.Y * axisY;
                min = System.Math.Min(min, d);
                max = System.Math.Max(max, d);
            }
        }

        public void Translate(float dx, float dy)
        {
            CenterX += dx;
            CenterY += dy;
        }

        public RotatedRectangleF Clone()
        {
            return new RotatedRectangleF(CenterX, CenterY, Width, Height, Angle);
        }

        public static bool AreEqual(RotatedRectangleF first, RotatedRectangleF second, double tolerance)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null)
                return false;

            return Utils.EqualsOfFloatNumbers(first.CenterX, second.CenterX, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first.CenterY, second.CenterY, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first.Width, second.Width, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first.Height, second.Height, tolerance) &&
                   Utils.EqualsOfFloatNumbers(Utils.NormalizeAngle(first.Angle - second.Angle + 180) - 180, 0, tolerance);
        }

        public override bool Equals(object obj)
        {
            return AreEqual(this, obj as RotatedRectangleF, 0);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = CenterX.GetHashCode();
                hash = (hash * 397) ^ CenterY.GetHashCode();
                hash = (hash * 397) ^ Width.GetHashCode();
                hash = (hash * 397) ^ Height.GetHashCode();
                return (hash * 397) ^ Angle.GetHashCode();
            }
        }
    }
}
