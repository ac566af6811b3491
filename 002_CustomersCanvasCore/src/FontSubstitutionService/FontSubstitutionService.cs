/*
 * Replaces fonts that the font service reports missing in a product's text items. A missing font
 * gets either the font resolved from the item's family and style or, when configuration enables
 * substitution, a configured fallback. For a whole product, the missing PostScript names are found
 * once. Then each text item's own font, and for rich text every span style in Text and
 * OriginalText, is rewritten in place. Family and style pairs that can't be resolved are collected
 * as readable full names and returned along with the missing PostScript names. Resolution goes
 * through the Graphics Mill font registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ExtensionMethods;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;

namespace CustomersCanvas.Core.FontSubstitutionService
{
    public class FontSubstitutionService : IFontSubstitutionService
    {
        private readonly ICcFontService _ccFontService;
        private readonly ICcConfiguration _configuration;

        public FontSubstitutionService(ICcFontService ccFontService, ICcConfiguration configuration)
        {
            _ccFontService = ccFontService;
            _configuration = configuration;
        }

        public ICollection<string> SubstituteFonts(Product product)
        {
            var missingPostscriptNames = _ccFontService.FilterMissedFonts(ProductHandler.GetProductFonts(product)).ToArray();
            // When nothing is missing, nothing is rewritten and an empty array is returned.
            if (missingPostscriptNames.Empty())
                return Utils.EmptyCollectionOf<string>();

            var missedFullNames = new List<string>();
            foreach (var textItem in product.AllItems.OfType<BaseTextItem>())
                SubstituteFonts(textItem, missingPostscriptNames, missedFullNames);

            // Empty PostScript names (fonts given only by family and style) are dropped, and their
            // "Family Style" forms stand in for them. Distinct removes repeats across items.
            return missingPostscriptNames.Where(f => !string.IsNullOrEmpty(f)).Concat(missedFullNames).Distinct().ToList();
        }

        private void SubstituteFonts(BaseTextItem textItem, ICollection<string> missedPostscriptNames, ICollection<string> missedFullNames)
        {
            // The item's own font is touched only when its PostScript name is in the missing list;
            // rich-text spans below are checked either way.
            if (missedPostscriptNames.Contains(textItem.Font.PostScriptName))
            {
                var font = textItem.Font;

                string substPostScriptName = null;
                // Family and style are tried only when no PostScript name is set. On success they
                // are cleared, so the font is then identified by the resolved PostScript name
                // alone.
                if (string.IsNullOrEmpty(font.PostScriptName) && !string.IsNullOrEmpty(font.Family) && !string.IsNullOrEmpty(font.Style))
                {
                    substPostScriptName = GetPostscriptNameFromFamilyAndStyle(font.Family, font.Style);
                    if (substPostScriptName != null)
                    {
                        //reset family and style
                        font.Family = null;
                        font.Style = null;
                    }
                    else
                    {
                        // Recorded in readable form, e.g. family "Arial" and style "Bold" become
                        // "Arial Bold".
                        missedFullNames.Add(string.Format("{0} {1}", textItem.Font.Family, textItem.Font.Style));
                    }
                }

                // With substitution on, an unresolved font gets the configured fallback. With it
                // off, only a resolved family/style replaces the name, and anything unresolved is
                // left unchanged.
                if (_configuration.FontSubstitutionEnabled)
                    textItem.Font.PostScriptName = substPostScriptName ?? _configuration.SubstitutionFontPostScriptName;
                else if (substPostScriptName != null)
                    textItem.Font.PostScriptName = substPostScriptName;
            }

            if (textItem.IsRichText)
            {
                // Text and OriginalText are both rewritten so they refer to the same substituted
                // fonts.
                textItem.Text = SubstituteRichTextFonts(textItem.Text, missedPostscriptNames, missedFullNames);
                textItem.OriginalText = SubstituteRichTextFonts(textItem.OriginalText, missedPostscriptNames, missedFullNames);
            }
        }

        /// <summary>
        /// The single-item variant returns the missing PostScript names and discards the list of
        /// unresolved family/style names.
        /// </summary>
        public ICollection<string> SubstituteFonts(BaseTextItem textItem)
        {
            var missingPostscriptNames = _ccFontService.FilterMissedFonts(ProductHandler.GetItemFonts(textItem)).ToArray();
            if (missingPostscriptNames.Any())
            {
                SubstituteFonts(textItem, missingPostscriptNames, new List<string>());
            }

            // The list is the one found before substitution, so a non-empty result means fonts
            // were missing even if they have since been replaced.
            return missingPostscriptNames;
        }

        public bool AllFontsAvalible(BaseTextItem textItem)
        {
            return _ccFontService.FilterMissedFonts(ProductHandler.GetItemFonts(textItem)).Empty();
        }

        private string SubstituteRichTextFonts(string text, ICollection<string> missedPostscriptNames, ICollection<string> missedFullNames)
        {
            // Each span's style values are arrays and only their first entry is read. The callback
            // returns false for spans it leaves alone and true after editing the dictionary.
            return text.ProcessSpanStyles(spanStyleDict =>
            {
                //check existed font name
                var missedByPostScriptName = spanStyleDict.ContainsKey("font-name") && missedPostscriptNames.Contains(spanStyleDict["font-name"][0]);
                //check font-family and style
                var missedFamilyAndStyle = !spanStyleDict.ContainsKey("font-name") && spanStyleDict.ContainsKey("font-family") && spanStyleDict.ContainsKey("font-style");

                // A span is left alone if it has a font-name that isn't missing, or if it has no
                // font-name and lacks font-family or font-style.
                if (!missedByPostScriptName && !missedFamilyAndStyle)
                    return false;

                string substPostScriptName = null;
                if (missedFamilyAndStyle)
                {
                    //check right font
                    var fontFamily = spanStyleDict["font-family"][0];
                    var fontStyle = spanStyleDict["font-style"][0];

                    substPostScriptName = GetPostscriptNameFromFamilyAndStyle(fontFamily, fontStyle);
                    if(substPostScriptName == null)
                        missedFullNames.Add(string.Format("{0} {1}", fontFamily, fontStyle));

                    // Family and style are removed only when font-name is about to be set below;
                    // otherwise the span keeps its original description.
                    if (substPostScriptName != null || _configuration.FontSubstitutionEnabled)
                    {
                        spanStyleDict.Remove("font-family");
                        spanStyleDict.Remove("font-style");
                    }
                }

                // A span missed by font-name, with substitution off, keeps its name, because
                // substPostScriptName stays null on that path.
                if(_configuration.FontSubstitutionEnabled)
                    spanStyleDict["font-name"] = new[] {substPostScriptName ?? _configuration.SubstitutionFontPostScriptName};
                else if(substPostScriptName != null)
                    spanStyleDict["font-name"] = new[] {substPostScriptName};

                return true;
            });
        }

        private static string GetPostscriptNameFromFamilyAndStyle(string family, string style)
        {
            try
            {
                // A 10-point font at 72 dpi is created only to read its PostScript name. An
                // unknown family or style throws FontMissingException, which becomes null.
                return ((FontRegistry)Configuration.Instance.FontRegistry).CreateFont(family, style, 10, 72, 72).PostscriptName;
            }
            catch (FontMissingException)
            {
                return null;
            }
        }
    }
}
