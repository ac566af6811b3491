/*
 * Validation result type for barcode data, whose constructors pass the item, by name or as a
 * BaseItem, with the error flag and message to the base.
 */
using CustomersCanvas.Core.ProductModel.Items;

namespace CustomersCanvas.Core.Validators
{
    public class BarcodeDataValidationResult : ItemDataValidationResult
    {
        public BarcodeDataValidationResult(string itemName, bool error, string errorMessage) : base(itemName, error, errorMessage)
        {
        }
        public BarcodeDataValidationResult(BaseItem item, bool error, string errorMessage) : base(item, error, errorMessage)
        {
        }
    }
}
