/*
 * Data for an item backed by a stored smart object: DPI values, rectangle and size, storage id,
 * warp control points, a projective matrix and vector mask paths. Apart from visitor dispatch, its
 * only logic is Equals, which compares every field and checks arrays and the matrix by content.
 */
using System;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using PointF = System.Drawing.PointF;
using CustomersCanvas.Core.Convert.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Transforms;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class SmartItem : BaseItem
    {
        public float SourceDpi;

        public float SmartObjectDpi;

        public System.Drawing.Rectangle SmartObjectRectangle;

        public System.Drawing.Size SmartObjectSize;

        public string SmartObjectStorageId;

        public PointF[] WarpControlPoints;

        public Matrix ProjectiveTransform;

        //SmartItem "shape" definition. Each Path consist of points in item coordinates.
        public Path[] VectorMask;

        /// <summary>
        /// Double dispatch picks the visitor's SmartItem overload.
        /// </summary>
        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected bool Equals(SmartItem other)
        {
            var baseEqual = base.Equals(other);
            // The DPI values, rectangle and size must match exactly, with no tolerance.
            var sourceDpiEqual = SourceDpi.Equals(other.SourceDpi);
            var smartObjectDpiEqual = SmartObjectDpi.Equals(other.SmartObjectDpi);
            var smartObjectRectangleEqual = SmartObjectRectangle.Equals(other.SmartObjectRectangle);
            var smartObjectWidthEqual = SmartObjectSize.Equals(other.SmartObjectSize);
            // A null SmartObjectStorageId or VectorMask equals only another null.
            var smartObjectStorageIdEqual = string.Equals(SmartObjectStorageId, other.SmartObjectStorageId);
            // Warp points and, below, matrix elements are compared exactly and in order.
            var warpControlPointsEqual = (WarpControlPoints == null && other.WarpControlPoints == null) ||
                                     (WarpControlPoints != null && other.WarpControlPoints != null && WarpControlPoints.SequenceEqual(other.WarpControlPoints));
            var projectiveTransformEqual = ((ProjectiveTransform == null && other.ProjectiveTransform == null) ||
                                    (ProjectiveTransform != null && other.ProjectiveTransform != null && ProjectiveTransform.Elements.SequenceEqual(other.ProjectiveTransform.Elements)));
            // The same array reference, including both being null, counts as equal. Otherwise both
            // masks must have the same length before the paths are compared one by one.
            bool clipPathEqual = VectorMask == other.VectorMask ||
                                 (VectorMask != null && other.VectorMask != null && VectorMask.Length == other.VectorMask.Length);
            if (clipPathEqual && VectorMask != null)
            {
                for (int i = 0; i < VectorMask.Length; i++)
                {
                    // Indexing other.VectorMask is safe here because the lengths match or the
                    // arrays are the same. Example: with three paths each, if the second differs
                    // by more than 0.01, the loop stops at i = 1 with false.
                    if (!VectorMask[i].Equals(other.VectorMask[i], 0.01f))
                    {
                        clipPathEqual = false;
                        break;
                    }
                }
            }

            return baseEqual && sourceDpiEqual && smartObjectDpiEqual && smartObjectRectangleEqual &&
                   smartObjectWidthEqual && smartObjectStorageIdEqual && warpControlPointsEqual &&
                   projectiveTransformEqual && clipPathEqual;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((SmartItem) obj);
        }
    }
}
