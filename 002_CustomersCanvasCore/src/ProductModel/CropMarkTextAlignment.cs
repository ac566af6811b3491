/*
 * Offers three horizontal alignment choices for crop mark text.
 */
using Aurigma.GraphicsMill;

namespace CustomersCanvas.Core.ProductModel
{
    public enum CropMarkTextAlignment
    {
        Left,
        Center,
        Right
    }
}
