/*
 * Image-not-found exception variant that forwards the item name and image path to its base.
 */
namespace CustomersCanvas.Core.Exceptions
{
    public class ItemDataImageNotFoundException : ImageNotFoundException
    {

        public ItemDataImageNotFoundException(string itemName, string imagePath) : base(itemName, imagePath)
        {

        }

    }
}
