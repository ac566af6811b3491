// Stand-in for the vector-object library: tolerant comparisons of numbers, points, rectangles and colours.
using System.Drawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math
{
    public static class Utils
    {
        public const double DefaultTolerance = 0.0001;

        public static bool EqualsOfFloatNumbers(this float first, float second, float tolerance = (float)DefaultTolerance)
        {
            return System.Math.Abs(first - second) <= tolerance;
        }

        public static bool EqualsOfFloatNumbers(this double first, double second, double tolerance = DefaultTolerance)
        {
            return System.Math.Abs(first - second) <= tolerance;
        }

        public static bool EqualsOfNullableFloats(float? first, float? second, double tolerance = DefaultTolerance)
        {
            if (first == null || second == null)
                return first == null && second == null;
            return EqualsOfFloatNumbers(first.Value, second.Value, tolerance);
        }

        public static bool EqualsOfNullableFloats(double? first, double? second, double tolerance = DefaultTolerance)
        {
            if (first == null || second == null)
                return first == null && second == null;
            return EqualsOfFloatNumbers(first.Value, second.Value, tolerance);
        }

        public static bool EqualsOfPointF(System.Drawing.PointF first, System.Drawing.PointF second, double tolerance = DefaultTolerance)
        {
            return EqualsOfFloatNumbers(first.X, second.X, tolerance) && EqualsOfFloatNumbers(first.Y, second.Y, tolerance);
        }

        public static bool EqualsOfPointF(PointF first, PointF second, double tolerance = DefaultTolerance)
        {
            if (first == null || second == null)
                return ReferenceEquals(first, second);
            return EqualsOfFloatNumbers(first.X, second.X, tolerance) && EqualsOfFloatNumbers(first.Y, second.Y, tolerance);
        }

        public static bool EqualsOfRectangleF(this RectangleF first, RectangleF second, double tolerance = DefaultTolerance)
        {
            return EqualsOfFloatNumbers(first.X, second.X, tolerance) &&
                   EqualsOfFloatNumbers(first.Y, second.Y, tolerance) &&
                   EqualsOfFloatNumbers(first.Width, second.Width, tolerance) &&
                   EqualsOfFloatNumbers(first.Height, second.Height, tolerance);
        }

        /// <summary>Same colour space, channels and alpha (null equals only null).</summary>
        public static bool EqualsOfColor(Color first, Color second)
        {
            if (ReferenceEquals(first, second))
                return true;
            return first != null && second != null && first.Equals(second);
        }

        /// <summary>Brings an angle in degrees into [0, 360).</summary>
        public static double NormalizeAngle(double angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }
    }
}
