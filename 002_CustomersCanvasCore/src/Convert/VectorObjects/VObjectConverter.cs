/*
 * Converts a graphics-library vector object into a product-model item using the visitor pattern.
 * Convert hands the object to Accept with this converter as the visitor, and the Visit overload
 * for the object's type stores its result in ConvertedItem, which Convert then returns. Each
 * overload builds the matching Meta item with a null argument and lets its RestoreItem read the
 * vector object. Text objects have PreventUpdate switched on for the duration of the visit.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using static CustomersCanvas.Core.Convert.VectorObjects.Meta;

namespace CustomersCanvas.Core.Convert.VectorObjects
{
    public class VObjectConverter : IVObjectVisitor
    {
        #region IVObjectVisitor Members

        public void Visit(RectangleVObject rectangleVObject)
        {
            ConvertedItem = new MetaRectangleItem(null).RestoreItem(rectangleVObject);
        }

        public void Visit(EllipseVObject ellipseVObject)
        {
            ConvertedItem = new MetaEllipseItem(null).RestoreItem(ellipseVObject);
        }

        public void Visit(ImageVObject imageVObject)
        {
            // Barcodes arrive as image objects, so the IsBarcode flag picks the barcode item; the
            // cast to BaseItem gives both branches of the conditional a common type.
            ConvertedItem = imageVObject.IsBarcode 
                ? new MetaBarcodeItem(null).RestoreItem(imageVObject) 
                : (BaseItem) new MetaImageItem(null).RestoreItem(imageVObject);
        }

        public void Visit(CurvedTextVObject curvedTextVObject)
        {
            ConvertedItem = new MetaCurvedTextItem(null).RestoreItem(curvedTextVObject);
        }

        public void Visit(PlainTextVObject plainTextVObject)
        {
            ConvertedItem = new MetaPlainTextItem(null).RestoreItem(plainTextVObject);
        }

        public void Visit(BoundedTextVObject boundedTextVObject)
        {
            ConvertedItem = new MetaBoundedTextItem(null).RestoreItem(boundedTextVObject);
        }

        public void Visit(AutoScaledTextVObject autoScaledTextVObject)
        {
            ConvertedItem = new MetaAutoScaledTextItem(null).RestoreItem(autoScaledTextVObject);
        }

        public void Visit(PathBoundedTextVObject pathBoundedTextVObject)
        {
            ConvertedItem = new MetaPathBoundedTextItem(null).RestoreItem(pathBoundedTextVObject);
        }

        public void Visit(PlaceholderVObject placeholderVObject)
        {
            ConvertedItem = new MetaPlaceholderItem(null).RestoreItem(placeholderVObject);
        }

        public void Visit(LineVObject lineVObject)
        {
            ConvertedItem = new MetaLineItem(null).RestoreItem(lineVObject);
        }

        public void Visit(DashedLineVObject dashedLineVObject)
        {
            ConvertedItem = new MetaDashedLineItem(null).RestoreItem(dashedLineVObject);
        }

        public void Visit(PolylineVObject polylineVObject)
        {
            ConvertedItem = new MetaPolylineItem(null).RestoreItem(polylineVObject);
        }

        public void Visit(GridVObject gridVObject)
        {
            ConvertedItem = new MetaGridItem(null).RestoreItem(gridVObject);
        }

        public void Visit(ShapeVObject shapeVObject)
        {
            ConvertedItem = new MetaShapeItem(null).RestoreItem(shapeVObject);
        }

        #endregion

        /// <summary>
        /// Shared state between Accept and Convert; it keeps the previous call's value until a
        /// Visit overload overwrites it.
        /// </summary>
        public BaseItem ConvertedItem { get; private set; }

        public BaseItem Convert(VObject vObject)
        {
            var textVObject = vObject as BaseTextVObject;
            // The cast yields null for non-text objects, so only text objects are flagged while
            // their properties are read.
            if (textVObject != null) textVObject.PreventUpdate = true;
            vObject.Accept(this);
            // Resets the flag so the text object updates normally once conversion is done.
            if (textVObject != null) textVObject.PreventUpdate = false;

            return ConvertedItem;
        }
    }
}
