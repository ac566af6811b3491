using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;

namespace SimplePolygraphy.Code
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    public static class FontPreviewService
    {
        public const string FontPreviewMimeType = "image/png";
        private const float _fontPreviewRectWidth = 167f;
        private const int _dpi = 72;

        private static readonly ConcurrentDictionary<string, string> _cachedPreviews =
            new ConcurrentDictionary<string, string>();

        public static Stream GetFontPreview(string fontPsName, float fontSize, string previewText, float scale)
        {
            var cacheKey = string.Format("{0}_{1}_{2}_{3}", fontPsName, fontSize, previewText, scale);

            string filePath;
            if (!_cachedPreviews.TryGetValue(cacheKey, out filePath) || !FileCache.FileExists(filePath))
            {
                // for some reasons original font size makes preview text overflowed so
                // for overstatement previewRect height with  2 px
                var previewRect = new RectangleF(0, 0, _fontPreviewRectWidth * scale, (fontSize + 2) * scale);
                bool? hasMissedGlyphs;
                filePath = TextRenderer.RenderToFile(
                    new BoundedTextVObject(
                        previewText, previewRect, fontPsName, fontSize * scale
                        ), _dpi, out hasMissedGlyphs);
                _cachedPreviews[cacheKey] = filePath;
            }

            return FileCache.GetReadStream(filePath, false);
        }
    }
}
