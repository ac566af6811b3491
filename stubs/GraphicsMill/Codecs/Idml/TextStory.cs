// Stand-in for the imaging library's IDML reader: stories (Stories/*.xml) as paragraphs and spans with their resolved styles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Aurigma.GraphicsMill.AdvancedDrawing;

namespace Aurigma.GraphicsMill.Codecs.Idml
{
    public enum Justification
    {
        LeftAlign,
        CenterAlign,
        RightAlign,
        LeftJustified,
        CenterJustified,
        RightJustified,
        FullyJustified,
        ToBindingSide,
        AwayFromBindingSide
    }

    public enum Capitalization
    {
        Normal,
        SmallCaps,
        AllCapitalized,
        CapToSmallCap
    }

    public enum DigitType
    {
        Default,
        Arabic,
        Hindi,
        Farsi
    }

    public enum VerticalJustification
    {
        Top,
        Center,
        Bottom,
        Justify
    }

    /// <summary>An OpenType feature switched on (or, for ligatures, off) in a span.</summary>
    public class OpenTypeFeature
    {
        public OpenTypeFeature(string tag, int value)
        {
            Tag = tag;
            Value = value;
        }

        public string Tag { get; }
        public int Value { get; }
    }

    /// <summary>The text of a story, paragraph by paragraph.</summary>
    public class TextStory
    {
        internal TextStory(IList<Paragraph> paragraphs, bool isVertical)
        {
            Paragraphs = new List<Paragraph>(paragraphs).AsReadOnly();
            IsVertical = isVertical;
        }

        public IList<Paragraph> Paragraphs { get; }

        internal bool IsVertical { get; }

        internal static TextStory Empty => new TextStory(new Paragraph[0], false);
    }

    public class Paragraph
    {
        internal Paragraph(IList<Span> spans)
        {
            Spans = new List<Span>(spans).AsReadOnly();
        }

        public IList<Span> Spans { get; }
        public Justification Justification { get; internal set; }
        public float FirstLineIndent { get; internal set; }
        public float LeftIndent { get; internal set; }
        public float RightIndent { get; internal set; }
        public float SpaceBefore { get; internal set; }
        public float SpaceAfter { get; internal set; }

        /// <summary>
        /// The paragraph as markup: &lt;p style="..."&gt;&lt;span style="font-name:...;font-size:...;color:rgb(r,g,b)|cmyk(c,m,y,k,a);..."&gt;text&lt;/span&gt;&lt;/p&gt;,
        /// colour components as bytes (0-255); a span whose font is not found gives font-family and font-style instead of font-name.
        /// </summary>
        public string FormattedText
        {
            get
            {
                var text = new StringBuilder();
                text.Append("<p style=\"");
                text.Append(Css("first-line-indent", FirstLineIndent)).Append(Css("left-indent", LeftIndent))
                    .Append(Css("right-indent", RightIndent)).Append(Css("space-before", SpaceBefore))
                    .Append(Css("space-after", SpaceAfter));
                text.Append("text-align:").Append(AlignmentName(Justification)).Append(";\">");
                foreach (var span in Spans)
                {
                    text.Append("<span style=\"").Append(span.GetStyle()).Append("\">");
                    var content = span.Capitalization == Capitalization.AllCapitalized ? span.Text.ToUpper(CultureInfo.CurrentCulture) : span.Text;
                    text.Append(SecurityElement.Escape(content).Replace("\u2028", "<br/>"));
                    text.Append("</span>");
                }
                text.Append("</p>");
                return text.ToString();
            }
        }

        private static string Css(string name, float value) => name + ":" + Format(value) + ";";

        internal static string Format(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        private static string AlignmentName(Justification justification)
        {
            switch (justification)
            {
                case Justification.CenterAlign:
                    return "center";
                case Justification.RightAlign:
                case Justification.AwayFromBindingSide:
                    return "right";
                case Justification.LeftJustified:
                case Justification.CenterJustified:
                case Justification.RightJustified:
                case Justification.FullyJustified:
                    return "justify";
                default:
                    return "left";
            }
        }
    }

    /// <summary>A bulleted or numbered paragraph.</summary>
    public class List : Paragraph
    {
        internal List(IList<Span> spans) : base(spans)
        {
        }
    }

    /// <summary>A run of text with one character style.</summary>
    public class Span
    {
        public string Text { get; internal set; }
        public string FontFamily { get; internal set; }
        public string FontStyle { get; internal set; }

        /// <summary>PostScript name of the span's font; null when the font is not found (in the package's font list or the font registry).</summary>
        public string PostscriptName { get; internal set; }

