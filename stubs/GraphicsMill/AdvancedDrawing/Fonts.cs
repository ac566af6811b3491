// Stand-in for the imaging library: fonts and font registries over System.Drawing font families, keyed by PostScript name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text;

namespace Aurigma.GraphicsMill.AdvancedDrawing
{
    public class Font
    {
        internal Font(string postScriptName, float size, FontFamily family, FontStyle style, float dpi)
        {
            PostScriptName = postScriptName;
            Size = size;
            Family = family;
            Style = style;
            Dpi = dpi;
        }

        public string PostScriptName { get; }

        public string PostscriptName => PostScriptName;

        /// <summary>Size in points.</summary>
        public float Size { get; }

        internal FontFamily Family { get; }

        internal FontStyle Style { get; }

        internal float Dpi { get; }

        internal float EmSizeInPixels => Size * Dpi / 72f;
    }

    /// <summary>
    /// Fonts by PostScript name. The base registry holds the fonts installed on the machine (found in the usual
    /// font folders); a name it does not hold is drawn with the generic sans-serif family, as System.Drawing does.
    /// </summary>
    public class FontRegistry
    {
        private static readonly Lazy<FontRegistry> _installed = new Lazy<FontRegistry>(LoadInstalled);

        private readonly Dictionary<string, FontEntry> _fonts = new Dictionary<string, FontEntry>(StringComparer.OrdinalIgnoreCase);

        internal FontRegistry()
        {
        }

        internal static FontRegistry Installed => _installed.Value;

        public virtual bool Contains(string postScriptName) => postScriptName != null && _fonts.ContainsKey(postScriptName);

        public Font CreateFont(string postScriptName, float size) => CreateFont(postScriptName, size, 72);

        /// <summary>The face of a family with the given style name ("Bold Italic", ...); FontMissingException when there is none.</summary>
        public Font CreateFont(string family, string style, float size, float dpiX, float dpiY)
        {
            var wanted = FontStyle.Regular;
            var styleName = (style ?? "").ToLowerInvariant();
            if (styleName.Contains("bold")) wanted |= FontStyle.Bold;
            if (styleName.Contains("italic") || styleName.Contains("oblique")) wanted |= FontStyle.Italic;
            var entry = _fonts.Values.FirstOrDefault(f => string.Equals(f.Family.Name, family, StringComparison.OrdinalIgnoreCase) && f.Style == wanted);
            if (entry == null)
                throw new FontMissingException($"Font '{family} {style}' is not found.");
            return new Font(entry.PostScriptName, size, entry.Family, entry.Style, dpiX);
        }

        internal virtual Font CreateFont(string postScriptName, float size, float dpi)
        {
            var entry = Find(postScriptName);
            return entry != null
                ? new Font(entry.PostScriptName, size, entry.Family, entry.Style, dpi)
                : new Font(postScriptName, size, FontFamily.GenericSansSerif, FontStyle.Regular, dpi);
        }

