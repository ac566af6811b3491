using System;
using System.Diagnostics;
using Microsoft.ApplicationInsights;
using NLog;

namespace SimplePolygraphy
{
    /// <summary>
    /// Loggwrapper för NLog och Applicatoin Insight
    /// </summary>
    public class NLogWrapper
    {
        /// <summary>
        /// TelemetryClient för Application Insight
        /// </summary>
        private TelemetryClient _appInsightsTelemetryClient;

        /// <summary>
        /// Initierar en ny instans av NLogWrapper
        /// </summary>
        public NLogWrapper()
        {
           // One telemetry client per wrapper instance. Only the Error overloads use it; trace and
           // warning messages go to NLog alone.
           _appInsightsTelemetryClient = new TelemetryClient();
        }

        /// <summary>
        /// Virtual method for write a tracemessage.
        /// This method are made virtual so it can be easy to override in unit tests
        /// </summary>
        /// <param name="message"></param>
        public virtual void Trace(string message)
        {
            // The stack trace is taken here so that frame 1 is the code that called Trace, not a
            // frame inside this class.
            GetLogger(new StackTrace(true)).Trace(message);
        }

        /// <summary>
        /// Virtual method for write a trace message with exception
        /// This method are made virtual so it can be easy to override in unit tests
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public virtual void Trace(string message, Exception ex)
        {
            GetLogger(new StackTrace(true)).TraceException(message, ex);
        }

        /// <summary>
        /// Virtual method for write a warningmessage.
        /// This method are made virtual so it can be easy to override in unit tests
        /// </summary>
        /// <param name="message"></param>
        public virtual void Warning(string message)
        {
            GetLogger(new StackTrace(true)).Warn(message);
        }

        /// <summary>
        /// Virtual method for write a warningmessage with exception.
        /// This method are made virtual so it can be easy to override in unit tests
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public virtual void Warning(string message, Exception ex)
        {
            GetLogger(new StackTrace(true)).WarnException(message, ex);
        }

        /// <summary>
        /// Virtual method for write a errormessage
        /// </summary>
        /// <param name="message"></param>
        public virtual void Error(string message)
        {
            // Only errors reach Application Insights. They are sent before the NLog write, wrapped
            // as an ErrorException that carries just the message.
            _appInsightsTelemetryClient.TrackException(new ErrorException(message), null, null);
            GetLogger(new StackTrace(true)).Error(message);
        }

        /// <summary>
        /// Virtual method for write a errormessage with exception.
        /// This method are made virtual so it can be easy to override in unit tests
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public virtual void Error(string message, Exception ex)
        {
            // The original exception reaches telemetry here; without one, only the message is sent.
            _appInsightsTelemetryClient.TrackException(ex ?? new ErrorException(message), null, null);
            GetLogger(new StackTrace(true)).ErrorException(message, ex);
        }

        /// <summary>
        /// Hämtar en logger, använder anropande metodens stacktrace för att namnge loggern
        /// </summary>
        /// <param name="stack">Stacktrace för anropande Log metod</param>
        /// <returns>Returnerar en logger</returns>
        private static Logger GetLogger(StackTrace stack)
        {
            // The logger is named after the caller frame's full text, not its type name, so each
            // call site gets its own logger name. With a single frame it falls back to this
            // class's logger.
            return stack.FrameCount > 1 ? LogManager.GetLogger(stack.GetFrame(1).ToString()) : LogManager.GetCurrentClassLogger();
        }
    }
}
