/*
 * Models an ellipse whose geometry is stored only as SourcePath. The rectangle property is derived
 * from that path's bounds, and setting it rebuilds the path as an ellipse.
 */
using System.Drawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class EllipseItem : ShapeItem
    {
        public RectangleF SourceRectangle
        {
            get
            {
                return SourcePath.GetBounds();
            }
            
            set
            {
                // An empty rectangle is replaced with a 10 by 10 rectangle at the origin, so the
                // path never collapses to nothing.
                value = value != RectangleF.Empty 
                    ? value 
                    : new RectangleF(0,0,10,10);
        
                SourcePath = Path.CreateEllipsePath(value);
            }
        }

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
