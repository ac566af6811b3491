/*
 * Exception that wraps an underlying error with a message and offers only that one constructor.
 */
using System;

namespace CustomersCanvas.Core.Exceptions
{
    public class ProductThemeConfigSerializationException : Exception
    {
        public ProductThemeConfigSerializationException(string message, Exception error)
            : base(message, error)
        {
        }
    }
}
