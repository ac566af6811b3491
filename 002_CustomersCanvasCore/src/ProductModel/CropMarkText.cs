/*
 * Holds one text note placed beside a crop mark: its text, alignment, font size and two margins,
 * with value equality so that CropMark can compare note arrays element by element.
 */
namespace CustomersCanvas.Core.ProductModel
{
    public class CropMarkText
    {
        public float FontSize = 3;
        public float EdgeMargin = 0.3f;
        public float MarkMargin = 0.3f;
        public CropMarkTextAlignment Alignment;
        public string Text;

        protected bool Equals(CropMarkText other)
        {
            // Text uses ordinal string equality, where null matches only null; the three floats go
            // through EqualsOfFloatNumbers with a 0.0001 tolerance argument.
            return string.Equals(Text, other.Text) && Alignment == other.Alignment && Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(FontSize, other.FontSize, 0.0001) && Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(EdgeMargin, other.EdgeMargin, 0.0001) && Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(MarkMargin, other.MarkMargin, 0.0001);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact runtime type match is required, so a derived note never equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((CropMarkText)obj);
        }

        public override int GetHashCode()
        {
            // This uses the same 397 multiply-and-XOR mix as CropMark, over every field that
            // Equals compares; unchecked lets the products wrap.
            unchecked
            {
                var hashCode = Text != null ? Text.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ Alignment.GetHashCode();
                hashCode = (hashCode * 397) ^ FontSize.GetHashCode();
                hashCode = (hashCode * 397) ^ EdgeMargin.GetHashCode();
                hashCode = (hashCode * 397) ^ MarkMargin.GetHashCode();
                return hashCode;
            }
        }
    }
}