        /// <summary>The font with this PostScript name, else the regular face of a family of this name.</summary>
        internal FontEntry Find(string name)
        {
            if (name == null)
                return null;
            if (_fonts.TryGetValue(name, out var entry))
                return entry;
            return _fonts.Values.Where(f => string.Equals(f.Family.Name, name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.Style).FirstOrDefault();
        }

        /// <summary>Adds the font in a TrueType/OpenType file; returns its PostScript name, or null when the file holds no usable font.</summary>
        internal string AddFile(string fileName)
        {
            var names = FontNames.Read(fileName);
            if (names.PostScriptName == null)
                return null;
            var collection = new PrivateFontCollection();
            collection.AddFontFile(fileName);
            if (collection.Families.Length == 0)
                return null;
            var style = FontStyle.Regular;
            var subfamily = (names.Subfamily ?? "").ToLowerInvariant();
            if (subfamily.Contains("bold")) style |= FontStyle.Bold;
            if (subfamily.Contains("italic") || subfamily.Contains("oblique")) style |= FontStyle.Italic;
            _fonts[names.PostScriptName] = new FontEntry(names.PostScriptName, InstalledOr(collection.Families[0]), style, collection);
            return names.PostScriptName;
        }

        /// <summary>The installed family of the same name where there is one: Mono's System.Drawing finds no metrics or glyphs in a private collection's family.</summary>
        private static FontFamily InstalledOr(FontFamily family)
        {
            try
            {
                var installed = new FontFamily(family.Name);
                return installed.Name == family.Name ? installed : family;
            }
            catch (ArgumentException)
            {
                return family;
            }
        }

        private static FontRegistry LoadInstalled()
        {
            var registry = new FontRegistry();
            var folders = new[]
            {
                "/usr/share/fonts", "/usr/local/share/fonts",
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts"),
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts)
            };
            foreach (var folder in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)))
            {
                foreach (var file in Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
                    .Where(f => f.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".otf", StringComparison.OrdinalIgnoreCase)))
                {
                    try
                    {
                        registry.AddFile(file);
                    }
                    catch (Exception)
                    {
                        // A font file that cannot be read is left out.
                    }
                }
            }
            return registry;
        }

        internal sealed class FontEntry
        {
            public FontEntry(string postScriptName, FontFamily family, FontStyle style, PrivateFontCollection owner)
            {
                PostScriptName = postScriptName;
                Family = family;
                Style = style;
                Owner = owner;
            }

            public string PostScriptName { get; }
            public FontFamily Family { get; }
            public FontStyle Style { get; }
            public PrivateFontCollection Owner { get; }
        }
    }

    /// <summary>
    /// A registry of added font files on top of another registry. A missing name is replaced by the first fallback font
    /// found, else left to the parent registry; without a parent it is a FontMissingException.
    /// </summary>
    public class CustomFontRegistry : FontRegistry
    {
        private readonly FontRegistry _parent;

        public CustomFontRegistry()
        {
        }

        public CustomFontRegistry(FontRegistry parent)
        {
            _parent = parent;
        }

        public List<string> FallbackFonts { get; } = new List<string>();

        /// <summary>Adds a font file; returns the PostScript name of its font.</summary>
        public string Add(string fileName) => AddFile(fileName) ?? throw new FontMissingException($"No font found in {fileName}.");

        public override bool Contains(string postScriptName) => base.Contains(postScriptName) || (_parent?.Contains(postScriptName) ?? false);

        internal override Font CreateFont(string postScriptName, float size, float dpi)
        {
            foreach (var name in new[] { postScriptName }.Concat(FallbackFonts))
            {
                if (base.Contains(name))
                    return base.CreateFont(name, size, dpi);
                if (_parent != null && _parent.Contains(name))
                    return _parent.CreateFont(name, size, dpi);
            }
            if (_parent != null)
                return _parent.CreateFont(postScriptName, size, dpi);
            throw new FontMissingException($"Font {postScriptName} is missing.");
        }
    }

    /// <summary>Reads the PostScript name (name id 6) and subfamily (id 2) from a TrueType/OpenType name table.</summary>
    internal static class FontNames
    {
        public static (string PostScriptName, string Subfamily) Read(string fileName)
        {
            var data = File.ReadAllBytes(fileName);
            int U16(int o) => data[o] << 8 | data[o + 1];
            long U32(int o) => (long)data[o] << 24 | (long)data[o + 1] << 16 | (long)data[o + 2] << 8 | data[o + 3];

            var offset = 0;
            if (data.Length > 16 && Encoding.ASCII.GetString(data, 0, 4) == "ttcf")
                offset = (int)U32(12);
            var tableCount = U16(offset + 4);
            for (var i = 0; i < tableCount; i++)
            {
                var record = offset + 12 + i * 16;
                if (Encoding.ASCII.GetString(data, record, 4) != "name")
                    continue;
                var table = (int)U32(record + 8);
                var count = U16(table + 2);
                var strings = table + U16(table + 4);
                string postScript = null, subfamily = null;
                for (var n = 0; n < count; n++)
                {
                    var r = table + 6 + n * 12;
                    int platform = U16(r), nameId = U16(r + 6), length = U16(r + 8), start = strings + U16(r + 10);
                    if (nameId != 6 && nameId != 2 || start + length > data.Length)
                        continue;
                    var text = platform == 3 || platform == 0
                        ? Encoding.BigEndianUnicode.GetString(data, start, length)
                        : Encoding.ASCII.GetString(data, start, length);
                    if (nameId == 6 && (postScript == null || platform == 3)) postScript = text;
                    if (nameId == 2 && (subfamily == null || platform == 3)) subfamily = text;
                }
                return (postScript, subfamily);
            }
            return (null, null);
        }
    }
}
