// Stand-in for the imaging library's IDML reader: swatches (Resources/Graphic.xml) as colours, brushes and pens.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Aurigma.GraphicsMill.AdvancedDrawing;
using PointF = System.Drawing.PointF;

namespace Aurigma.GraphicsMill.Codecs.Idml
{
    internal static class IdmlColors
    {
        /// <summary>The brush of a swatch reference ("Color/...", "Tint/...", "Gradient/..."); null for "Swatch/None" or an unknown swatch.</summary>
        public static Brush CreateBrush(IdmlPackage package, string swatch, string tint, XElement item = null)
        {
            var element = package.GetSwatch(swatch);
            if (element == null)
                return null;
            if (element.Name.LocalName == "Gradient")
                return CreateGradient(package, element, item);
            var color = GetColor(package, element, IdmlPackage.ToFloat(tint, -1f));
            return color != null ? new SolidBrush(color) : null;
        }

        public static Pen CreatePen(IdmlPackage package, string swatch, string tint, float width, string endJoin)
        {
            var color = GetColor(package, package.GetSwatch(swatch), IdmlPackage.ToFloat(tint, -1f));
            if (color == null)
                return null;
            var pen = new Pen(color, width);
            if (endJoin == "RoundEndJoin")
                pen.LineJoin = LineJoin.Round;
            else if (endJoin == "BevelEndJoin")
                pen.LineJoin = LineJoin.Bevel;
            return pen;
        }

        /// <summary>Colour as span-style markup: rgb(r,g,b) or cmyk(c,m,y,k,a) (as CmykColor.GetCmykFullColor), components 0-255; a spot colour gives its alternative.</summary>
        public static string ToMarkup(Color color)
        {
            if (color is SpotColor spot)
                color = spot.Ink.AlternativeColor;
            switch (color)
            {
                case CmykColor cmyk:
                    return cmyk.GetCmykFullColor();
                case RgbColor rgb:
                    return string.Format(CultureInfo.InvariantCulture, "rgb({0},{1},{2})", rgb.R, rgb.G, rgb.B);
                default:
                    var converted = (RgbColor)color.Convert(PixelFormat.Format24bppRgb);
                    return string.Format(CultureInfo.InvariantCulture, "rgb({0},{1},{2})", converted.R, converted.G, converted.B);
            }
        }

        /// <param name="tint">Tint in percent, or a negative number for none.</param>
        private static Color GetColor(IdmlPackage package, XElement swatch, float tint)
        {
            if (swatch == null)
                return null;

            switch (swatch.Name.LocalName)
            {
                case "Tint":
                    var baseTint = IdmlPackage.ToFloat((string)swatch.Attribute("TintValue"), -1f);
                    return GetColor(package, package.GetSwatch((string)swatch.Attribute("BaseColor")), tint >= 0 ? tint : baseTint);
                case "Color":
                    break;
                default:
                    return null; // Swatch/None, mixed inks, gradients
            }

            var values = IdmlPackage.ToFloats((string)swatch.Attribute("ColorValue"));
            var space = (string)swatch.Attribute("Space");
            var factor = tint >= 0 && tint < 100 ? tint / 100f : 1f;
            var isSpot = (string)swatch.Attribute("Model") == "Spot";
            var inkFactor = isSpot ? 1f : factor; // a spot colour keeps its full ink as alternative and carries the tint
            Color color;
            switch (space)
            {
                case "CMYK" when values.Length >= 4:
                    color = new CmykColor(Percent(values[0] * inkFactor), Percent(values[1] * inkFactor), Percent(values[2] * inkFactor), Percent(values[3] * inkFactor));
                    break;
                case "RGB" when values.Length >= 3:
                    color = new RgbColor(Lighten(values[0], inkFactor), Lighten(values[1], inkFactor), Lighten(values[2], inkFactor));
                    break;
                case "LAB" when values.Length >= 3:
                    var rgb = Psd.PsdColors.LabToRgb(values[0], values[1], values[2]);
                    color = new RgbColor(Lighten(rgb[0], inkFactor), Lighten(rgb[1], inkFactor), Lighten(rgb[2], inkFactor));
                    break;
                default:
                    return null;
            }

            if (isSpot)
            {
                var name = (string)swatch.Attribute("Name") ?? ((string)swatch.Attribute("Self")).Substring(6);
                return new SpotColor(new Ink(name, color), ToByte(255 * factor));
            }
            return color;
        }

        /// <summary>
        /// A gradient swatch as a linear gradient between its first and last stops, laid along the item's gradient
        /// start, angle and length (a radial gradient is approximated the same way).
        /// </summary>
        private static Brush CreateGradient(IdmlPackage package, XElement gradient, XElement item)
        {
            var stops = gradient.Elements("GradientStop")
                .Select(s => GetColor(package, package.GetSwatch((string)s.Attribute("StopColor")), -1f))
                .Where(c => c != null)
                .ToList();
            if (stops.Count == 0)
                return null;

            var start = IdmlPackage.ToFloats((string)item?.Attribute("GradientFillStart"));
            var startPoint = start.Length >= 2 ? new PointF(start[0], start[1]) : PointF.Empty;
            var length = IdmlPackage.ToFloat((string)item?.Attribute("GradientFillLength"), 100f);
            var angle = IdmlPackage.ToFloat((string)item?.Attribute("GradientFillAngle"), 0f) * Math.PI / 180;
            var endPoint = new PointF(startPoint.X + (float)(length * Math.Cos(angle)), startPoint.Y - (float)(length * Math.Sin(angle)));
            return new GradientBrush(stops[0], stops[stops.Count - 1], startPoint, endPoint);
        }

        private static byte Percent(float value) => ToByte(value * 2.55f);

        private static byte Lighten(float value, float factor) => ToByte(255 - (255 - value) * factor);

        private static byte ToByte(float value) => (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
    }
}
