/*
 * Models a polyline drawn through a list of source points, with a colour and a stroke width. The
 * point list is created lazily on first read. Equality compares the item's properties and then
 * each point within a small tolerance. GetHashCode mixes the base hash with the point count,
 * colour and width.
 */
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;
using System.Collections.Generic;
using System.Drawing;
using PointF = System.Drawing.PointF;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class PolylineItem : Item
    {
        private IList<PointF> _points;

        #region Properties

        /// <summary>
        /// Reading never returns null: a null backing list is replaced by a new empty list on first
        /// access. Assigning null is allowed and simply defers that creation.
        /// </summary>
        public IList<PointF> SourcePoints
        {
            get { return _points ?? (_points = new List<PointF>()); }
            set { _points = value; }
        }

        /// <summary>
        /// Public fields with fixed defaults: a colour given as four channel values and a width of
        /// 10.
        /// </summary>
        public Aurigma.GraphicsMill.Color Color = new RgbColor(255, 255, 61, 255);
        public float Width = 10f;

        #endregion

        #region Visitor

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        #endregion Visitor

        #region Equality Members

        protected bool Equals(PolylineItem other)
        {
            if (!base.Equals(other)
                || !Utils.EqualsOfColor(this.Color, other.Color)
                || !this.Width.Equals(other.Width)
                || this.SourcePoints.Count != other.SourcePoints.Count)
            {
                if(!RotatedRectangleF.AreEqual(GetTransformedRectangle(), other.GetTransformedRectangle(), 0.001))
                {
                    return false;
                }
            }

            // Points are compared pairwise up to the length of the shorter list, each pair within
            // a tolerance of 0.0001.
            for (int i = 0; i < this.SourcePoints.Count && i < other.SourcePoints.Count; i++)
            {
                if (!Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfPointF(this.SourcePoints[i], other.SourcePoints[i], 0.0001))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((PolylineItem)obj);
        }

        /// <summary>
        /// Combines the base hash, the point count, the colour and the width with the multiply-by-397
        /// and xor pattern. Unchecked lets the arithmetic wrap around instead of throwing on
        /// overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                // A null backing list hashes as count 0. Reading _points directly means
                // GetHashCode does not create the list.
                hashCode = (hashCode * 397) ^ ((_points != null) ? _points.Count : 0);
                hashCode = (hashCode * 397) ^ this.Color.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Width.GetHashCode();
                return hashCode;
            }
        }

        #endregion Equality Members
    }
}
