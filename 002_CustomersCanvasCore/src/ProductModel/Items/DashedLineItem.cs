/*
 * Extends a line item with an alternating dash pattern: two dash widths, both 3 by default, and a
 * second colour that is transparent by default. It adds visitor dispatch and an equality check
 * over these extra fields.
 */
using Aurigma.GraphicsMill;
using CustomersCanvas.Core.Convert.VectorObjects;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class DashedLineItem : LineItem
    {
        public float DashWidth = 3;
        public float AltDashWidth = 3;
        public Color AltColor = RgbColor.Transparent;

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected bool Equals(DashedLineItem other)
        {
            // Unlike the tolerance comparisons used by other items, the dash widths are compared
            // exactly. A difference of 0.0001 therefore makes two lines unequal.
            return base.Equals(other) && DashWidth.Equals(other.DashWidth) && AltDashWidth.Equals(other.AltDashWidth) && Utils.EqualsOfColor(AltColor, other.AltColor);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DashedLineItem)obj);
        }

    }
}
