// Stand-in for the imaging library: a 3x3 projective matrix (row vectors: [x y 1] * M).
using System;
using System.Drawing;

namespace Aurigma.GraphicsMill.Transforms
{
    public class Matrix
    {
        public Matrix()
        {
            Elements = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        }

        /// <summary>The nine elements by rows: m11 m12 m13, m21 m22 m23, m31 (dx) m32 (dy) m33; changeable in place.</summary>
        public float[] Elements { get; }

        /// <summary>Rotates about the origin by an angle in degrees (appended).</summary>
        public void Rotate(float angle)
        {
            var radians = angle * Math.PI / 180;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            var e = Elements;
            for (var row = 0; row < 3; row++)
            {
                float a = e[row * 3], b = e[row * 3 + 1];
                e[row * 3] = a * cos - b * sin;
                e[row * 3 + 1] = a * sin + b * cos;
            }
        }

        internal PointF Map(PointF point)
        {
            var e = Elements;
            var w = point.X * e[2] + point.Y * e[5] + e[8];
            if (Math.Abs(w) < 1e-12)
                w = 1;
            return new PointF((point.X * e[0] + point.Y * e[3] + e[6]) / w, (point.X * e[1] + point.Y * e[4] + e[7]) / w);
        }

        /// <summary>The affine part, as a System.Drawing matrix.</summary>
        public System.Drawing.Drawing2D.Matrix ToGdiPlusMatrix()
        {
            var e = Elements;
            var w = Math.Abs(e[8]) < 1e-12 ? 1 : e[8];
            return new System.Drawing.Drawing2D.Matrix(e[0] / w, e[1] / w, e[3] / w, e[4] / w, e[6] / w, e[7] / w);
        }

        /// <summary>The matrix that maps the four source points onto the four destination points.</summary>
        public static Matrix CreateFromProjectivePoints(PointF[] source, PointF[] destination)
        {
            if (source == null || destination == null || source.Length != 4 || destination.Length != 4)
                throw new ArgumentException("Four source and four destination points are needed.");

            // Solve for h (8 unknowns, m33 = 1): x' = (h0 x + h1 y + h2) / (h6 x + h7 y + 1), y' = (h3 x + h4 y + h5) / (...).
            var a = new double[8, 9];
            for (var i = 0; i < 4; i++)
            {
                double x = source[i].X, y = source[i].Y, u = destination[i].X, v = destination[i].Y;
                var r = 2 * i;
                a[r, 0] = x; a[r, 1] = y; a[r, 2] = 1; a[r, 6] = -u * x; a[r, 7] = -u * y; a[r, 8] = u;
                a[r + 1, 3] = x; a[r + 1, 4] = y; a[r + 1, 5] = 1; a[r + 1, 6] = -v * x; a[r + 1, 7] = -v * y; a[r + 1, 8] = v;
            }
            for (var col = 0; col < 8; col++)
            {
                var pivot = col;
                for (var row = col + 1; row < 8; row++)
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                        pivot = row;
                if (Math.Abs(a[pivot, col]) < 1e-12)
                    throw new ArgumentException("The points do not define a projective transform.");
                for (var k = 0; k < 9; k++)
                {
                    var t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
                }
                for (var row = 0; row < 8; row++)
                {
                    if (row == col)
                        continue;
                    var factor = a[row, col] / a[col, col];
                    for (var k = col; k < 9; k++)
                        a[row, k] -= factor * a[col, k];
                }
            }
            var h = new double[8];
            for (var i = 0; i < 8; i++)
                h[i] = a[i, 8] / a[i, i];

            var result = new Matrix();
            var e = result.Elements;
            e[0] = (float)h[0]; e[3] = (float)h[1]; e[6] = (float)h[2];
            e[1] = (float)h[3]; e[4] = (float)h[4]; e[7] = (float)h[5];
            e[2] = (float)h[6]; e[5] = (float)h[7]; e[8] = 1;
            return result;
        }
    }
}
