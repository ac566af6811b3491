using System;

namespace SimplePolygraphy.Code.Mail
{
    /// <summary>
    /// A mail that could not be sent (bad configuration, unreadable template, SMTP failure)
    /// </summary>
    public class MailException : Exception
    {
        public MailException(string message) : base(message)
        {
        }

        public MailException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
