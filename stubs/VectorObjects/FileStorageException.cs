// Stand-in for the vector-object library: the error of a file store (missing file, bad id).
using System;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class FileStorageException : Exception
    {
        public FileStorageException(string message)
            : base(message)
        {
        }

        public FileStorageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
