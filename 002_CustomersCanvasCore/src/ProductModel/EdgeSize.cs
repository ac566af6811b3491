/*
 * Stores a pair of horizontal and vertical sizes, built from one value for both axes or from two
 * separate values, with float-tolerant equality.
 */
namespace CustomersCanvas.Core.ProductModel
{
    public class EdgeSize
    {
        public EdgeSize(float size)
        {
            Horizontal = size;
            Vertical = size;
        }

        public EdgeSize(float horizontal, float vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        /// <summary>
        /// Lets a plain float stand where an EdgeSize is expected, as CropMark's field initializers
        /// do; each conversion allocates a new instance with both axes set to the value.
        /// </summary>
        public static implicit operator EdgeSize(float val)
        {
            return new EdgeSize(val);
        }

        public float Horizontal { get; set; }
        public float Vertical { get; set; }

        /// <summary>
        /// Both axes must match within the 0.0001 tolerance passed to EqualsOfFloatNumbers.
        /// </summary>
        protected bool Equals(EdgeSize other)
        {
            return Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Horizontal, other.Horizontal, 0.0001) && Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Vertical, other.Vertical, 0.0001);
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type match keeps derived instances from comparing equal to a base
            // EdgeSize.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((EdgeSize) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Equals allows a tolerance, so equal sizes may differ in value; all instances share one hash code.
                return 0;
            }
        }
    }
}
