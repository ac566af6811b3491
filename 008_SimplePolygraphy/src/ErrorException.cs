using System;

namespace SimplePolygraphy
{
    /// <summary>
    /// An error that has only a message (sent to Application Insights by NLogWrapper)
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message) : base(message)
        {
        }
    }
}
