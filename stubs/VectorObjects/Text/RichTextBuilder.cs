// Stand-in for the vector-object library: edits of rich (XML) text that leave its markup alone.
using System.Text;
using System.Text.RegularExpressions;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public static class RichTextBuilder
    {
        private static readonly Regex _markupRegex = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        /// <summary>Replaces oldText with newText (both unescaped) in every text run of the XML; tags and attributes are kept.</summary>
        public static string ReplaceTextInXml(string xml, string oldText, string newText)
        {
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(oldText))
                return xml;

            var result = new StringBuilder(xml.Length);
            var position = 0;
            foreach (Match tag in _markupRegex.Matches(xml))
            {
                AppendReplaced(result, xml.Substring(position, tag.Index - position), oldText, newText);
                result.Append(tag.Value);
                position = tag.Index + tag.Length;
            }
            AppendReplaced(result, xml.Substring(position), oldText, newText);
            return result.ToString();
        }

        private static void AppendReplaced(StringBuilder result, string escapedText, string oldText, string newText)
        {
            if (escapedText.Length == 0)
                return;
            var text = Common.XmlUnescape(escapedText);
            result.Append(text.Contains(oldText)
                ? Common.XmlEscape(text.Replace(oldText, newText ?? string.Empty))
                : escapedText);
        }
    }
}
