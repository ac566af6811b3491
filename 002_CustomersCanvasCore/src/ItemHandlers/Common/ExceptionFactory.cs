using System;
using CustomersCanvas.Core.Exceptions;

namespace CustomersCanvas.Core.ItemHandlers.Common
{
  /// <summary>
  /// Exceptions thrown when a remote image cannot be had.
  /// </summary>
  public static class ExceptionFactory
  {
    /// <summary>
    /// The server refused the request or could not be reached.
    /// </summary>
    public static Exception BadRequest(string url, Exception innerException)
    {
      return new ExternalImageNotFoundException(null, url, $"Cannot download image '{url}': {innerException.Message}", innerException);
    }

    /// <summary>
    /// The download failed for another reason.
    /// </summary>
    public static Exception CanNotDownloadImage(Exception innerException)
    {
      return new ApplicationException($"Cannot download image: {innerException.Message}", innerException);
    }
  }
}
