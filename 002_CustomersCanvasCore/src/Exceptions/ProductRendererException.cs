/*
 * Renderer failure exception that carries only a message and no inner exception.
 */
using System;

namespace CustomersCanvas.Core.Exceptions
{
  /// <summary>
  /// Renderer exception.
  /// </summary>
  public class ProductRendererException : Exception
  {
    public ProductRendererException(string message) : base(message)
    {
    }
  }
}
