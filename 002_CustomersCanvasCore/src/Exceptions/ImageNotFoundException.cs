/*
 * Exception for an image that could not be found, recording the item name and the image path. The
 * short constructor builds the message "Image not found: <path>" and passes no inner exception.
 */
using System;

namespace CustomersCanvas.Core.Exceptions
{
  /// <summary>
  /// Image not found exception.
  /// </summary>
  public class ImageNotFoundException : ApplicationException
  {
    public string ItemName { get; private set; }

    public string ImagePath { get; private set; }

    public ImageNotFoundException(string itemName, string imagePath)
      : this(itemName, imagePath, $"Image not found: {imagePath}", null)
    {
    }

    public ImageNotFoundException(string itemName, string imagePath, string message, Exception innerException)
      : base(message, innerException)
    {
      ItemName = itemName;
      ImagePath = imagePath;
    }
  }
}
