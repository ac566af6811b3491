// Stand-in for the vector-object library: the logger that writes through NLog.
using System;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Logger
{
    public class NLogLogger : ILogger
    {
        private readonly NLog.ILogger _logger;

        public NLogLogger(string name = "VectorObjects")
        {
            _logger = NLog.LogManager.GetLogger(name);
        }

        public void Trace(string message, Exception exception = null)
        {
            _logger.Trace(exception, message);
        }

        public void Debug(string message, Exception exception = null)
        {
            _logger.Debug(exception, message);
        }

        public void Info(string message, Exception exception = null)
        {
            _logger.Info(exception, message);
        }

        public void Warning(string message, Exception exception = null)
        {
            _logger.Warn(exception, message);
        }

        public void Error(string message, Exception exception = null)
        {
            _logger.Error(exception, message);
        }
    }
}
