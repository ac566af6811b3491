using CustomersCanvas.Core.Pdf.ImageUtility;
using Aurigma.GraphicsMill;
using CustomersCanvas.Core.Pdf.ImageUtility.ImageObjects;
using CustomersCanvas.Core.Pdf.ImageUtility.ImageProcessing;

namespace CustomersCanvas.Core.ProductModel
{
    public enum CropMarkTextAlignment
    {
        Left,
        Center,
        Right
    }
}
