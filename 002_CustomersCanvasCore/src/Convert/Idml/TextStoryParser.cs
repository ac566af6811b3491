/*
 * Turns an IDML TextStory into the plain text, tagged markup and style values used for a text
 * object. GetFormattedText joins each paragraph's markup, logs spans whose font has no PostScript
 * name, rewrites the first styled span tag so it keeps only OpenType features, then strips leading
 * and pen styles and adds a data-full-color attribute for CMYK colors. Most style getters read
 * only the first span of the first paragraph, through GetFirstParagraph and GetFirstSpan, and
 * return null when the story has no paragraphs or spans. IsFormattedText uses CompareSpans and
 * CompareParagraphs to report whether any paragraph or span differs from the first one. All
 * members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs.Idml;
using Paragraph = Aurigma.GraphicsMill.Codecs.Idml.Paragraph;
using Utils = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils;

namespace CustomersCanvas.Core.Convert.Idml
{
    public class TextStoryParser
    {
        /// <summary>
        /// The private constructor means the class is used only through its static members.
        /// </summary>
        private TextStoryParser()
        {
            
        }

        public static string GetFormattedText(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            StringBuilder formattedText = new StringBuilder();
            // Holds "Family Style" descriptions, one per distinct missing font, so each one is
            // logged only once.
            var absenceFonts = new List<string>();

            foreach (var paragraph in story.Paragraphs)
            {
                // Paragraph markup is appended with no separator between paragraphs; only line
                // breaks inside a paragraph become <br/>.
                formattedText.Append(paragraph.FormattedText.Replace("\n", "<br/>"));

                // A null PostscriptName marks a span whose font was not resolved, and these are
                // reported as missing fonts.
                foreach (var span in paragraph.Spans.Where(s => s.PostscriptName == null))
                {
                    string fontDesc = string.Format("{0} {1}", span.FontFamily, span.FontStyle);
                    // Duplicates are detected without regard to case, so "Arial Bold" and "arial
                    // bold" give a single warning.
                    if (!absenceFonts.Contains(fontDesc, StringComparer.InvariantCultureIgnoreCase))
                    {
                        absenceFonts.Add(fontDesc);
                    }
                }
            }

            foreach (var fontDesc in absenceFonts)
            {
                Configuration.Logger.Warning(string.Format("Font {0} was not found.", fontDesc));
            }

            // The first span tag is rewritten before the style processing below, so that
            // processing sees the reduced style.
            string result = RemoveFirstSpanStyles(formattedText.ToString(), story);

            // Removes leading, pen-color and pen-width from a span's style map, and returns true
            // only when at least one of them was there.
            Func<Dictionary<string, string[]>, bool> spanProcessor = styles =>
            {
                if (styles.ContainsKey("leading") || styles.ContainsKey("pen-color") || styles.ContainsKey("pen-width"))
                {
                    styles.Remove("leading");
                    styles.Remove("pen-color");
                    styles.Remove("pen-width");
                    return true;
                }
                return false;
            };
            // For a color style that parses as CMYK, returns a data-full-color attribute built
            // from that color; it returns null when there is no color or it is not CMYK. Only the
            // first value of the color entry is read.
            Func<Dictionary<string, string[]>, Tuple<string, string>> additionalAttributeProcessor = styles =>
            {
                if (styles.ContainsKey("color"))
                {
                    var color = Common.ParseGmXmlColor(styles["color"][0]) as CmykColor;
                    if (color != null)
                    {
                        return new Tuple<string, string>("data-full-color", color.GetCmykFullColor());
                    }
                }
                return null;
            };

            return result.ProcessSpanStyles(spanProcessor, additionalAttributeProcessor);
        }

        /// <summary>
        /// Finds the first opening span tag in the first paragraph's markup and replaces that exact
        /// tag text, at every place it occurs in the whole text, with a tag whose style holds only
        /// the first span's OpenType features. The text is returned unchanged when the story has no
        /// paragraphs, no span tag exists, or the tag has no style.
        /// </summary>
        private static string RemoveFirstSpanStyles(string formattedText, TextStory story)
        {
            Paragraph p = GetFirstParagraph(story);
            if (p == null)
            {
                return formattedText;
            }

            Match spanMatch = Regex.Match(p.FormattedText, "<span\\b[^>]*>");

            if (!spanMatch.Success || !spanMatch.Groups[0].Value.Contains("style"))
            {
                return formattedText;
            }

            // With no OpenType features the new tag is <span style="" >, so all of the original
            // inline styles are dropped.
            string artTextAttributes = " style=\"";
            
            Span firstSpan = p.Spans[0];
            if (firstSpan.OpenTypeFeatures != null && firstSpan.OpenTypeFeatures.Any())
            {
                foreach (var openTypeFeature in firstSpan.OpenTypeFeatures)
                {
                    // Each feature adds an entry of the form ot:<lower-case tag>,<value>; in
                    // order.
                    artTextAttributes += string.Format("ot:{0},{1};", openTypeFeature.Tag.ToString().ToLower(), openTypeFeature.Value);
                }
            }
            artTextAttributes += "\" ";

            formattedText = formattedText.Replace(spanMatch.Groups[0].Value, string.Format("<span{0}>", artTextAttributes));
            return formattedText;
        }


        public static string GetText(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }
            // Turns carriage returns, the line separator, U+0003 and literal <br/> into \n, and
            // upper-cases a span that is marked all-capitalized, using the current culture.
            Func<string, Capitalization, string> applyCaps = (s, caps) =>
            {
                var s2 = s.Replace("\r", "\n")
                    .Replace("\u2028", "\n") // Separator line: \u2028 
                    .Replace("\u0003", "\n")
                    .Replace("<br/>", "\n");
                if (caps == Capitalization.AllCapitalized)
                {
                    s2 = s2.ToUpper(CultureInfo.CurrentCulture);
                }
                return s2;
            };
            StringBuilder text = new StringBuilder();
            foreach (var paragraph in story.Paragraphs)
            {
                foreach (var span in paragraph.Spans)
                {
                    text.Append(applyCaps(span.Text,span.Capitalization));
                }
                // Paragraphs are joined by a single \n, with none after the last, so a
                // one-paragraph story gets no trailing newline.
                if (paragraph != story.Paragraphs.Last())
                {
                    text.Append("\n");
                }
            }
            string t = text.ToString();
            return t;
        }

        /// <summary>
        /// Indents and spacing come from the first paragraph only; the result is null for a story
        /// with no paragraphs.
        /// </summary>
        public static ParagraphSettings GetParagraphSettings(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            Paragraph p = GetFirstParagraph(story);

            if (p == null)
            {
                return null;
            }

            ParagraphSettings result = new ParagraphSettings()
            {
                FirstLineIndent = p.FirstLineIndent,
                LeftIndent = p.LeftIndent,
                RightIndent = p.RightIndent,
                SpaceBefore = p.SpaceBefore,
                SpaceAfter = p.SpaceAfter,
            };
            return result;
        }

        public static TextAlignment? GetAlignment(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            // The null-conditional gives null when there are no paragraphs, and the method then
            // returns null instead of a default alignment.
            Justification? j = GetFirstParagraph(story)?.Justification;

            if (!j.HasValue)
            {
                return null;
            }

            switch (j)
            {
                case Justification.LeftAlign:
                    return TextAlignment.Left;
                case Justification.RightAlign:
                    return TextAlignment.Right;
                case Justification.CenterAlign:
                    return TextAlignment.Center;
                case Justification.LeftJustified:
                    return TextAlignment.FullLeft;
                case Justification.RightJustified:
                    return TextAlignment.FullRight;
                case Justification.CenterJustified:
                    return TextAlignment.FullCenter;
                case Justification.FullyJustified:
                    return TextAlignment.Block;
                default:
                    // Any justification not listed above falls back to Left instead of returning
                    // null.
                    return TextAlignment.Left;// Alignment not supported
            }
        }

        public static float? GetHorizontalScale(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            Span s = GetFirstSpan(story);

            // The first span's scale is a percentage, so it is divided by 100 to give a factor;
            // the result is null when the story has no spans.
            return s?.HorizontalScale/100;
        }

        public static float? GetVerticalScale(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            Span s = GetFirstSpan(story);

            return s?.VerticalScale/100;
        }


        public static FontSettings GetFontSettings(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            // Font settings describe the first span only; the result is null when there is none.
            Span first = GetFirstSpan(story);

            if (first == null)
            {
                return null;
            }

            FontSettings fs = new FontSettings()
            {
                PostScriptName = first.PostscriptName ?? "",
                Size = first.FontSize
            };

            // Family and style are filled in only when no PostScript name exists, so a resolved
            // font is described by its PostScript name alone.
            if (string.IsNullOrEmpty(fs.PostScriptName))
            {
                fs.Family = first.FontFamily;
                fs.Style = first.FontStyle;
            }

            return fs;
        }

        public static bool? GetUnderline(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }
            return GetFirstSpan(story)?.Underline;
        }

        public static float? GetTracking(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }
            return GetFirstSpan(story)?.Tracking;
        }

        public static float? GetLeading(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            return GetFirstSpan(story)?.Leading;
        }

        public static Color GetColor(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            // Gives a color only when the first span's brush is a SolidBrush; other brush types
            // and missing spans give null.
            return (GetFirstSpan(story)?.Brush as SolidBrush)?.Color.CloneColor();

        }

        public static BaseTextVObject.StrokeSettings? GetStrokeSettings(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }

            Pen pen = GetFirstSpan(story)?.Pen;


            Color c = pen?.Color;
            // A stroke is reported only for a pen whose color is CMYK or RGB; a missing pen, a
            // missing color or any other color space gives null.
            if (c == null || (c.ColorSpace != ColorSpace.Cmyk && c.ColorSpace != ColorSpace.Rgb))
            {
                return null;
            }

            BaseTextVObject.StrokeSettings result = new BaseTextVObject.StrokeSettings()
            {
                Size = pen.Width,
                Color = c,
                LineJoin = pen.LineJoin
            };

            return result;
        }

        private static Paragraph GetFirstParagraph(TextStory story)
        {
            return story.Paragraphs.FirstOrDefault();
        }

        private static Span GetFirstSpan(TextStory story)
        {
            var p = GetFirstParagraph(story);

            if (p == null)
            {
                return null;
            }

            var spans = p.Spans;
            // Returns null both when the first paragraph has no span collection and when that
            // collection is empty.
            return spans?.FirstOrDefault();
        }

        /// <summary>
        /// Returns true as soon as a list paragraph appears or any span or paragraph differs from
        /// the first one. An empty story returns false, and a story whose spans and paragraphs all
        /// match the first ones counts as plain text.
        /// </summary>
        public static bool IsFormattedText(TextStory story)
        {
            if (story == null)
            {
                throw new ArgumentNullException("story");
            }
            var firstParagraph = GetFirstParagraph(story);
            if (firstParagraph is List)
            {
                return true;
            }

            var firstSpan = GetFirstSpan(story);

            // Find first text differences 
            foreach (var p in story.Paragraphs)
            {
                if (p is List)
                {
                    return true;
                }

                foreach (var s in p.Spans)
                {
                    // Every span, including those in later paragraphs, is compared with the first
                    // span of the first paragraph; the first span matches itself by reference.
                    if (!CompareSpans(firstSpan, s))
                    {
                        return true;
                    }
                }

                if (!CompareParagraphs(firstParagraph, p))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Two nulls or the same object are equal; indents and spacing are compared through
        /// Utils.EqualsOfFloatNumbers, and justification must match exactly.
        /// </summary>
        private static bool CompareParagraphs(Paragraph p1, Paragraph p2)
        {
            if ((p1 == null && p2 == null) || (p1 == p2))
            {
                return true;
            }

            if (p1 == null || p2 == null)
            {
                return false;
            }

            return Utils.EqualsOfFloatNumbers(p1.FirstLineIndent, p2.FirstLineIndent)
                && Utils.EqualsOfFloatNumbers(p1.LeftIndent, p2.LeftIndent)
                && Utils.EqualsOfFloatNumbers(p1.RightIndent, p2.RightIndent)
                && Utils.EqualsOfFloatNumbers(p1.SpaceAfter, p2.SpaceAfter)
                && Utils.EqualsOfFloatNumbers(p1.SpaceBefore, p2.SpaceBefore)
                && p1.Justification == p2.Justification;
        }

        private static bool CompareSpans(Span s1, Span s2)
        {
            if ((s1 == null && s2 == null) || (s1 == s2))
            {
                return true;
            }

            if (s1 == null || s2 == null)
            {
                return false;
            }

            // Pens match when both are null, or when their colors are equal under == and their
            // widths are equal under the float comparison.
            Func<Pen, Pen, bool> comparePens = (p1, p2) =>
            {
                if (p1 == null && p2 == null)
                {
                    return true;
                }

                if (p1 == null || p2 == null)
                {
                    return false;
                }

                return p1.Color == p2.Color && Utils.EqualsOfFloatNumbers(p1.Width, p2.Width);
            };

            Func<SolidBrush, SolidBrush, bool> compareBrushes = (b1, b2) =>
            {
                if (b1 == null && b2 == null)
                {
                    return true;
                }

                if (b1 == null || b2 == null)
                {
                    return false;
                }

                return b1.Color == b2.Color;
            };

            return Utils.EqualsOfFloatNumbers(s1.HorizontalScale, s2.HorizontalScale)
                && Utils.EqualsOfFloatNumbers(s1.VerticalScale, s2.VerticalScale)
                && Utils.EqualsOfFloatNumbers(s1.FontSize, s2.FontSize)
                && Utils.EqualsOfFloatNumbers(s1.Leading, s2.Leading)
                && Utils.EqualsOfFloatNumbers(s1.Tracking, s2.Tracking)
                && comparePens(s1.Pen, s2.Pen)
                && compareBrushes((s1.Brush as SolidBrush), (s2.Brush as SolidBrush))
                && s1.Underline == s2.Underline
                && s1.FontFamily == s2.FontFamily
                && s1.FontStyle == s2.FontStyle
                && s1.DigitType == s2.DigitType
                && s1.Capitalization == s2.Capitalization;
        }
    }
}
