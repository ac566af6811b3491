/*
 * Models a locked grid of lines: its column and row counts, steps, line width and per-direction
 * colours. Its placed rectangle is obtained by converting the item to a vector object. Equality
 * compares the grid settings together with that rectangle.
 */
using System.Drawing;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;
using PointF = System.Drawing.PointF;
using Color = Aurigma.GraphicsMill.Color;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class GridItem : Item
    {
        public float LineWidth = 1;

        public int Cols = 3;
        public int Rows = 3;

        public float StepX = 1;
        public float StepY = 1;

        public Color HorizontalLineColor = RgbColor.Black;
        public Color VerticalLineColor = RgbColor.Black;

        public Unit LinesUnit;

        /// <summary>
        /// Recomputed on every read by running the item converter relative to the print area. No
        /// rectangle is stored on the item.
        /// </summary>
        public RotatedRectangleF Rectangle
        {
            get
            {
                var res = GetCorrespondingVObject(true);
                return res.Rectangle;
            }
        }

        public PointF Location { get; set; }

        /// <summary>
        /// The getter always returns true and the setter discards its value, so a grid stays locked
        /// even after deserialisation or assignment.
        /// </summary>
        public override bool Locked
        {
            get { return true; }
            set { }
        }

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// LinesUnit and Location are not compared. StepX and StepY must match exactly, while
        /// LineWidth allows 0.0001. Each side's rectangle comes from a fresh conversion and must
        /// match within 0.001.
        /// </summary>
        protected bool Equals(GridItem other)
        {
            return base.Equals(other) &&
                   Utils.EqualsOfFloatNumbers(LineWidth, other.LineWidth, 0.0001) &&
                   Cols == other.Cols &&
                   Rows == other.Rows &&
                   StepX.Equals(other.StepX) &&
                   StepY.Equals(other.StepY) &&
                   Utils.EqualsOfColor(VerticalLineColor, other.VerticalLineColor) &&
                   Utils.EqualsOfColor(HorizontalLineColor, other.HorizontalLineColor) &&
                   RotatedRectangleF.AreEqual(GetTransformedRectangle(), other.GetTransformedRectangle(), 0.001);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((GridItem) obj);
        }
    }
}
