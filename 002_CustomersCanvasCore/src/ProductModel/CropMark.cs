/*
 * Describes a crop mark style: a name, a color, a stroke width, margin and length as EdgeSize
 * values, and optional text notes for each side. The constructor takes either one uniform margin
 * or length, or separate horizontal and vertical values, and falls back to defaults. Equality
 * compares every field, with floats and colors checked through helper methods.
 */
using System.Linq;
using Aurigma.GraphicsMill;

namespace CustomersCanvas.Core.ProductModel
{
    public class CropMark
    {
        /// <summary>
        /// These defaults apply when no margin or length is given; the float constants reach the
        /// EdgeSize fields through EdgeSize's implicit conversion.
        /// </summary>
        private const float _defaultMargin = 10;
        private const float _defaultLength = 8;

        public string Name = "";
        public EdgeSize Margin = _defaultMargin;
        /// <summary>
        /// The note arrays may stay null; Equals treats a null array and an empty array as
        /// different.
        /// </summary>
        public CropMarkText[] LeftNotes;
        public CropMarkText[] TopNotes;
        public CropMarkText[] RightNotes;
        public CropMarkText[] BottomNotes;
        public Color Color = RgbColor.Black;
        public float WidthPx = 1;
        public EdgeSize Length = _defaultLength;

        public CropMark() { }
        
        public CropMark(string name, Color color, float widthPx,
            float? margin = null, float? horizontalMargin = null, float? verticalMargin = null,
            float? length = null, float? horizontalLength = null, float? verticalLength = null)
        {
            Name = name;
            Margin = margin ?? _defaultMargin;
            Color = color;
            WidthPx = widthPx;
            // A uniform margin wins over the per-axis ones. For example, margin null,
            // horizontalMargin 5 and verticalMargin null gives EdgeSize(5, 10), and all three null
            // keeps the default of 10 set on the line above.
            if (margin != null)
            { Margin = new EdgeSize(margin.Value); }
            else if(horizontalMargin != null || verticalMargin != null)
            {
                Margin = new EdgeSize(horizontalMargin ?? _defaultMargin, verticalMargin ?? _defaultMargin);
            }

            // Length follows the same rule; with every length argument null, the field initializer
            // value of 8 stays in place.
            if (length != null)
            {
                Length = new EdgeSize(length.Value);
            }
            else if (horizontalLength != null || verticalLength != null)
            {
                Length = new EdgeSize(horizontalLength ?? _defaultLength, verticalLength ?? _defaultLength);
            }
        }

        protected bool Equals(CropMark other)
        {
            // Each nullable member matches only if both sides are null, or both are set and equal;
            // note arrays are compared element by element, in order, with CropMarkText.Equals.
            bool equals =
                string.Equals(Name, other.Name) && (Margin == null && other.Margin == null || Margin != null && Margin.Equals(other.Margin)) &&
                (Length == null && other.Length == null || Length != null && Length.Equals(other.Length)) &&
                Utils.EqualsOfColor(Color, other.Color) && Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(WidthPx, other.WidthPx, 0.0001) &&
                (LeftNotes == null && other.LeftNotes == null || LeftNotes != null && other.LeftNotes != null && LeftNotes.SequenceEqual(other.LeftNotes)) &&
                (TopNotes == null && other.TopNotes == null || TopNotes != null && other.TopNotes != null && TopNotes.SequenceEqual(other.TopNotes)) &&
                (RightNotes == null && other.RightNotes == null || RightNotes != null && other.RightNotes != null && RightNotes.SequenceEqual(other.RightNotes)) &&
                (BottomNotes == null && other.BottomNotes == null || BottomNotes != null && other.BottomNotes != null && BottomNotes.SequenceEqual(other.BottomNotes));

            return equals;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            { return false; }
            if (ReferenceEquals(this, obj))
            { return true; }
            // An exact runtime type match is required, so a subclass instance never equals a plain
            // CropMark.
            if (obj.GetType() != GetType())
            { return false; }
            return Equals((CropMark) obj);
        }

        public override int GetHashCode()
        {
            // The hash multiplies by 397 and XORs, and unchecked lets overflow wrap; the note
            // arrays are left out of the hash.
            unchecked
            {
                var hashCode = Name != null ? Name.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Margin != null ? Margin.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Color.GetHashCode();
                hashCode = (hashCode * 397) ^ WidthPx.GetHashCode();
                hashCode = (hashCode * 397) ^ (Length != null ? Length.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
