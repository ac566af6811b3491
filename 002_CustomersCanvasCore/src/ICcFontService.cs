/*
 * Declares font lookup and per-product font resolution. It offers two read-only indexes of
 * FontData, one grouping lists by family name and one keyed by PostScript name. It also has
 * methods that build per-product font maps, recognize and match styles, filter requested names,
 * and refresh local fonts.
 */
using System.Collections.Generic;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Model;

namespace CustomersCanvas.Core
{
    public interface ICcFontService
    {
        IReadOnlyDictionary<string, IList<FontData>> AllFontsByFamily { get; }
        IReadOnlyDictionary<string, FontData> AllFontsByPsName { get; }
        Dictionary<string, IEnumerable<ExtendedFontData>> CreateProductAvailableFonts(Product product, IList<string> requestedFonts, string requestedDefaultFont);
        /// <summary>
        /// This overload takes local and system font requests as separate lists instead of one
        /// combined list.
        /// </summary>
        Dictionary<string, IEnumerable<ExtendedFontData>> CreateProductAvailableFonts(Product product, IList<string> requestedLocalFonts, IList<string> requestedSystemFonts, string requestedDefaultFont);
        string GetCssPsName(FontData requestedFont);
        FontService.FontStyle RecognizeFontStyle(string style);
        /// <summary>
        /// Returns a name and also sets the fauxBold and fauxItalic out parameters.
        /// </summary>
        string FindSuitablePostscriptName(string familyName, bool requireBold, bool requireItalic, out bool fauxBold, out bool fauxItalic);
        IEnumerable<string> FilterMissedFonts(IEnumerable<string> requestedFontsByPsName);
        void UpdateLocalFonts();
    }
}
