/*
 * An exception type with no state of its own; each constructor passes its arguments unchanged to
 * the matching Exception constructor.
 */
using System;

namespace SimplePolygraphy.Code
{
    public class StateServiceException : Exception
    {
        public StateServiceException()
            : base()
        {
        }

        public StateServiceException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wrapping keeps the original failure reachable through InnerException.
        /// </summary>
        public StateServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