        public float FontSize { get; internal set; }
        public float Leading { get; internal set; }
        public float Tracking { get; internal set; }
        public float HorizontalScale { get; internal set; }
        public float VerticalScale { get; internal set; }
        public bool Underline { get; internal set; }
        public Capitalization Capitalization { get; internal set; }
        public DigitType DigitType { get; internal set; }
        public Brush Brush { get; internal set; }
        public Pen Pen { get; internal set; }
        public IList<OpenTypeFeature> OpenTypeFeatures { get; internal set; }

        internal string GetStyle()
        {
            var style = new StringBuilder();
            if (PostscriptName != null)
                style.Append("font-name:").Append(PostscriptName).Append(';');
            else
                style.Append("font-family:").Append(FontFamily).Append(";font-style:").Append(FontStyle).Append(';');
            style.Append("font-size:").Append(Paragraph.Format(FontSize)).Append(';');
            var color = (Brush as SolidBrush)?.Color;
            if (color != null)
                style.Append("color:").Append(IdmlColors.ToMarkup(color)).Append(';');
            style.Append("leading:").Append(Paragraph.Format(Leading)).Append(';');
            style.Append("tracking:").Append(Paragraph.Format(Tracking)).Append(';');
            if (Underline)
                style.Append("underline:true;");
            if (Pen != null)
            {
                style.Append("pen-color:").Append(IdmlColors.ToMarkup(Pen.Color)).Append(';');
                style.Append("pen-width:").Append(Paragraph.Format(Pen.Width)).Append(';');
            }
            return SecurityElement.Escape(style.ToString());
        }
    }

    /// <summary>Builds <see cref="TextStory"/> objects from story XML, resolving paragraph and character styles.</summary>
    internal sealed class TextStoryBuilder
    {
        private static readonly Dictionary<string, string> OpenTypeSwitches = new Dictionary<string, string>
        {
            { "OTFDiscretionaryLigature", "dlig" },
            { "OTFFraction", "frac" },
            { "OTFOrdinal", "ordn" },
            { "OTFSwash", "swsh" },
            { "OTFTitling", "titl" },
            { "OTFContextualAlternate", "calt" },
            { "OTFSlashedZero", "zero" },
            { "OTFHistorical", "hist" },
            { "OTFJustificationAlternate", "jalt" },
            { "OTFStylisticAlternate", "salt" },
            { "OTFMark", "mark" }
        };

        private readonly IdmlPackage _package;
        private readonly Func<string, bool> _fontExists;
        private readonly List<Paragraph> _paragraphs = new List<Paragraph>();
        private readonly List<Span> _spans = new List<Span>();
        private XElement _paragraphRange;

        private TextStoryBuilder(IdmlPackage package, Func<string, bool> fontExists)
        {
            _package = package;
            _fontExists = fontExists;
        }

        public static TextStory Build(IdmlPackage package, XElement story, Func<string, bool> fontExists)
        {
            if (story == null)
                return TextStory.Empty;
            var builder = new TextStoryBuilder(package, fontExists);
            builder.Walk(story, null, null);
            builder.EndParagraph(false);
            var orientation = IdmlPackage.Property(story.Element("StoryPreference"), "StoryOrientation");
            return new TextStory(builder._paragraphs, orientation == "Vertical");
        }

        private void Walk(XElement element, XElement paragraphRange, XElement characterRange)
        {
            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "ParagraphStyleRange":
                        Walk(child, child, null);
                        break;
                    case "CharacterStyleRange":
                        Walk(child, paragraphRange, child);
                        break;
                    case "Content":
                        AddText(child.Value, paragraphRange, characterRange);
                        break;
                    case "Br":
                        AddText("", paragraphRange, characterRange);
                        EndParagraph(true);
                        break;
                    case "Properties":
                    case "StoryPreference":
                    case "InCopyExportOption":
                    case "Note":
                    case "Footnote":
                    case "Table":
                        break;
                    default:
                        Walk(child, paragraphRange, characterRange);
                        break;
                }
            }
        }

        private void AddText(string text, XElement paragraphRange, XElement characterRange)
        {
            if (_paragraphRange == null)
                _paragraphRange = paragraphRange;
            var last = _tags.LastOrDefault();
            if (last != null && ReferenceEquals(last.CharacterRange, characterRange) && ReferenceEquals(last.ParagraphRange, paragraphRange))
            {
                last.Span.Text += text;
                return;
            }
            var span = CreateSpan(text, paragraphRange, characterRange);
            _spans.Add(span);
            _tags.Add(new SpanSource { Span = span, CharacterRange = characterRange, ParagraphRange = paragraphRange });
        }

        private sealed class SpanSource
        {
            public Span Span;
            public XElement CharacterRange;
            public XElement ParagraphRange;
        }

        private readonly List<SpanSource> _tags = new List<SpanSource>();

