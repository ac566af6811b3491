/*
 * An exception type whose constructors pass a message, and optionally a causing exception,
 * straight to Exception.
 */
using System;

namespace SimplePolygraphy.Code
{ 
    public class FileStorageFileNotFound : Exception
    {
        public FileStorageFileNotFound(string message) : base(message)
        {
        }

        public FileStorageFileNotFound(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
