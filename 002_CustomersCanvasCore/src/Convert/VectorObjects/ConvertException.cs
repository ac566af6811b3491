using System;

namespace CustomersCanvas.Core.Convert.VectorObjects
{
    /// <summary>
    /// Represents exception that is raised if there was an error at the time of conversion.
    /// </summary>
    public class ConvertException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertException"/> class.
        /// </summary>
        public ConvertException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertException"/> class.
        /// </summary>
        public ConvertException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertException"/> class.
        /// </summary>
        public ConvertException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
