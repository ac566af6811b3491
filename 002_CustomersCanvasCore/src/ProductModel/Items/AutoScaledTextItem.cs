/*
 * Represents a text item laid out in a fixed rectangle, with a vertical flag, on top of the shared
 * text state kept by BaseTextItem. It is built either from raw values, which is the JSON path, or
 * by converting a PlainTextItem. ApplyTransform takes the rectangle back from the matching vector
 * object, and the item dispatches itself to visitors. Equality adds a tolerant rectangle check and
 * the vertical flag to the base comparison.
 */
using System.Drawing;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class AutoScaledTextItem : BaseTextItem
    {
        /// <summary>
        /// Deserialization entry point. Every parameter has a default, so a missing rectangle
        /// becomes an empty RectangleF at the origin and a missing font size becomes 10.
        /// </summary>
        [JsonConstructor]
        public AutoScaledTextItem(string text = "", RectangleF rectangle = default, string fontPostScriptName = null, float fontSize = 10.0f) :
            base(text, fontPostScriptName, fontSize)
        {
            TextRectangle = rectangle;
        }

        /// <summary>
        /// Converts a plain text item. Only the text goes through the base constructor and
        /// everything else is copied property by property below. The box comes from the rectangle
        /// argument, not from the source item.
        /// </summary>
        public AutoScaledTextItem(PlainTextItem plainText, RectangleF rectangle) : base(plainText.Text)
        {
            Id = plainText.Id;
            Name = plainText.Name;
            Locked = plainText.Locked;

            FrontendPermissions = plainText.FrontendPermissions;
            ManipulationPermissions = plainText.ManipulationPermissions;
            VisualizationPermissions = plainText.VisualizationPermissions;
            ItemPermissions = plainText.ItemPermissions;
            
            TextWrappingMode = plainText.TextWrappingMode;
            TextRectangle = rectangle;
            // Only the rotation angle is carried over from the source transform; other transform
            // components keep this item's own values.
            Transform.Angle = plainText.Transform.Angle;
            BorderWidth = plainText.BorderWidth;
            BorderColor = plainText.BorderColor;
            FillColor = plainText.FillColor;
            ShapePermissions = plainText.ShapePermissions;
            MaskOpacity = plainText.MaskOpacity;
            Alignment = plainText.Alignment;
            // The source font is copied into this item's existing font object instead of replacing
            // the reference.
            Font.CopyFrom(plainText.Font);
            Underline = plainText.Underline;
            Tracking = plainText.Tracking;
            Leading = plainText.Leading;
            Values = plainText.Values;
            IsRichText = plainText.IsRichText;
            Color = plainText.Color;
            TextPermissions = plainText.TextPermissions;
            OriginalText = plainText.OriginalText;
            Placeholders = plainText.Placeholders; 
            IsVertical = plainText.IsVertical;
        }
        
        public RectangleF TextRectangle { get; set; }
        public bool IsVertical { get; set; }

        protected internal override void ApplyTransform(VObject vObject)
        {
            // Casts to AutoScaledTextVObject, so any other vector object type throws
            // InvalidCastException here.
            TextRectangle = ((AutoScaledTextVObject) vObject).TextRectangle;
        }

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected bool Equals(AutoScaledTextItem other)
        {
            var baseEquals = base.Equals(other);
            // Rectangles are compared with a tolerance of 0.0001 rather than exactly, so small
            // float drift does not break equality.
            var rectangleEquals = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfRectangleF(TextRectangle, other.TextRectangle, 0.0001);
            var isVerticalEquals = IsVertical.Equals(other.IsVertical);
            return baseEquals && rectangleEquals && isVerticalEquals;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((AutoScaledTextItem)obj);
        }
    }
}
