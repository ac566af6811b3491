// Stand-in for the imaging library: its exception types.
using System;

namespace Aurigma.GraphicsMill
{
    public class GMException : Exception
    {
        public GMException(string message) : base(message) { }
        public GMException(string message, Exception inner) : base(message, inner) { }
    }

    public class ColorSpaceNotSupportedException : GMException
    {
        public ColorSpaceNotSupportedException(string message) : base(message) { }
    }

    public class FontMissingException : GMException
    {
        public FontMissingException(string message) : base(message) { }
    }

    public class MediaCorruptedException : GMException
    {
        public MediaCorruptedException(string message, Exception inner) : base(message, inner) { }
    }

    public class MediaUnsupportedException : GMException
    {
        public MediaUnsupportedException(string message) : base(message) { }
    }

    public class ObjectEmptyException : GMException
    {
        public ObjectEmptyException(string message) : base(message) { }
    }

    public class UnexpectedException : GMException
    {
        public UnexpectedException(string message) : base(message) { }
        public UnexpectedException(string message, Exception inner) : base(message, inner) { }
    }
}
