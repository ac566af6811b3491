/*
 * Exception for a failed barcode generation that records the name of the item involved, next to
 * the message and the inner exception.
 */
using System;

namespace CustomersCanvas.Core.Exceptions
{
  public class BarcodeGenerationException : ApplicationException
  {
    /// <summary>
    /// Name of Item associated with exception.
    /// </summary>
    public string ItemName;

    public BarcodeGenerationException()
    {
    }

    public BarcodeGenerationException(string message, string itemName, Exception innerException) : base(message, innerException)
    {
      ItemName = itemName;
    }
  }
}
