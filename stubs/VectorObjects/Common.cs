// Stand-in for the vector-object library: unit conversions, hashes, image file helpers, web colour strings, XML escaping and rich-text span styles.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Aurigma.GraphicsMill.Codecs;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public static class Common
    {
        private const string Number = @"\s*[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?\s*";
        private const string Percent = @"\s*[-+]?(?:\d+\.?\d*|\.\d+)\s*%\s*";
        private const string Fallback = @"(?:,\s*(?<fallback>(?:#[0-9a-fA-F]+|rgba?\([^)]*\)|[a-zA-Z]+))\s*)?";

        /// <summary>device-cmyk(c, m, y, k[, a][, fallback]) with channels 0..255 as sent to the device, alpha 0..1.</summary>
        public static readonly Regex HtmlDeviceCMYK = new Regex(
            @"^\s*device-cmyk\((?<c>" + Number + "),(?<m>" + Number + "),(?<y>" + Number + "),(?<k>" + Number + ")(?:,(?<a>" + Number + "))?" + Fallback + @"\)\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>cmyk(c%, m%, y%, k%[, a][, fallback]) with channels in percent, alpha 0..1 or percent.</summary>
        public static readonly Regex HtmlPercentCMYK = new Regex(
            @"^\s*cmyka?\((?<c>" + Percent + "),(?<m>" + Percent + "),(?<y>" + Percent + "),(?<k>" + Percent + ")(?:,(?<a>" + Percent + "|" + Number + "))?" + Fallback + @"\)\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>cmyk(c, m, y, k[, a][, fallback]) with channels and alpha as fractions 0..1.</summary>
        public static readonly Regex HtmlRelativeCMYK = new Regex(
            @"^\s*cmyka?\((?<c>" + Number + "),(?<m>" + Number + "),(?<y>" + Number + "),(?<k>" + Number + ")(?:,(?<a>" + Number + "))?" + Fallback + @"\)\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly Regex _htmlRgb = new Regex(
            @"^\s*rgba?\((?<r>" + Number + "),(?<g>" + Number + "),(?<b>" + Number + ")(?:,(?<a>" + Number + "))?" + @"\)\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly Regex _gmXmlColor = new Regex(
            @"^\s*(?<space>rgba?|cmyka?|gray|grayscale)\((?<values>[^)]*)\)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly Regex _spanTag = new Regex(@"<span\b(?<attributes>[^>]*?)(?<close>/?)>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex _styleAttribute = new Regex(@"\sstyle\s*=\s*(?<q>[""'])(?<value>.*?)\k<q>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _entity = new Regex(@"&(?:(?<name>lt|gt|amp|quot|apos)|#(?<dec>\d+)|#[xX](?<hex>[0-9a-fA-F]+));", RegexOptions.Compiled);

        #region Units

        public static float ConvertPixelsToPoints(float dpi, float pixels)
        {
            return pixels * 72f / dpi;
        }

        public static RectangleF ConvertPixelsToPoints(float dpi, RectangleF rectangle)
        {
            return new RectangleF(ConvertPixelsToPoints(dpi, rectangle.X), ConvertPixelsToPoints(dpi, rectangle.Y),
                ConvertPixelsToPoints(dpi, rectangle.Width), ConvertPixelsToPoints(dpi, rectangle.Height));
        }

        /// <summary>Points (1/72 inch) to whole pixels at the given resolution, rounded to the nearest.</summary>
        public static int ConvertPointsToPixels(float dpi, float points)
        {
            return (int)System.Math.Round(points * dpi / 72f);
        }

        #endregion

        #region Hashes

        public static string CalculateMD5(this byte[] data)
        {
            using (var md5 = MD5.Create())
                return ToHex(md5.ComputeHash(data));
        }

        /// <summary>MD5 of the rest of the stream; a seekable stream is put back where it was.</summary>
        public static string CalculateMD5(Stream stream)
        {
            var position = stream.CanSeek ? stream.Position : -1;
            using (var md5 = MD5.Create())
            {
                var result = ToHex(md5.ComputeHash(stream));
                if (position >= 0)
                    stream.Position = position;
                return result;
            }
        }

        public static string CalculateMD5(string text)
        {
            return CalculateMD5(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        private static string ToHex(byte[] hash)
        {
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        #endregion

        #region Image files

        /// <summary>File extension (no dot) for a file format.</summary>
        public static string GetImageExtension(FileFormat fileFormat)
        {
            switch (fileFormat)
            {
                case FileFormat.Jpeg:
                    return "jpg";
                case FileFormat.Png:
                    return "png";
                case FileFormat.Tiff:
                    return "tif";
                case FileFormat.Pdf:
                    return "pdf";
                case FileFormat.Psd:
                    return "psd";
                case FileFormat.Svg:
                    return "svg";
                case FileFormat.Idml:
                    return "idml";
                case FileFormat.Gmp:
                    return "png";
                default:
                    return fileFormat.ToString().ToLowerInvariant();
            }
        }

        /// <summary>File extension (no dot) of the image in the stream; the stream is put back where it was.</summary>
        public static string GetImageExtension(Stream stream)
        {
            var position = stream.Position;
            try
            {
                return GetImageExtension(ImageReader.RecognizeFormat(stream));
            }
            finally
            {
                stream.Position = position;
            }
        }

        public static void GetImageSize(string storageId, int pageIndex, out Size sizeInPixels, out float dpiX, out float dpiY)
        {
            var imageParams = Configuration.FileCache.GetSourceImageParams(storageId, pageIndex);
            sizeInPixels = new Size(imageParams.Width, imageParams.Height);
            dpiX = imageParams.DpiX;
            dpiY = imageParams.DpiY;
        }

        public static string GetTempFilePath(FileFormat fileFormat)
        {
            return GetTempFilePath(GetImageExtension(fileFormat));
        }

        /// <summary>A new unique file path in the temporary folder with the extension (given with or without the dot).</summary>
        public static string GetTempFilePath(string extension)
        {
            extension = (extension ?? string.Empty).TrimStart('.');
            var name = Guid.NewGuid().ToString("N") + (extension.Length > 0 ? "." + extension : string.Empty);
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), name);
        }

        #endregion

        #region Colours

        /// <summary>
        /// Parses a colour written for the web: #rgb, #rrggbb, #rrggbbaa, rgb(r,g,b), rgba(r,g,b,a), a colour name,
        /// or CMYK in the device, percent and relative forms (see HtmlDeviceCMYK, HtmlPercentCMYK, HtmlRelativeCMYK).
        /// </summary>
        public static Color ParseWebColor(string color)
        {
            if (string.IsNullOrWhiteSpace(color))
                throw new ArgumentException(string.Format(Localization.InvalidColor, color), nameof(color));

            var text = color.Trim();
            Match match;
            if ((match = HtmlDeviceCMYK.Match(text)).Success)
            {
                return new CmykColor(Channel(match, "c", 1), Channel(match, "m", 1), Channel(match, "y", 1), Channel(match, "k", 1),
                    Alpha(match, 255));
            }
            if ((match = HtmlPercentCMYK.Match(text)).Success)
            {
                return new CmykColor(Channel(match, "c", 2.55), Channel(match, "m", 2.55), Channel(match, "y", 2.55),
                    Channel(match, "k", 2.55), Alpha(match, 255));
            }
            if ((match = HtmlRelativeCMYK.Match(text)).Success)
            {
                return new CmykColor(Channel(match, "c", 255), Channel(match, "m", 255), Channel(match, "y", 255),
                    Channel(match, "k", 255), Alpha(match, 255));
            }
            if ((match = _htmlRgb.Match(text)).Success)
            {
                return new RgbColor(Channel(match, "r", 1), Channel(match, "g", 1), Channel(match, "b", 1), Alpha(match, 255));
            }
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                var hex = text.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                if ((hex.Length == 6 || hex.Length == 8) && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                {
                    Func<int, byte> part = i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    return new RgbColor(part(0), part(1), part(2), hex.Length == 8 ? part(3) : (byte)255);
                }
            }
            else
            {
                var known = System.Drawing.Color.FromName(text);
                if (known.IsKnownColor)
                    return new RgbColor(known.R, known.G, known.B, known.A);
            }
            throw new ArgumentException(string.Format(Localization.InvalidColor, color), nameof(color));
        }

        /// <summary>
        /// Parses a colour as the imaging library writes it in formatted text: rgb(r,g,b), rgba(r,g,b,a), cmyk(c,m,y,k),
        /// cmyk(c,m,y,k,a), gray(l[,a]) with channels 0..255, or #rrggbb / #aarrggbb.
        /// </summary>
        public static Color ParseGmXmlColor(string color)
        {
            var text = color?.Trim() ?? string.Empty;
            var match = _gmXmlColor.Match(text);
            if (match.Success)
            {
                var values = match.Groups["values"].Value.Split(',')
                    .Select(v => (byte)System.Math.Max(0, System.Math.Min(255, System.Math.Round(double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)))))
                    .ToArray();
                var space = match.Groups["space"].Value.ToLowerInvariant();
                if (space.StartsWith("rgb") && (values.Length == 3 || values.Length == 4))
                    return new RgbColor(values[0], values[1], values[2], values.Length == 4 ? values[3] : (byte)255);
                if (space.StartsWith("cmyk") && (values.Length == 4 || values.Length == 5))
                    return new CmykColor(values[0], values[1], values[2], values[3], values.Length == 5 ? values[4] : (byte)255);
                if (space.StartsWith("gray") && (values.Length == 1 || values.Length == 2))
                    return new GrayscaleColor(values[0], values.Length == 2 ? values[1] : (byte)255);
            }
            else if (text.StartsWith("#", StringComparison.Ordinal) && (text.Length == 7 || text.Length == 9) &&
                     uint.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            {
                return new RgbColor((int)(text.Length == 7 ? argb | 0xFF000000 : argb));
            }
            throw new ArgumentException(string.Format(Localization.InvalidColor, color), nameof(color));
        }

        private static byte Channel(Match match, string group, double scale)
        {
            var text = match.Groups[group].Value.Trim().TrimEnd('%');
            var value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) * scale;
            return (byte)System.Math.Max(0, System.Math.Min(255, System.Math.Round(value)));
        }

        private static byte Alpha(Match match, double scale)
        {
            var group = match.Groups["a"];
            if (!group.Success)
                return 255;
            return Channel(match, "a", group.Value.Contains("%") ? 2.55 : scale);
        }

        /// <summary>rgba(r,g,b,a) with alpha 0..1 for RGB, grayscale and spot colours; the relative CMYK form for CMYK colours.</summary>
        public static string ConvertToWebColor(Color color)
        {
            if (color == null)
                return null;
            var cmyk = color as CmykColor;
            if (cmyk != null)
                return ConvertToRelativeCmykWebColor(cmyk, null);

            var rgb = color as RgbColor ?? (RgbColor)color.Convert(PixelFormat.Format32bppArgb);
            return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})", rgb.R, rgb.G, rgb.B, Fraction(rgb.A));
        }

        public static string ConvertToDeviceCmykWebColor(CmykColor color, string fallbackColor)
        {
            return string.Format(CultureInfo.InvariantCulture, "device-cmyk({0},{1},{2},{3},{4}{5})",
                color.C, color.M, color.Y, color.K, Fraction(color.A), FallbackPart(fallbackColor));
        }

        public static string ConvertToRelativeCmykWebColor(CmykColor color, string fallbackColor)
        {
            return string.Format(CultureInfo.InvariantCulture, "cmyk({0},{1},{2},{3},{4}{5})",
                Fraction(color.C), Fraction(color.M), Fraction(color.Y), Fraction(color.K), Fraction(color.A), FallbackPart(fallbackColor));
        }

        public static string ConvertToPercentCmykWebColor(CmykColor color, string fallbackColor)
        {
            Func<byte, string> percent = b => System.Math.Round(b / 2.55, 2).ToString(CultureInfo.InvariantCulture) + "%";
            return string.Format(CultureInfo.InvariantCulture, "cmyk({0},{1},{2},{3},{4}{5})",
                percent(color.C), percent(color.M), percent(color.Y), percent(color.K), Fraction(color.A), FallbackPart(fallbackColor));
        }

        private static string Fraction(byte value)
        {
            return System.Math.Round(value / 255.0, 4).ToString(CultureInfo.InvariantCulture);
        }

        private static string FallbackPart(string fallbackColor)
        {
            return string.IsNullOrEmpty(fallbackColor) ? string.Empty : "," + fallbackColor;
        }

        #endregion

        #region XML and rich text

        public static string XmlEscape(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&apos;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        public static string XmlUnescape(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('&') < 0)
                return text;
            return _entity.Replace(text, m =>
            {
                if (m.Groups["name"].Success)
                {
                    switch (m.Groups["name"].Value)
                    {
                        case "lt": return "<";
                        case "gt": return ">";
                        case "amp": return "&";
                        case "quot": return "\"";
                        default: return "'";
                    }
                }
                var code = m.Groups["dec"].Success
                    ? int.Parse(m.Groups["dec"].Value, CultureInfo.InvariantCulture)
                    : int.Parse(m.Groups["hex"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return code <= 0x10FFFF ? char.ConvertFromUtf32(code) : m.Value;
            });
        }

        /// <summary>
        /// Runs over the span tags of rich text. Each span's style ("name:value,value;...") is given as a dictionary;
        /// when spanProcessor returns true the style attribute is rewritten from the dictionary. additionalAttributeProcessor
        /// may return an attribute (name, value) to set on the span.
        /// </summary>
        public static string ProcessSpanStyles(this string text, Func<Dictionary<string, string[]>, bool> spanProcessor,
            Func<Dictionary<string, string[]>, Tuple<string, string>> additionalAttributeProcessor = null)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            return _spanTag.Replace(text, tag =>
            {
                var attributes = tag.Groups["attributes"].Value;
                var styleMatch = _styleAttribute.Match(attributes);
                var styles = ParseStyles(styleMatch.Success ? XmlUnescape(styleMatch.Groups["value"].Value) : string.Empty);

                var changed = spanProcessor != null && spanProcessor(styles);
                var additional = additionalAttributeProcessor?.Invoke(styles);
                if (!changed && additional == null)
                    return tag.Value;

                if (changed)
                {
                    var style = string.Join(";", styles.Select(p => p.Key + ":" + string.Join(",", p.Value ?? new string[0])));
                    var newAttribute = style.Length > 0 ? " style=\"" + XmlEscape(style) + "\"" : string.Empty;
                    attributes = styleMatch.Success
                        ? attributes.Remove(styleMatch.Index, styleMatch.Length).Insert(styleMatch.Index, newAttribute)
                        : attributes + newAttribute;
                }
                if (additional != null)
                {
                    var existing = new Regex(@"\s" + Regex.Escape(additional.Item1) + @"\s*=\s*([""']).*?\1", RegexOptions.Singleline);
                    attributes = existing.Replace(attributes, string.Empty) +
                                 " " + additional.Item1 + "=\"" + XmlEscape(additional.Item2) + "\"";
                }
                return "<span" + attributes + tag.Groups["close"].Value + ">";
            });
        }

        /// <summary>Splits "a:1;b:x,y" into a → [1], b → [x, y]; commas inside parentheses do not split.</summary>
        private static Dictionary<string, string[]> ParseStyles(string style)
        {
            var result = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var declaration in SplitOutsideParentheses(style, ';'))
            {
                var colon = declaration.IndexOf(':');
                if (colon <= 0)
                    continue;
                var name = declaration.Substring(0, colon).Trim();
                var values = SplitOutsideParentheses(declaration.Substring(colon + 1), ',').Select(v => v.Trim()).ToArray();
                if (name.Length > 0)
                    result[name] = values;
            }
            return result;
        }

        private static IEnumerable<string> SplitOutsideParentheses(string text, char separator)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '(')
                    depth++;
                else if (text[i] == ')' && depth > 0)
                    depth--;
                else if (text[i] == separator && depth == 0)
                {
                    if (i > start)
                        yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            if (start < text.Length && text.Substring(start).Trim().Length > 0)
                yield return text.Substring(start);
        }

        #endregion
    }
}
