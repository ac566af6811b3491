// Stand-in for the imaging library's IDML reader: the package (a zip of XML) with its swatches, styles, fonts, layers and preferences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Aurigma.GraphicsMill.Codecs.Idml
{
    internal sealed class IdmlPackage : IDisposable
    {
        private readonly IdmlZip _zip;
        private readonly Dictionary<string, XElement> _swatches = new Dictionary<string, XElement>();
        private readonly Dictionary<string, XElement> _styles = new Dictionary<string, XElement>();
        private readonly Dictionary<string, string> _postScriptNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _storyParts = new Dictionary<string, string>();
        private readonly Dictionary<string, XElement> _stories = new Dictionary<string, XElement>();

        public IdmlPackage(Stream stream, string fileName)
        {
            FileName = fileName;
            _zip = new IdmlZip(stream);
            var designMap = Load("designmap.xml")?.Root;
            if (designMap == null)
                throw new MediaUnsupportedException("The file is not an IDML package: designmap.xml is missing.");

            foreach (var layer in designMap.Elements("Layer"))
            {
                var self = (string)layer.Attribute("Self");
                if (self != null)
                    Layers[self] = new ItemLayer((string)layer.Attribute("Name"), !IsFalse((string)layer.Attribute("Visible")));
            }

            foreach (var part in designMap.Elements())
            {
                var src = (string)part.Attribute("src");
                if (src == null)
                    continue;
                switch (part.Name.LocalName)
                {
                    case "Graphic":
                        ReadGraphic(Load(src)?.Root);
                        break;
                    case "Styles":
                        ReadStyles(Load(src)?.Root);
                        break;
                    case "Fonts":
                        ReadFonts(Load(src)?.Root);
                        break;
                    case "Preferences":
                        Preferences = Load(src)?.Root;
                        break;
                    case "Spread":
                        SpreadParts.Add(src);
                        break;
                    case "Story":
                        var id = System.IO.Path.GetFileNameWithoutExtension(src);
                        _storyParts[id.StartsWith("Story_") ? id.Substring(6) : id] = src;
                        break;
                }
            }
        }

        public string FileName { get; }
        public XElement Preferences { get; private set; }
        public Dictionary<string, ItemLayer> Layers { get; } = new Dictionary<string, ItemLayer>();
        public List<string> SpreadParts { get; } = new List<string>();

        public XDocument Load(string partName)
        {
            using (var stream = _zip.Open(partName))
                return stream != null ? XDocument.Load(stream) : null;
        }

        public XElement GetStory(string id)
        {
            if (id == null || id == "n")
                return null;
            if (_stories.TryGetValue(id, out var story))
                return story;
            story = _storyParts.TryGetValue(id, out var part)
                ? Load(part)?.Root?.DescendantsAndSelf("Story").FirstOrDefault()
                : null;
            _stories[id] = story;
            return story;
        }

        public XElement GetStyle(string self) => self != null && _styles.TryGetValue(self, out var style) ? style : null;

        public XElement GetSwatch(string self) => self != null && _swatches.TryGetValue(self, out var swatch) ? swatch : null;

        /// <summary>PostScript name of a family and style as listed in Resources/Fonts.xml.</summary>
        public string GetPostScriptName(string family, string style)
        {
            return family != null && _postScriptNames.TryGetValue(family + "\n" + (style ?? "Regular"), out var name) ? name : null;
        }

        private void ReadGraphic(XElement root)
        {
            if (root == null)
                return;
            foreach (var element in root.Elements())
            {
                var self = (string)element.Attribute("Self");
                if (self != null)
                    _swatches[self] = element;
            }
        }

        private void ReadStyles(XElement root)
        {
            if (root == null)
                return;
            foreach (var element in root.Descendants())
            {
                var self = (string)element.Attribute("Self");
                var name = element.Name.LocalName;
                if (self != null && (name == "ParagraphStyle" || name == "CharacterStyle" || name == "ObjectStyle"))
                    _styles[self] = element;
            }
        }

        private void ReadFonts(XElement root)
        {
            if (root == null)
                return;
            foreach (var font in root.Descendants("Font"))
            {
                var family = (string)font.Attribute("FontFamily") ?? (string)font.Parent?.Attribute("Name");
                var style = (string)font.Attribute("FontStyleName");
                var postScriptName = (string)font.Attribute("PostScriptName");
                if (family != null && style != null && !string.IsNullOrEmpty(postScriptName) && postScriptName != "$ID/")
                    _postScriptNames[family + "\n" + style] = postScriptName;
            }
        }

        public void Dispose()
        {
            _zip.Dispose();
        }

        // ---- attribute helpers ---------------------------------------------------------------------------------

        /// <summary>A property of an element: its attribute, or its Properties/&lt;name&gt; child.</summary>
        public static string Property(XElement element, string name)
        {
            if (element == null)
                return null;
            var attribute = (string)element.Attribute(name);
            if (attribute != null)
                return attribute;
            var property = element.Element("Properties")?.Element(name);
            if (property == null)
                return null;
            var items = property.Elements("ListItem").ToList();
            return items.Count > 0 ? string.Join(" ", items.Select(i => i.Value)) : property.Value;
        }

        /// <summary>A property looked up along a chain of style sources: the element, its applied style and the styles it is based on.</summary>
        public string StyledProperty(IEnumerable<XElement> chain, string name)
        {
            foreach (var element in chain)
            {
                var value = Property(element, name);
                if (value != null)
                    return value;
            }
            return null;
        }

        /// <summary>The element followed by its applied style (given by <paramref name="styleAttribute"/>) and that style's BasedOn ancestors.</summary>
        public IEnumerable<XElement> StyleChain(XElement element, string styleAttribute)
        {
            if (element == null)
                yield break;
            yield return element;
            var style = GetStyle(Property(element, styleAttribute));
            var seen = new HashSet<XElement>();
            while (style != null && seen.Add(style))
            {
                yield return style;
                style = GetStyle(Property(style, "BasedOn"));
            }
        }

        public static bool IsFalse(string value) => string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);

        public static bool IsTrue(string value) => string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);

        public static float ToFloat(string value, float defaultValue)
        {
            return value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public static float[] ToFloats(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return new float[0];
            return value.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => ToFloat(v, 0f))
                .ToArray();
        }
    }
}
