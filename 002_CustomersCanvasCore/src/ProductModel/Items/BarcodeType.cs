/*
 * Enumerates barcode kinds, with a separate subtype list that includes None.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using ZXing;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public enum BarcodeType { QrVCard, QrPhone, QrUrl, LinearEan8, LinearEan13 };

    public enum BarcodeSubType { None, VCard, Phone, Url };
}
