/*
 * Holds four float insets for the sides of a rectangle, built from four values, from two
 * (horizontal and vertical), from one, or implicitly from a float. GetMargin derives insets from
 * an inner and an outer rectangle, Inflate grows every side by the same amount, and GetBytes packs
 * the values in left, top, right, bottom order. Equality compares each side within a float
 * tolerance.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace CustomersCanvas.Core.Model
{
    public class Margin
    {
        public float Left { get; private set; }

        public float Top { get; private set; }

        public float Right { get; private set; }

        public float Bottom { get; private set; }

        public Margin(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Horizontal goes to left and right, vertical to top and bottom; for example, Margin(5, 2)
        /// gives left 5, top 2, right 5, bottom 2.
        /// </summary>
        public Margin(float horizontal, float vertical)
            : this(horizontal, vertical, horizontal , vertical)
        {
        }

        public Margin(float margin)
            : this(margin, margin)
        {
        }

        /// <summary>
        /// Lets a float stand wherever a Margin is expected; for example, Margin m = 10f yields 10
        /// on all four sides.
        /// </summary>
        public static implicit operator Margin(float value)
        {
            return new Margin(value);
        }

        /// <summary>
        /// Inflates margin on certain amount.
        /// </summary>
        /// <param name="amount">The inflation amount.</param>
        public void Inflate(float amount)
        {
            // Changes this instance in place, so every holder of the same Margin reference sees
            // the new values.
            Left += amount;
            Top += amount;
            Right += amount;
            Bottom += amount;
        }

        public static Margin GetMargin(RectangleF inner, RectangleF outer)
        {
            // Each side is the gap between matching edges; for example, inner (10,10)-(90,40)
            // inside outer (0,0)-(100,50) gives left 10, top 10, right 10, bottom 10. An inner
            // edge beyond the outer one gives a negative value.
            return new Margin(
                inner.Left - outer.Left,
                inner.Top - outer.Top,
                outer.Right - inner.Right,
                outer.Bottom - inner.Bottom
                );
        }

        public byte[] GetBytes()
        {
            // Each float adds four bytes in the machine's byte order, so the result is always 16
            // bytes.
            var bytes = new List<byte>();
            bytes.AddRange(System.BitConverter.GetBytes(Left));
            bytes.AddRange(System.BitConverter.GetBytes(Top));
            bytes.AddRange(System.BitConverter.GetBytes(Right));
            bytes.AddRange(System.BitConverter.GetBytes(Bottom));
            
            return bytes.ToArray();
        }

        public override string ToString()
        {
            return string.Format("{{left: {0}, top: {1}, right: {2}, bottom: {3}}}", Left, Top, Right, Bottom);
        }

        protected bool Equals(Margin other)
        {
            return Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Left, other.Left) &&
                   Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Top, other.Top) &&
                   Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Right, other.Right) &&
                   Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Bottom, other.Bottom);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            
            // Only an exact type match counts, so a subclass instance never equals a plain Margin.
            return obj.GetType() == GetType() && Equals((Margin)obj);
        }

        public override int GetHashCode()
        {
            // Equals uses a tolerance, so any margins it calls equal must share this hash.
            return 397;
        }
    }
}
