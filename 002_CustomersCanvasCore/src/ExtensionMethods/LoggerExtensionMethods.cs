/*
 * Thin wrappers over NLog's Logger. Each one forwards to the level method of the same name after
 * WithCaller has prefixed the message with the caller's name.
 */
using System;
using NLog;

namespace CustomersCanvas.Core.ExtensionMethods
{
    /// <summary>
    /// Log calls that may name the calling method; the name goes in front of the message as "[caller] ".
    /// </summary>
    public static class LoggerExtensionMethods
    {
        public static void TraceExt(this Logger logger, string message, string caller = null)
        {
            logger.Trace(WithCaller(message, caller));
        }

        public static void DebugExt(this Logger logger, string message, string caller = null)
        {
            logger.Debug(WithCaller(message, caller));
        }

        public static void InfoExt(this Logger logger, string message, string caller = null)
        {
            logger.Info(WithCaller(message, caller));
        }

        public static void WarnExt(this Logger logger, string message, string caller = null)
        {
            logger.Warn(WithCaller(message, caller));
        }

        public static void ErrorExt(this Logger logger, string message, string caller = null)
        {
            logger.Error(WithCaller(message, caller));
        }

        /// <summary>
        /// The exception goes to NLog as its own argument, so its details are logged along with the
        /// prefixed message.
        /// </summary>
        public static void ErrorExt(this Logger logger, Exception exception, string message, string caller = null)
        {
            logger.Error(exception, WithCaller(message, caller));
        }

        private static string WithCaller(string message, string caller)
        {
            // A null or empty caller leaves the message unchanged; caller "Save" with message
            // "done" gives "[Save] done".
            return string.IsNullOrEmpty(caller) ? message : $"[{caller}] {message}";
        }
    }
}
