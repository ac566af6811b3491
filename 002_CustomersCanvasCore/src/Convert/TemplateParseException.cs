/*
 * An exception that carries a message and, through its second constructor, a design name.
 * DesignName otherwise stays null.
 */
using System;

namespace CustomersCanvas.Core.Convert
{
    public class TemplateParseException : Exception
    {
        public string DesignName { get; set; }

        public TemplateParseException(string message) : base(message)
        { }

        public TemplateParseException(string message, string designName) : base(message)
        {
            DesignName = designName;
        }
    }
}
