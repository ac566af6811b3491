/*
 * Image-not-found exception variant whose constructors pass the item name and image path, with an
 * optional message and inner exception, straight to the base class.
 */
using System;

namespace CustomersCanvas.Core.Exceptions
{
    public class ExternalImageNotFoundException : ImageNotFoundException
    {

        public ExternalImageNotFoundException(string itemName, string imagePath) : base(itemName, imagePath)
        {
        }

        public ExternalImageNotFoundException(string itemName, string imagePath, string message, Exception innerException) : base(itemName, imagePath, message, innerException)
        {
        }

    }
}
