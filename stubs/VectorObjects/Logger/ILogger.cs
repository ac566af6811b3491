// Stand-in for the vector-object library: the logging contract of the library.
using System;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Logger
{
    public interface ILogger
    {
        void Trace(string message, Exception exception = null);

        void Debug(string message, Exception exception = null);

        void Info(string message, Exception exception = null);

        void Warning(string message, Exception exception = null);

        void Error(string message, Exception exception = null);
    }
}
