/*
 * Models a rectangle shape whose rectangle is stored as a path. Reading SourceRectangle returns
 * the path's bounds, and writing it rebuilds the path.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;
using System.Drawing;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class RectangleItem : ShapeItem
    {
        public override RectangleF SourceRectangle
        {
            get { return SourcePath.GetBounds(); }
            set
            {
                // RectangleF.Empty is replaced by a 10 by 10 rectangle at the origin. A rectangle
                // with zero size but a non-zero position is not Empty and is kept as given.
                value = value != RectangleF.Empty ? value : new RectangleF(0, 0, 10, 10);
                SourcePath = Path.CreateRectanglePath(value);
            }
        }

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
    }
}
