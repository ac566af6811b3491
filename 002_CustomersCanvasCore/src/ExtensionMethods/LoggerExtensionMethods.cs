using NLog;

namespace CustomersCanvas.Core.ExtensionMethods
{
    public static class LoggerExtensionMethods
    {
        public static void DebugExt(this Logger logger, string message)
        {
            logger.Debug(message);
        }

        public static void InfoExt(this Logger logger, string message)
        {
            logger.Info(message);
        }

        public static void WarnExt(this Logger logger, string message)
        {
            logger.Warn(message);
        }
    }
}
