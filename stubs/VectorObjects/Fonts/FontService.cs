// Stand-in for the vector-object library: finds fonts by PostScript name and by family in the application's and the system's fonts.
using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Logger;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class FontService
    {
        [Flags]
        public enum FontStyle
        {
            Regular = 0,
            Bold = 1,
            Italic = 2,
            BoldItalic = Bold | Italic
        }

        private static readonly string[] _boldWords = { "bold", "black", "heavy", "demi", "semibold", "extrabold", "ultrabold" };
        private static readonly string[] _italicWords = { "italic", "oblique", "kursiv", "slanted" };

        public ILogger Logger
        {
            get { return Configuration.Logger; }
        }

        /// <summary>Fonts of the application's font folder and of the system by family; a family found in both lists its application faces first.</summary>
        public IReadOnlyDictionary<string, IList<FontData>> AllFontsByFamily
        {
            get { return GetAllFontsByFamily(); }
        }

        /// <summary>Fonts by PostScript name; an application font hides a system font of the same name.</summary>
        public IReadOnlyDictionary<string, FontData> AllFontsByPsName
        {
            get { return GetAllFontsByPsName(); }
        }

        private static readonly object _cacheLock = new object();
        private static object _cachedLocal;
        private static object _cachedSystem;
        private static List<FontData> _allFonts;
        private static IReadOnlyDictionary<string, IList<FontData>> _byFamily;
        private static IReadOnlyDictionary<string, FontData> _byPsName;

        private static IReadOnlyDictionary<string, IList<FontData>> GetAllFontsByFamily()
        {
            lock (_cacheLock)
            {
                UpdateCache();
                return _byFamily;
            }
        }

        private static IReadOnlyDictionary<string, FontData> GetAllFontsByPsName()
        {
            lock (_cacheLock)
            {
                UpdateCache();
                return _byPsName;
            }
        }

        private static IEnumerable<FontData> GetAllFonts()
        {
            lock (_cacheLock)
            {
                UpdateCache();
                return _allFonts;
            }
        }

        /// <summary>Rebuilds the lookups when the configuration has new font lists (after UpdateLocalFonts).</summary>
        private static void UpdateCache()
        {
            var configuration = Configuration.Instance;
            IReadOnlyDictionary<string, IList<FontData>> local;
            lock (configuration.LocalFontsLockObject)
            {
                local = configuration.LocalFonts;
            }
            var system = configuration.SystemFonts;
            if (_allFonts != null && ReferenceEquals(local, _cachedLocal) && ReferenceEquals(system, _cachedSystem))
                return;

            var all = local.SelectMany(p => p.Value).Concat(system.SelectMany(p => p.Value)).ToList();
            var byFamily = new Dictionary<string, IList<FontData>>(StringComparer.OrdinalIgnoreCase);
            var byPsName = new Dictionary<string, FontData>(StringComparer.OrdinalIgnoreCase);
            foreach (var font in all)
            {
                if (!byFamily.TryGetValue(font.Family, out var list))
                    byFamily[font.Family] = list = new List<FontData>();
                list.Add(font);
                if (!byPsName.ContainsKey(font.PostScriptName))
                    byPsName[font.PostScriptName] = font;
            }

            _allFonts = all;
            _byFamily = byFamily;
            _byPsName = byPsName;
            _cachedLocal = local;
            _cachedSystem = system;
        }

        /// <summary>A font by PostScript name, by family (its regular face preferred) or by full name; null when none fits.</summary>
        public static FontData FindSuitableFont(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            name = name.Trim();
            if (GetAllFontsByPsName().TryGetValue(name, out var byPsName))
                return byPsName;

            if (GetAllFontsByFamily().TryGetValue(name, out var family))
            {
                return family.FirstOrDefault(f => RecognizeStyle(f.Style) == FontStyle.Regular) ?? family.First();
            }

            return GetAllFonts().FirstOrDefault(f =>
                string.Equals(f.FullName, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(f.Family + " " + f.Style, name, StringComparison.OrdinalIgnoreCase));
        }

        public FontStyle RecognizeFontStyle(string style)
        {
            return RecognizeStyle(style);
        }

        private static FontStyle RecognizeStyle(string style)
        {
            var result = FontStyle.Regular;
            if (string.IsNullOrEmpty(style))
                return result;

            var words = style.ToLowerInvariant().Split(new[] { ' ', '-', '_', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Any(w => _boldWords.Contains(w)) || style.ToLowerInvariant().Contains("bold"))
                result |= FontStyle.Bold;
            if (words.Any(w => _italicWords.Contains(w)) || style.ToLowerInvariant().Contains("italic"))
                result |= FontStyle.Italic;
            return result;
        }

        /// <summary>A style named only by weight/slant words such as "Regular" or "Bold Italic", not "Light" or "Condensed".</summary>
        private static bool IsPlainStyle(string style)
        {
            var plain = new[] { "regular", "normal", "roman", "book", "bold", "italic", "oblique" };
            return string.IsNullOrEmpty(style) ||
                   style.ToLowerInvariant().Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries).All(plain.Contains);
        }

        /// <summary>
        /// The PostScript name of the family's face that has the required style. When the family lacks it, the closest face
        /// is taken and fauxBold / fauxItalic tell what must be simulated. Null when the family is unknown.
        /// </summary>
        public string FindSuitablePostscriptName(string familyName, bool requireBold, bool requireItalic, out bool fauxBold, out bool fauxItalic)
        {
            fauxBold = false;
            fauxItalic = false;
            if (string.IsNullOrEmpty(familyName) || !AllFontsByFamily.TryGetValue(familyName, out var faces) || faces.Count == 0)
                return null;

            var required = (requireBold ? FontStyle.Bold : 0) | (requireItalic ? FontStyle.Italic : 0);
            // Exact style first, then a face with fewer of the required traits (never one with traits that were not asked for).
            var candidates = faces
                .Select(f => new { Font = f, Style = RecognizeStyle(f.Style) })
                .Where(c => (c.Style & ~required) == 0)
                .OrderByDescending(c => c.Style == required)
                .ThenByDescending(c => (c.Style & FontStyle.Bold) != 0)
                .ThenByDescending(c => IsPlainStyle(c.Font.Style))
                .ThenBy(c => c.Font.Style?.Length ?? 0)
                .ToList();

            var chosen = candidates.FirstOrDefault();
            if (chosen == null)
            {
                Logger.Warning(string.Format(Localization.FontNotFound, familyName + " " + required));
                return faces[0].PostScriptName;
            }

            fauxBold = requireBold && (chosen.Style & FontStyle.Bold) == 0;
            fauxItalic = requireItalic && (chosen.Style & FontStyle.Italic) == 0;
            return chosen.Font.PostScriptName;
        }
    }
}
