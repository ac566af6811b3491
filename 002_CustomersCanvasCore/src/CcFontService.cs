/*
 * Builds a per-request map from font family name to the fonts offered for a product, with keys
 * compared case-insensitively. CreateAvailableFonts checks its arguments and returns an empty map
 * when the font catalog is empty. It then adds either the caller's font list or the system and
 * local font selections, and after that the product's own fonts resolved against the whole
 * catalog. FillAvailableFonts changes the shared dictionary in place and returns it.
 * FilterDuplicateSystemFonts then keeps one face per PostScript name, and SetDefaultFont flags, or
 * adds, the default face. The remaining members build CSS class names and forward catalog queries.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ExtensionMethods;
using CustomersCanvas.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CustomersCanvas.Core
{
    public class CcFontService : FontService, ICcFontService
    {
        /// <summary>
        /// Shared configuration instance that supplies SystemFonts, LocalFonts and the lock object
        /// guarding LocalFonts.
        /// </summary>
        private readonly IConfiguration _avoConf = Configuration.Instance;
        private readonly ICcConfiguration _ccConfiguration;
        /// <summary>
        /// Only the first element of a requested list is compared with this; when it matches,
        /// FillAvailableFonts copies the whole source dictionary.
        /// </summary>
        private const String _allFontsSymbol = "*";

        public CcFontService(ICcConfiguration configuration)
        {
            _ccConfiguration = configuration;
        }

        /// <summary>
        /// The caller's font list is merged with the product's fonts, and local and system font
        /// settings are not consulted.
        /// </summary>
        public Dictionary<String, IEnumerable<ExtendedFontData>> CreateProductAvailableFonts(Product product, IList<String> requestedFonts, String requestedDefaultFont)
        {
            return CreateAvailableFonts(product, requestedFonts, null, null, requestedDefaultFont);
        }

        public Dictionary<String, IEnumerable<ExtendedFontData>> CreateProductAvailableFonts(Product product, IList<String> requestedLocalFonts, IList<String> requestedSystemFonts, String requestedDefaultFont)
        {
            return CreateAvailableFonts(product, null, requestedLocalFonts, requestedSystemFonts, requestedDefaultFont);
        }

        private Dictionary<String, IEnumerable<ExtendedFontData>> CreateAvailableFonts(Product product, IList<String> requestedFonts, IList<String> requestedLocalFonts,
            IList<String> requestedSystemFonts, String requestedDefaultFont)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }
            if (requestedDefaultFont == null)
            {
                throw new ArgumentNullException("requestedDefaultFont");
            }

            // Because keys ignore case, the ContainsKey checks in FillAvailableFonts and
            // SetDefaultFont treat "Arial" and "arial" as the same family.
            var result = new Dictionary<String, IEnumerable<ExtendedFontData>>(StringComparer.InvariantCultureIgnoreCase);

            // Returning here matters because GetDefaultFontData falls back to First() of the
            // catalog, which would throw if the catalog were empty.
            if (!AllFontsByPsName.Any())
            {
                return result;
            }

            var productRequestedFonts = _ccConfiguration.LoadFontListAsPostScriptNames
                ? GetProductFontPsNames(product)
                : GetProductFontFamilies(product);

            // The requested names come before the product names, and Distinct keeps the first
            // occurrence ignoring case.
            if (requestedFonts != null)
            {
                //add fonts from font list, ignore local and system settings
                productRequestedFonts = requestedFonts.Concat(productRequestedFonts).Distinct(StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                // System fonts are filled before local fonts. Named entries append to an existing
                // family list, but a "*" list overwrites whole family entries.
                if (requestedSystemFonts != null && !requestedSystemFonts.Empty())
                {
                    result = FillAvailableFonts(requestedSystemFonts, _avoConf.SystemFonts, result);
                }

                if (requestedLocalFonts != null && !requestedLocalFonts.Empty())
                {
                    // Reading LocalFonts is serialized with any other code holding the same lock
                    // object.
                    lock (_avoConf.LocalFontsLockObject)
                    {
                        result = FillAvailableFonts(requestedLocalFonts, _avoConf.LocalFonts, result);
                    }
                }
            }

            // Product fonts are resolved against the full catalog in every mode, after any system
            // or local fonts.
            result = FillAvailableFonts(productRequestedFonts, AllFontsByFamily, result);
            result = FilterDuplicateSystemFonts(result);
            // The default is marked last, so the flag lands on the list objects that
            // FilterDuplicateSystemFonts has already made concrete.
            return SetDefaultFont(requestedDefaultFont, result);
        }

        private Dictionary<String, IEnumerable<ExtendedFontData>> SetDefaultFont(String requestedDefaultFont, Dictionary<String, IEnumerable<ExtendedFontData>> availableFonts)
        {
            var defaultFontData = GetDefaultFontData(requestedDefaultFont);

            // If the default's family is absent, a one-face list is added, and the lookup below
            // then finds that same instance.
            if (!availableFonts.ContainsKey(defaultFontData.Family))
            {
                availableFonts[defaultFontData.Family] = new List<ExtendedFontData> { defaultFontData };
            }
            // PostScript names are compared case-sensitively here, unlike the dictionary keys.
            var currentDefaultFont = availableFonts[defaultFontData.Family]
                .FirstOrDefault(font => font.PostScriptName.Equals(defaultFontData.PostScriptName));

            if (currentDefaultFont == null)
            {
                currentDefaultFont = new ExtendedFontData(defaultFontData);
                // The appended instance is the one flagged below, so the flag stays visible when
                // the lazy Concat is enumerated.
                availableFonts[defaultFontData.Family] = availableFonts[defaultFontData.Family].Concat(new[] { currentDefaultFont });
                Logger.Warning(String.Format("Font list does not contains Font \"{0}\". ", currentDefaultFont.PostScriptName) +
                               String.Format("Please, add the font \"{0}\" to font list or select another one from font list.", currentDefaultFont.PostScriptName));
            }

            currentDefaultFont.Default = true;
            return availableFonts;
        }

        private Dictionary<String, IEnumerable<ExtendedFontData>> FillAvailableFonts(IEnumerable<String> requestedFonts, IReadOnlyDictionary<String, IList<FontData>> fonts, Dictionary<String, IEnumerable<ExtendedFontData>> availableFonts)
        {
            // An empty list gives null here, so the loop below runs zero times and the map comes
            // back unchanged.
            if (requestedFonts.FirstOrDefault() == _allFontsSymbol)
            {
                //copy all
                foreach (var font in fonts)
                     availableFonts[font.Key] = font.Value.Select(fontData => new ExtendedFontData(fontData));
                return availableFonts;
            }

            var allFonts = fonts.SelectMany(pair => pair.Value).ToArray();

            foreach (var requestedFont in requestedFonts)
            {
                // In PostScript mode the name is first matched as a single face; otherwise, or
                // when there is no match, it is used as a family key.
                var fontByPsName = _ccConfiguration.LoadFontListAsPostScriptNames
                    ? GetFontByPsName(requestedFont, allFonts)
                    : null;
                var fontFamily = fontByPsName?.Family ?? requestedFont;
                // The existing list is copied so that new faces can be appended to it.
                var fontsFamily = (availableFonts.ContainsKey(fontFamily))
                    ? availableFonts[fontFamily].ToList()
                    : new List<ExtendedFontData>();

                if (fontByPsName != null)
                {
                    fontsFamily.Add(fontByPsName);
                }
                else if (fonts.ContainsKey(requestedFont))
                {
                    fontsFamily.AddRange(fonts[requestedFont].Select(fontData => new ExtendedFontData(fontData)));
                }
                else
                {
                    // Names that match neither a face nor a family leave the map untouched.
                    Logger.Warning(string.Format("Font or Font Family \"{0}\" not found.", requestedFont));
                    continue;
                }

                // The entry is stored under the first face's Family rather than the requested
                // text, falling back to the computed name when the list is empty.
                fontFamily = fontsFamily.Any() ? fontsFamily.First().Family : fontFamily;
                availableFonts[fontFamily] = fontsFamily;
            }

            return availableFonts;
        }

        private static ExtendedFontData GetFontByPsName(String requestedFont, FontData[] fonts)
        {
            // Faces with a null PostScript name are skipped, and the match is exact and
            // case-sensitive.
            var font = fonts.FirstOrDefault(f => f.PostScriptName != null && f.PostScriptName.Equals(requestedFont));
            if (font == null)
            {
                return null;
            }

            return new ExtendedFontData(font);
        }
        private ExtendedFontData GetDefaultFontData(String requestedDefaultFont)
        {
            FontData fontData;
            if (AllFontsByPsName.TryGetValue(requestedDefaultFont, out fontData))
                return new ExtendedFontData(fontData);

            Logger.Warning(String.Format("Default font \"{0}\" not found!", requestedDefaultFont));
            // The catalog is known to be non-empty because of the check in CreateAvailableFonts.
            fontData = AllFontsByPsName.First().Value;
            return new ExtendedFontData(fontData);
        }

        private static IEnumerable<String> GetProductFontPsNames(Product product)
        {
            var productFontsPs = ProductHandler.GetProductFonts(product).Where(f => !String.IsNullOrEmpty(f));
            return productFontsPs.Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private IEnumerable<String> GetProductFontFamilies(Product product)
        {
            var productFontsPs = ProductHandler.GetProductFonts(product).Where(f => !String.IsNullOrEmpty(f));
            // A known PostScript name maps to its family, while an unknown name is kept as is, so
            // FillAvailableFonts later warns unless it is itself a family key.
            var productFonts = productFontsPs.Select(fontPs => AllFontsByPsName.ContainsKey(fontPs) ? AllFontsByPsName[fontPs].Family : fontPs);
            return productFonts.Distinct(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Cleans available fonts from duplicated system fonts
        /// </summary>
        private static Dictionary<String, IEnumerable<ExtendedFontData>> FilterDuplicateSystemFonts(Dictionary<String, IEnumerable<ExtendedFontData>> fonts)
        {
            // Iterating over a snapshot lets entries be reassigned during the loop.
            foreach (var pair in fonts.ToList())
            {
                // For example, if a system "ArialMT" and a non-system "ArialMT" share a family,
                // only the non-system one remains; when every copy is a system face, the first is
                // kept.
                fonts[pair.Key] = pair.Value.GroupBy(f => f.PostScriptName, StringComparer.InvariantCultureIgnoreCase)
                    .Select(g => g.FirstOrDefault(d => !d.System) ?? g.First())
                    .ToList();
            }

            return fonts;
        }

        public String GetCssPsName(FontData requestedFont)
        {
            // For example, a PostScript name "My.Font" becomes "_cc_psname_My_Font".
            return "_cc_psname_" + requestedFont.PostScriptName.Replace('.', '_');
        }
        
        public String GetCssFamilyName(FontData requestedFont)
        {
            // For example, "Open Sans" becomes "_cc_family_Open_Sans".
            return "_cc_family_" + requestedFont.Family.Replace(' ', '_').Replace('.', '_');
        }

        /// <summary>
        /// Does nothing unless the configuration is the concrete Configuration type.
        /// </summary>
        public void UpdateLocalFonts()
        {
            (_avoConf as Configuration)?.UpdateLocalFonts();
        }

        public IEnumerable<String> FilterMissedFonts(IEnumerable<String> requestedFontsPsNames)
        {
            // The result is lazy and contains null or empty names as well as names missing from
            // the catalog.
            return requestedFontsPsNames.Where(f => String.IsNullOrEmpty(f) || !AllFontsByPsName.ContainsKey(f));
        }


        /// <summary>
        /// Explicit interface members that forward to the inherited FontService members.
        /// </summary>
        IReadOnlyDictionary<string, IList<FontData>> ICcFontService.AllFontsByFamily => AllFontsByFamily;
        IReadOnlyDictionary<string, FontData> ICcFontService.AllFontsByPsName => AllFontsByPsName;
        FontStyle ICcFontService.RecognizeFontStyle(string style) => RecognizeFontStyle(style);
        string ICcFontService.FindSuitablePostscriptName(string familyName, bool requireBold, bool requireItalic, out bool fauxBold, out bool fauxItalic) => FindSuitablePostscriptName(familyName, requireBold, requireItalic, out fauxBold, out fauxItalic);
    }
}
