// Stand-in for the vector-object library: finds [#Name] / [#Name#Mask] placeholders in plain or rich (XML) text.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public static class InStringPlaceholderParser
    {
        private static readonly Regex _placeholderRegex = new Regex(@"\[#([^\]#<>]+)(?:#([^\]<>]*))?\]", RegexOptions.Compiled);

        /// <summary>Returns one placeholder per distinct id; text gets the placeholders replaced by their empty values.</summary>
        public static IEnumerable<InStringPlaceholder> Parse(string originalText, out string text)
        {
            return Parse(originalText, false, out text);
        }

        /// <summary>As Parse, for XML rich text: names and masks are unescaped, values escaped.</summary>
        public static IEnumerable<InStringPlaceholder> ParseRichText(string originalText, out string text)
        {
            return Parse(originalText, true, out text);
        }

        private static IEnumerable<InStringPlaceholder> Parse(string originalText, bool isXml, out string text)
        {
            var result = new List<InStringPlaceholder>();
            if (string.IsNullOrEmpty(originalText))
            {
                text = originalText;
                return result;
            }

            var byId = new Dictionary<string, InStringPlaceholder>();
            text = _placeholderRegex.Replace(originalText, match =>
            {
                if (!byId.TryGetValue(match.Value, out var placeholder))
                {
                    var name = match.Groups[1].Value.Trim();
                    var mask = match.Groups[2].Success ? match.Groups[2].Value : null;
                    placeholder = new InStringPlaceholder
                    {
                        Id = match.Value,
                        Name = isXml ? Common.XmlUnescape(name) : name,
                        Mask = isXml && mask != null ? Common.XmlUnescape(mask) : mask
                    };
                    var value = placeholder.GetEmptyValue();
                    placeholder.Value = isXml ? Common.XmlEscape(value) : value;
                    byId.Add(match.Value, placeholder);
                    result.Add(placeholder);
                }
                return placeholder.Value;
            });
            return result;
        }
    }
}