        private void EndParagraph(bool explicitBreak)
        {
            if (_spans.Count == 0 && !explicitBreak)
                return;
            if (!explicitBreak && _spans.All(s => s.Text.Length == 0))
                return;

            var chain = _package.StyleChain(_paragraphRange, "AppliedParagraphStyle").ToList();
            var listType = _package.StyledProperty(chain, "BulletsAndNumberingListType");
            var paragraph = listType == "BulletList" || listType == "NumberedList" ? new List(_spans) : new Paragraph(_spans);
            paragraph.Justification = ParseJustification(_package.StyledProperty(chain, "Justification"));
            paragraph.FirstLineIndent = IdmlPackage.ToFloat(_package.StyledProperty(chain, "FirstLineIndent"), 0f);
            paragraph.LeftIndent = IdmlPackage.ToFloat(_package.StyledProperty(chain, "LeftIndent"), 0f);
            paragraph.RightIndent = IdmlPackage.ToFloat(_package.StyledProperty(chain, "RightIndent"), 0f);
            paragraph.SpaceBefore = IdmlPackage.ToFloat(_package.StyledProperty(chain, "SpaceBefore"), 0f);
            paragraph.SpaceAfter = IdmlPackage.ToFloat(_package.StyledProperty(chain, "SpaceAfter"), 0f);
            _paragraphs.Add(paragraph);

            _spans.Clear();
            _tags.Clear();
            _paragraphRange = null;
        }

        private Span CreateSpan(string text, XElement paragraphRange, XElement characterRange)
        {
            var chain = _package.StyleChain(characterRange, "AppliedCharacterStyle")
                .Concat(_package.StyleChain(paragraphRange, "AppliedParagraphStyle"))
                .ToList();
            Func<string, string> get = name => _package.StyledProperty(chain, name);

            var family = get("AppliedFont");
            var style = get("FontStyle") ?? "Regular";
            var size = IdmlPackage.ToFloat(get("PointSize"), 12f);
            var postScriptName = _package.GetPostScriptName(family, style);
            if (postScriptName != null && _fontExists != null && !_fontExists(postScriptName))
                postScriptName = null;

            var leadingValue = get("Leading");
            var leading = leadingValue == null || leadingValue == "Auto"
                ? size * IdmlPackage.ToFloat(get("AutoLeading"), 120f) / 100f
                : IdmlPackage.ToFloat(leadingValue, size * 1.2f);

            var features = new List<OpenTypeFeature>();
            if (IdmlPackage.IsFalse(get("Ligatures")))
                features.Add(new OpenTypeFeature("liga", 0));
            foreach (var pair in OpenTypeSwitches)
            {
                if (IdmlPackage.IsTrue(get(pair.Key)))
                    features.Add(new OpenTypeFeature(pair.Value, 1));
            }

            var fill = IdmlColors.CreateBrush(_package, get("FillColor") ?? "Color/Black", get("FillTint"));
            var strokeWeight = IdmlPackage.ToFloat(get("StrokeWeight"), 1f);
            var pen = strokeWeight > 0 ? IdmlColors.CreatePen(_package, get("StrokeColor"), get("StrokeTint"), strokeWeight, null) : null;

            return new Span
            {
                Text = text,
                FontFamily = family,
                FontStyle = style,
                PostscriptName = postScriptName,
                FontSize = size,
                Leading = leading,
                Tracking = IdmlPackage.ToFloat(get("Tracking"), 0f),
                HorizontalScale = IdmlPackage.ToFloat(get("HorizontalScale"), 100f),
                VerticalScale = IdmlPackage.ToFloat(get("VerticalScale"), 100f),
                Underline = IdmlPackage.IsTrue(get("Underline")),
                Capitalization = ParseCapitalization(get("Capitalization")),
                DigitType = ParseDigitType(get("DigitsType")),
                Brush = fill,
                Pen = pen,
                OpenTypeFeatures = features.AsReadOnly()
            };
        }

        private static Justification ParseJustification(string value)
        {
            return value != null && Enum.TryParse(value, out Justification result) ? result : Justification.LeftAlign;
        }

        private static Capitalization ParseCapitalization(string value)
        {
            switch (value)
            {
                case "AllCaps":
                    return Capitalization.AllCapitalized;
                case "SmallCaps":
                    return Capitalization.SmallCaps;
                case "CapToSmallCap":
                    return Capitalization.CapToSmallCap;
                default:
                    return Capitalization.Normal;
            }
        }

        private static DigitType ParseDigitType(string value)
        {
            switch (value)
            {
                case "ArabicDigits":
                    return DigitType.Arabic;
                case "HindiDigits":
                    return DigitType.Hindi;
                case "FarsiDigits":
                    return DigitType.Farsi;
                default:
                    return DigitType.Default;
            }
        }
    }
}
