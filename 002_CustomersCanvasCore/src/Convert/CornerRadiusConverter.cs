/*
 * Parses a corner radius string into four width/height pairs, in points, for a given rectangle.
 * Convert takes the horizontal values from the text before a slash and the vertical ones from the
 * text after it. With no slash, it uses the whole string for both. GetRadiuses parses each side
 * and expands it to four values, CombineRadiuses pairs them up, and Normalize scales them down so
 * corners that share an edge fit the rectangle. A null string throws, but other malformed input
 * yields null.
 */
using System;
using System.Drawing;
using System.Globalization;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace CustomersCanvas.Core.Convert
{
    public class CornerRadiusConverter
    {
        private enum MeasureKind
        {
            Point,
            Pixel,
            Percent
        }

        /// <summary>
        /// Bounds used for percent values and for the fit check in Normalize; it is set once, by
        /// the constructor.
        /// </summary>
        private RectangleF _rectangle;
        /// <summary>
        /// DPI handed to the pixel-to-point conversion for values given in px.
        /// </summary>
        private float _targetDpi;

        public CornerRadiusConverter(RectangleF rectangle, float targetDpi)
        {
            _rectangle = rectangle;
            _targetDpi = targetDpi;
        }

        public SizeF[] Convert(string radiusString)
        {
            if (radiusString == null)
            {
                throw new ArgumentNullException("radiusString");
            }
            else
            {
                // Only the first two slash-separated parts are read; if either side is empty,
                // GetRadiuses returns null and the whole result is null.
                if (radiusString.Contains("/"))
                {
                    var parts = radiusString.Split('/');
                    return Normalize(CombineRadiuses(GetRadiuses(parts[0], true), GetRadiuses(parts[1], false)));
                }
                else
                {
                    // Without a slash the same text is parsed once per axis, so a percent applies
                    // to width for widths and to height for heights: "10%" on a 200 by 100
                    // rectangle gives 20 by 10 at every corner.
                    return Normalize(CombineRadiuses(GetRadiuses(radiusString, true), GetRadiuses(radiusString, false)));
                }
            }
        }

        /// <summary>
        /// Indices 0 and 1, and 2 and 3, share horizontal edges; 0 and 3, and 1 and 2, share
        /// vertical ones. Each pair whose sum exceeds its edge is divided by the overflow ratio:
        /// with width 100 and widths 80 and 40, the ratio is 1.2, giving 66.67 and 33.33. The array
        /// is changed in place and returned.
        /// </summary>
        private SizeF[] Normalize(SizeF[] radiuses)
        {
            if (radiuses == null)
            {
                return radiuses;
            }

            var r = radiuses;
            var widthRatio1 = (r[0].Width + r[1].Width) / _rectangle.Width;
            var widthRatio2 = (r[2].Width + r[3].Width) / _rectangle.Width;
            var heightRatio1 = (r[0].Height + r[3].Height) / _rectangle.Height;
            var heightRatio2 = (r[1].Height + r[2].Height) / _rectangle.Height;
            if (widthRatio1 > 1f)
            {
                r[0].Width = r[0].Width / widthRatio1;
                r[1].Width = r[1].Width / widthRatio1;
            }

            if (widthRatio2 > 1f)
            {
                r[2].Width = r[2].Width / widthRatio2;
                r[3].Width = r[3].Width / widthRatio2;
            }

            if (heightRatio2 > 1f)
            {
                r[1].Height = r[1].Height / heightRatio2;
                r[2].Height = r[2].Height / heightRatio2;
            }

            if (heightRatio1 > 1f)
            {
                r[3].Height = r[3].Height / heightRatio1;
                r[0].Height = r[0].Height / heightRatio1;
            }


            return radiuses;
        }

        /// <summary>
        /// Returns null if either side is missing or doesn't hold exactly four values; a successful
        /// GetRadiuses always returns four.
        /// </summary>
        private SizeF[] CombineRadiuses(float[] r1, float[] r2)
        {
            if (r1 == null || r1.Length != 4)
            {
                return null;
            }
            if (r2 == null || r2.Length != 4)
            {
                return null;
            }
            return new SizeF[]
            {
                new SizeF(r1[0], r2[0]),
                new SizeF(r1[1], r2[1]),
                new SizeF(r1[2], r2[2]),
                new SizeF(r1[3], r2[3])
            };
        }

        /// <summary>
        /// Splits on spaces and converts each token to points; it returns null for empty text, more
        /// than four tokens, or any token that fails to parse.
        /// </summary>
        private float[] GetRadiuses(string numbers, bool isWidth)
        {
            if (string.IsNullOrEmpty(numbers))
            {
                return null;
            }

            var numberParts = numbers.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (numberParts.Length < 1)
            {
                return null;
            }

            if (numberParts.Length > 4)
            {
                return null;
            }

            var result = new float[numberParts.Length];
            for (int i = 0; i < numberParts.Length; i++)
            {
                Tuple<float, MeasureKind> number;
                if (TryParseNumberPart(numberParts[i], out number))
                {
                    result[i] = ToPoints(number, isWidth);
                }
                else
                {
                    return null;
                }
            }

            // Expands short lists to four values: "10 20" becomes 10,20,10,20 and "10 20 30"
            // becomes 10,20,30,20.
            switch (result.Length)
            {
                case 1: //value to 4 corners
                    return new float[] { result[0], result[0], result[0], result[0] };
                case 2: //value for left-right/topBottom
                    return new float[] { result[0], result[1], result[0], result[1] };
                case 3:
                    return new float[] { result[0], result[1], result[2], result[1] };
                default:
                    return result;
            }
        }

        /// <summary>
        /// A percent is taken of the rectangle's width or height depending on isWidth, e.g. 25% of
        /// width 80 is 20; plain point values pass through unchanged.
        /// </summary>
        private float ToPoints(Tuple<float, MeasureKind> value, bool isWidth)
        {
            switch (value.Item2)
            {
                case MeasureKind.Pixel:
                    return Common.ConvertPixelsToPoints(_targetDpi, value.Item1);
                case MeasureKind.Percent:
                    return ((isWidth) ? _rectangle.Width : _rectangle.Height) * value.Item1 / 100;
            }
            return value.Item1;
        }

        /// <summary>
        /// Checks the "%" suffix first, then a case-insensitive "px", and otherwise treats the
        /// token as points; all use invariant culture, so "1.5" needs a dot. TrimEnd strips every
        /// trailing percent sign, not just one.
        /// </summary>
        private bool TryParseNumberPart(string numberString, out Tuple<float, MeasureKind> result)
        {
            result = null;
            if (numberString.EndsWith("%"))
            {
                float percent;
                if (float.TryParse(numberString.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out percent))
                {
                    result = new Tuple<float, MeasureKind>(percent, MeasureKind.Percent);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (numberString.EndsWith("px", StringComparison.CurrentCultureIgnoreCase))
            {
                float pixels;
                if (float.TryParse(numberString.Substring(0, numberString.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out pixels))
                {
                    result = new Tuple<float, MeasureKind>(pixels, MeasureKind.Pixel);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            float point;
            if (float.TryParse(numberString, NumberStyles.Float, CultureInfo.InvariantCulture, out point))
            {
                result = new Tuple<float, MeasureKind>(point, MeasureKind.Point);
                return true;
            }
            return false;
        }


    }
}
