/*
 * Exception for a missing font: it carries a message and inner cause, plus a public PSName field
 * that callers set separately.
 */
using System;

namespace CustomersCanvas.Core.Model
{
    public class FontNotFoundException : Exception
    {
        public string PSName;

        public FontNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
