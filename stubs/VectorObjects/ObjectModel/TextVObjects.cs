// Stand-in for the vector-object library: text objects (plain, bounded, auto-scaled, path-bounded, curved).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>A text object whose text flows around the objects given as wrapping rectangles.</summary>
    public interface IWrappedTextVObject
    {
        List<RotatedRectangleF> WrappingRectangles { get; set; }
    }

    public abstract class BaseTextVObject : ContentVObject
    {
        public struct ShadowSettings
        {
            public Color Color { get; set; }

            /// <summary>Direction of the offset in degrees.</summary>
            public float Angle { get; set; }

            public float Distance { get; set; }

            /// <summary>Blur size.</summary>
            public float Size { get; set; }
        }

        public struct StrokeSettings
        {
            public Color Color { get; set; }

            public float Size { get; set; }

            public LineJoin LineJoin { get; set; }
        }

        private FontSettings _font;
        private RectangleF _textRectangle;

        protected BaseTextVObject(string text, RectangleF rectangle, string fontPostScriptName, float fontSize)
            : base(rectangle)
        {
            _textRectangle = rectangle;
            Text = text ?? "";
            Font = new FontSettings(fontPostScriptName, fontSize);
            TextColor = RgbColor.Black;
            HorizontalScale = VerticalScale = 1;
            PreviewScale = 1;
        }

        /// <summary>The text; XML-escaped plain text, or rich-text markup when IsRichText is set.</summary>
        public string Text { get; set; }

        public bool IsRichText { get; set; }

        public FontSettings Font
        {
            get { return _font; }
            set { _font = value ?? new FontSettings(); }
        }

        public Color TextColor { get; set; }

        public TextAlignment Alignment { get; set; }

        public bool Underline { get; set; }

        /// <summary>Letter spacing in thousandths of an em.</summary>
        public float Tracking { get; set; }

        /// <summary>Line spacing in points; 0 uses the font's own.</summary>
        public float Leading { get; set; }

        public float HorizontalScale { get; set; }

        public float VerticalScale { get; set; }

        public float PreviewScale { get; set; }

        /// <summary>The rotation already applied to the text layout.</summary>
        public double ActualAngle { get; set; }

        public StrokeSettings? Stroke { get; set; }

        public ShadowSettings? Shadow { get; set; }

        public bool CheckTextCrop { get; set; }

        public bool OverlapLinesEnabled { get; set; }

        /// <summary>Suspends layout updates while many properties are read or changed.</summary>
        public bool PreventUpdate { get; set; }

        /// <summary>The text with markup removed and escapes resolved, as it is drawn.</summary>
        public string GetPlainText()
        {
            var text = Text ?? "";
            if (IsRichText)
            {
                text = System.Text.RegularExpressions.Regex.Replace(text, @"<br\s*/?>|</p>(?!\s*$)", "\n");
                text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "");
            }
            return Common.XmlUnescape(text);
        }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            base.ForEachColor(change);
            TextColor = change(TextColor);
            if (Stroke.HasValue)
            {
                var stroke = Stroke.Value;
                stroke.Color = change(stroke.Color);
                Stroke = stroke;
            }
            if (Shadow.HasValue)
            {
                var shadow = Shadow.Value;
                shadow.Color = change(shadow.Color);
                Shadow = shadow;
            }
        }

        /// <summary>The untransformed rectangle of the text, kept as given.</summary>
        protected override RectangleF SourceBounds
        {
            get { return _textRectangle; }
        }

        protected void SetTextRectangle(RectangleF rectangle)
        {
            _textRectangle = rectangle;
            Path = Path.CreateRectanglePath(rectangle);
        }
    }

    public class BoundedTextVObject : BaseTextVObject, IWrappedTextVObject
    {
        public enum OverflowStrategyMode
        {
            Clip,
            Expand,
            FitToBox,
            FitToWidth
        }

        public enum ShrinkMode
        {
            Size,
            Scale
        }

        public BoundedTextVObject(string text, RectangleF rectangle, string fontPostScriptName, float fontSize)
            : base(text, rectangle, fontPostScriptName, fontSize)
        {
            WrappingRectangles = new List<RotatedRectangleF>();
            ParagraphSettings = new ParagraphSettings();
        }

        /// <summary>The untransformed rectangle the text is laid out in.</summary>
        public RectangleF TextRectangle
        {
            get { return SourceBounds; }
            set { SetTextRectangle(value); }
        }

        public TextVerticalAlignment VerticalAlignment { get; set; }

        public bool IsVertical { get; set; }

        public OverflowStrategyMode OverflowStrategy { get; set; }

        public ShrinkMode TextShrinkMode { get; set; }

        public float? OriginalHorizontalScale { get; set; }

        public float? OriginalVerticalScale { get; set; }

        public ParagraphSettings ParagraphSettings { get; set; }

        public float WrappingMargin { get; set; }

        public List<RotatedRectangleF> WrappingRectangles { get; set; }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>Text scaled to fill its rectangle.</summary>
    public class AutoScaledTextVObject : BaseTextVObject
    {
        public AutoScaledTextVObject(string text, RectangleF rectangle, string fontPostScriptName, float fontSize)
            : base(text, rectangle, fontPostScriptName, fontSize)
        {
        }

        public RectangleF TextRectangle
        {
            get { return SourceBounds; }
            set { SetTextRectangle(value); }
        }

        public bool IsVertical { get; set; }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>A single run of text placed on a baseline point.</summary>
    public class PlainTextVObject : BaseTextVObject
    {
        private System.Drawing.PointF _baselineLocation;

        public PlainTextVObject(string text, System.Drawing.PointF baselineLocation, string fontPostScriptName, float fontSize)
            : base(text, new RectangleF(baselineLocation, SizeF.Empty), fontPostScriptName, fontSize)
        {
            BaselineLocation = baselineLocation;
        }

        /// <summary>The left end of the first line's baseline (the centre of its top for vertical text).</summary>
        public System.Drawing.PointF BaselineLocation
        {
            get { return _baselineLocation; }
            set
            {
                _baselineLocation = value;
                UpdateSize();
            }
        }

        public bool IsVertical { get; set; }

        /// <summary>The untransformed rectangle the text takes.</summary>
        public RectangleF SourceRectangle
        {
            get { return SourceBounds; }
        }

        /// <summary>Measures the text and sets the rectangle around the baseline point.</summary>
        public void UpdateSize()
        {
            if (PreventUpdate)
                return;

            var size = TextMeasurer.Measure(GetPlainText(), Font, Tracking, Leading);
            size.Width *= HorizontalScale;
            size.Height *= VerticalScale;
            var ascent = TextMeasurer.GetAscent(Font) * VerticalScale;
            var location = _baselineLocation;
            SetTextRectangle(IsVertical
                ? new RectangleF(location.X - size.Height / 2, location.Y, size.Height, size.Width)
                : new RectangleF(location.X, location.Y - ascent, size.Width, size.Height));
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>Text laid out inside the union of closed paths.</summary>
    public class PathBoundedTextVObject : BaseTextVObject, IWrappedTextVObject
    {
        private Path[] _boundingPaths;

        public PathBoundedTextVObject(string text, Path[] boundingPaths, string fontPostScriptName, float fontSize)
            : base(text, RectangleF.Empty, fontPostScriptName, fontSize)
        {
            BoundingPaths = boundingPaths;
            WrappingRectangles = new List<RotatedRectangleF>();
            ParagraphSettings = new ParagraphSettings();
        }

        /// <summary>The areas the text fills, in object coordinates.</summary>
        public Path[] BoundingPaths
        {
            get { return _boundingPaths; }
            set
            {
                _boundingPaths = value ?? new Path[0];
                var bounds = _boundingPaths.Where(p => !p.IsEmpty).Select(p => p.GetBounds()).ToArray();
                SetTextRectangle(bounds.Length == 0
                    ? RectangleF.Empty
                    : RectangleF.FromLTRB(bounds.Min(b => b.Left), bounds.Min(b => b.Top), bounds.Max(b => b.Right), bounds.Max(b => b.Bottom)));
            }
        }

        public bool IsVertical { get; set; }

        public ParagraphSettings ParagraphSettings { get; set; }

        public float WrappingMargin { get; set; }

        public List<RotatedRectangleF> WrappingRectangles { get; set; }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>Text set along a path, from Start to End (fractions of the path's length).</summary>
    public class CurvedTextVObject : BaseTextVObject
    {
        private Path _textPath;

        public CurvedTextVObject(string text, Path textPath, string fontPostScriptName, float fontSize)
            : base(text, RectangleF.Empty, fontPostScriptName, fontSize)
        {
            End = 1;
            TextPath = textPath;
        }

        public Path TextPath
        {
            get { return _textPath; }
            set
            {
                _textPath = value ?? new Path();
                UpdateSize();
            }
        }

        public bool FitToPath { get; set; }

        public bool Stretch { get; set; }

        public float FitToPathStep { get; set; }

        public float OriginalFontSize { get; set; }

        public float Start { get; set; }

        public float End { get; set; }

        /// <summary>Sets the rectangle to the path's bounds grown by the font size (the room the letters take).</summary>
        public void UpdateSize()
        {
            if (PreventUpdate || _textPath.IsEmpty)
                return;

            var bounds = _textPath.GetBounds();
            bounds.Inflate(0, Font.Size);
            SetTextRectangle(bounds);
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
