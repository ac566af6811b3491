/*
 * Exception type that carries a message and, through its second constructor, the inner exception
 * that caused it; both constructors only forward to Exception.
 */
using System;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class ModelComponentUpgradeConverterException : Exception
    {
        public ModelComponentUpgradeConverterException(string message) : base(message)
        {
        }

        public ModelComponentUpgradeConverterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
