using System;

namespace CustomersCanvas.Core.Exceptions
{
  /// <summary>
  /// CC argument exception.
  /// </summary>
  public class CcArgumentException : ArgumentException
  {
    /// <summary>
    /// Name of Item associated with exception.
    /// </summary>
    public string ItemName;

    public CcArgumentException(string message, string paramName, string itemName = null)
      : base(message, paramName)
    {
      ItemName = itemName;
    }
  }
}
