/*
 * Models text bounded by a rectangle, with shrink and overflow modes, wrapping around other shapes
 * by a margin, paragraph settings, vertical alignment, an optional character limit and a vertical
 * flag. The constructors fill defaults for the rectangle, wrapping and paragraphs. ApplyTransform
 * pulls the rectangle back from a BoundedTextVObject. Equals combines the base comparison with
 * each of these settings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class BoundedTextItem : BaseTextItem, IWrappedTextItem, IBoundedTextItem
    {
        /// <summary>
        /// Parameterless form that delegates to the JSON constructor with empty text, an empty
        /// rectangle, no font name and size 10.
        /// </summary>
        public BoundedTextItem() : this("", default, null, 10.0f)
        {
        }
        
        [JsonConstructor]
        public BoundedTextItem(string text = "", RectangleF rectangle = default, string fontPostScriptName = null,
            float fontSize = 10) :
             base(text, fontPostScriptName, fontSize)
        {
            TextRectangle = rectangle;
            // The default gap around wrapping shapes is 7. The list starts empty rather than null,
            // so SequenceEqual in Equals can enumerate it.
            WrappingMargin = 7;
            WrappingRectangles = new List<RotatedRectangleF>();
            ParagraphSettings = new ParagraphSettings();
        }

        public RectangleF TextRectangle { get; set; }
        public float? OriginalVerticalScale { get; set; }
        public float? OriginalHorizontalScale { get; set; } 

        /// <summary>
        /// These modes are public fields rather than properties, and both take part in Equals.
        /// </summary>
        public BoundedTextVObject.ShrinkMode TextShrinkMode;

        public float WrappingMargin { get; set; }
        /// <summary>
        /// The setter is internal, so outside callers change the list contents rather than replace
        /// the list.
        /// </summary>
        public List<RotatedRectangleF> WrappingRectangles { get; internal set; }

        public BoundedTextVObject.OverflowStrategyMode OverflowStrategy;
        
        /// <summary>Gets or sets vertical aligment.</summary>
        public TextVerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// Null means no limit is set; Equals treats two nulls as equal.
        /// </summary>
        public int? CharacterLimit { get; set; }
        
        /// <summary>
        /// Serialized through ParagraphSettingsConverter instead of default JSON handling.
        /// </summary>
        [JsonConverter(typeof(ParagraphSettingsConverter))]
        public ParagraphSettings ParagraphSettings { get; set; }
        public bool IsVertical { get; set; }

        protected internal override void ApplyTransform(VObject vObject)
        {
            // Casts to BoundedTextVObject, so any other vector object type throws
            // InvalidCastException. Only the rectangle is read back.
            TextRectangle = ((BoundedTextVObject) vObject).TextRectangle;
        }
        
        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected bool Equals(BoundedTextItem other)
        {
            var baseEquals = base.Equals(other);
            // The rectangle is compared with a 0.0001 tolerance. The wrapping rectangles must
            // match one by one, in the same order.
            var rectangleEquals = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfRectangleF(TextRectangle, other.TextRectangle, 0.0001);
            var wrappingMarginEquals = WrappingMargin.Equals(other.WrappingMargin);
            var wrappingRectanglesEquals = WrappingRectangles.SequenceEqual(other.WrappingRectangles);
            // Paragraph settings are compared through TextUtils.EqualsOfParagraphSettings rather
            // than the object's own Equals.
            var paragraphSettingsEquals = TextUtils.EqualsOfParagraphSettings(ParagraphSettings, other.ParagraphSettings);
            var verticalAlignmentEquals = VerticalAlignment == other.VerticalAlignment;
            var characterLimitEquals = CharacterLimit == other.CharacterLimit;
            var isVerticalEquals = IsVertical.Equals(other.IsVertical);
            var textShrinkModeEquals = TextShrinkMode.Equals(other.TextShrinkMode);
            var overflowStrategyEquals = OverflowStrategy.Equals(other.OverflowStrategy);
            // Every check is computed before combining. OriginalVerticalScale and
            // OriginalHorizontalScale are not among them.
            return baseEquals && rectangleEquals && wrappingMarginEquals && wrappingRectanglesEquals && paragraphSettingsEquals
                && verticalAlignmentEquals && characterLimitEquals && isVerticalEquals && textShrinkModeEquals 
                && overflowStrategyEquals;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((BoundedTextItem)obj);
        }
        
        
    }
}
