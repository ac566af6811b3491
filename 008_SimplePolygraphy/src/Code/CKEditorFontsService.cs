/*
 * Serves fonts to the rich-text editor. GetFonts looks up the requested PostScript names in
 * FontService and writes one @font-face rule per distinct font. GetFontPath turns the key from
 * such a URL back into a file path. GetFont and GetFontMimeType then open that file and give its
 * content type. Extensions are compared without the dot and in lower case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Model;
using SimplePolygraphy.Code.Model;

namespace SimplePolygraphy.Code
{
    /// <summary>
    /// Fonts for the rich-text editor: @font-face rules (font-family = PostScript name) whose URLs lead to CKEditorController.GetFont,
    /// with the PostScript name as the font key.
    /// </summary>
    public static class CKEditorFontsService
    {
        public static string GetFonts(IEnumerable<string> requestedFontsByPsName, bool advancedMode)
        {
            var fontService = new FontService();
            var fontsByPsName = fontService.AllFontsByPsName;
            var fonts = new List<FontData>();
            // A null list gives an empty stylesheet, while one unknown name stops the whole call
            // with FontNotFoundException.
            foreach (var psName in requestedFontsByPsName ?? Enumerable.Empty<string>())
            {
                if (!fontsByPsName.TryGetValue(psName, out var font))
                    throw new FontNotFoundException($"Font {psName} not found", null) {PSName = psName};
                fonts.Add(font);

                // Advanced mode: the other faces of the family too, so that bold and italic text has its own font.
                if (advancedMode && font.Family != null && fontService.AllFontsByFamily.TryGetValue(font.Family, out var family))
                    fonts.AddRange(family);
            }

            var css = new StringBuilder();
            // A font requested twice, or added again as part of a family, is written once, and the
            // first one seen is kept.
            foreach (var font in fonts.GroupBy(f => f.PostScriptName).Select(g => g.First()))
            {
                // The key is URL-escaped so that names with spaces or symbols survive the query
                // string. The CSS braces are doubled because AppendFormat treats single braces as
                // placeholders.
                css.AppendFormat("@font-face {{ font-family: '{0}'; src: url('{1}/api/CKEditor/GetFont?fontKey={2}') format('{3}'); }}",
                    font.PostScriptName, UrlUtil.GetApplicationUrl(), Uri.EscapeDataString(font.PostScriptName), GetCssFormat(font.FilePath));
                css.AppendLine();
            }
            return css.ToString();
        }

        /// <summary>The font file of the key (a PostScript name), or null when no font has that name.</summary>
        public static string GetFontPath(string fontKey)
        {
            // A null key returns null without reaching the dictionary lookup.
            return fontKey != null && new FontService().AllFontsByPsName.TryGetValue(fontKey, out var font) ? font.FilePath : null;
        }

        public static Stream GetFont(string fontPath)
        {
            // The caller owns the returned stream and must dispose of it; FileShare.Read lets
            // other readers open the file at the same time.
            return new FileStream(fontPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static string GetFontMimeType(string fontPath)
        {
            switch (GetExtension(fontPath))
            {
                case CKEditorFontConstants.Extensions.Woff:
                    return "font/woff";
                case CKEditorFontConstants.Extensions.Woff2:
                    return "font/woff2";
                case CKEditorFontConstants.Extensions.Otf:
                    return "font/otf";
                case CKEditorFontConstants.Extensions.Ttf:
                    return "font/ttf";
                default:
                    return "application/octet-stream";
            }
        }

        private static string GetCssFormat(string fontPath)
        {
            switch (GetExtension(fontPath))
            {
                case CKEditorFontConstants.Extensions.Woff:
                    return "woff";
                case CKEditorFontConstants.Extensions.Woff2:
                    return "woff2";
                case CKEditorFontConstants.Extensions.Otf:
                    return "opentype";
                default:
                    // Ttf files and any unrecognised or missing extension fall through to
                    // truetype.
                    return "truetype";
            }
        }

        private static string GetExtension(string fontPath)
        {
            // A null path becomes an empty extension, which matches none of the cases, so callers
            // get the default branch.
            return Path.GetExtension(fontPath ?? "").TrimStart('.').ToLowerInvariant();
        }
    }
}
