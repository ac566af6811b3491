using System;

namespace CustomersCanvas.Core.Exceptions
{
  /// <summary>
  /// Token not found exception.
  /// </summary>
  public class TokenNotFoundException : ApplicationException
  {
    public string TokenId { get; private set; }

    public TokenNotFoundException(string tokenId)
    {
      TokenId = tokenId;
    }
  }
}
