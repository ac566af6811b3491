// Stand-in for the imaging library: one frame (page, layer) of an image file.
using System;

namespace Aurigma.GraphicsMill.Codecs
{
    public class Frame : PipelineElement
    {
        public virtual int Width { get; protected set; }

        public virtual int Height { get; protected set; }

        public virtual float DpiX { get; protected set; } = 72;

        public virtual float DpiY { get; protected set; } = 72;

        public virtual PixelFormat PixelFormat { get; protected set; } = PixelFormat.FormatUnknown;

        public virtual ColorProfile ColorProfile { get; protected set; }

        /// <summary>The frame's pixels as a new bitmap; readers that decode pixels override it.</summary>
        internal virtual Bitmap GetBitmap() =>
            throw new MediaUnsupportedException($"{GetType().Name} holds no decoded pixels.");

        internal override Bitmap Produce() => GetBitmap();
    }
}
