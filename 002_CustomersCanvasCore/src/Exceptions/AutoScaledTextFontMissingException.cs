/*
 * Exception that carries the names of fonts found missing, with the usual three constructors; the
 * font list is not set by any constructor and is assigned afterwards through the property.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CustomersCanvas.Core.Exceptions
{
    public class AutoScaledTextFontMissingException : Exception
    {
        private IEnumerable<string> _missedFonts;

        public AutoScaledTextFontMissingException()
        {
        }

        public AutoScaledTextFontMissingException(string message)
            : base(message)
        {
        }

        public AutoScaledTextFontMissingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public IEnumerable<string> MissedFonts
        {
            // A null backing field, whether never set or set to null, is replaced by an empty
            // sequence, so readers never get null.
            get { return _missedFonts ?? (_missedFonts = Enumerable.Empty<string>()); }
            set { _missedFonts = value; }
        }
    }
}
