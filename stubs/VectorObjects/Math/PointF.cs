// Stand-in for the vector-object library: a mutable point with rotation helpers.
using System;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math
{
    public class PointF
    {
        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public PointF(double x, double y)
            : this((float)x, (float)y)
        {
        }

        public PointF(System.Drawing.PointF point)
            : this(point.X, point.Y)
        {
        }

        public float X { get; set; }

        public float Y { get; set; }

        /// <summary>Rotates the point about the origin by an angle in degrees (clockwise in a y-down system).</summary>
        public void Rotate(double angle)
        {
            RotateAt(angle, 0, 0);
        }

        public void RotateAt(double angle, PointF center)
        {
            RotateAt(angle, center.X, center.Y);
        }

        public void RotateAt(double angle, System.Drawing.PointF center)
        {
            RotateAt(angle, center.X, center.Y);
        }

        public void RotateAt(double angle, float centerX, float centerY)
        {
            var radians = angle * System.Math.PI / 180;
            var cos = System.Math.Cos(radians);
            var sin = System.Math.Sin(radians);
            double dx = X - centerX, dy = Y - centerY;
            X = (float)(centerX + dx * cos - dy * sin);
            Y = (float)(centerY + dx * sin + dy * cos);
        }

        public void Translate(float dx, float dy)
        {
            X += dx;
            Y += dy;
        }

        public PointF Clone()
        {
            return new PointF(X, Y);
        }

        public System.Drawing.PointF ToPointF()
        {
            return new System.Drawing.PointF(X, Y);
        }

        public override bool Equals(object obj)
        {
            var other = obj as PointF;
            return other != null && X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (X.GetHashCode() * 397) ^ Y.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", X, Y);
        }
    }

    public class Point
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public System.Drawing.Point ToPoint()
        {
            return new System.Drawing.Point(X, Y);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Point;
            return other != null && X == other.X && Y == other.Y;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (X * 397) ^ Y;
            }
        }
    }
}
