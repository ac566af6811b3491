// Stand-in for the vector-object library: reads an image file (one page of a multi-page file) through the imaging library.
using System;
using System.IO;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Psd;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class CcImageReader : IDisposable
    {
        private readonly ImageReader _reader;
        private readonly Frame _frame;

        public CcImageReader(string fileName, int pageIndex = 0)
            : this(CreateReader(fileName), pageIndex)
        {
        }

        public CcImageReader(Stream stream, int pageIndex = 0)
            : this(CreateReader(stream), pageIndex)
        {
        }

        private CcImageReader(ImageReader reader, int pageIndex)
        {
            _reader = reader;
            var frames = reader.Frames;
            if (pageIndex < 0 || (pageIndex > 0 && pageIndex >= frames.Count))
            {
                reader.Dispose();
                throw new ArgumentOutOfRangeException(nameof(pageIndex), string.Format("The image has no page {0}.", pageIndex));
            }
            PageIndex = pageIndex;
            _frame = pageIndex > 0 ? frames[pageIndex] : null;
        }

        /// <summary>The imaging library's reader for the format of the file (PSD files get the PSD reader).</summary>
        public static ImageReader CreateReader(string fileName)
        {
            return ImageReader.RecognizeFormat(fileName) == FileFormat.Psd ? new PsdReader(fileName) : ImageReader.Create(fileName);
        }

        public static ImageReader CreateReader(Stream stream)
        {
            return ImageReader.RecognizeFormat(stream) == FileFormat.Psd ? new PsdReader(stream) : ImageReader.Create(stream);
        }

        /// <summary>The imaging library's reader of the file.</summary>
        public ImageReader Reader
        {
            get { return _reader; }
        }

        public int PageIndex { get; }

        public int PageCount
        {
            get { return System.Math.Max(1, _reader.Frames.Count); }
        }

        public FileFormat FileFormat
        {
            get { return _reader.FileFormat; }
        }

        public int Width
        {
            get { return _frame?.Width ?? _reader.Width; }
        }

        public int Height
        {
            get { return _frame?.Height ?? _reader.Height; }
        }

        public float DpiX
        {
            get { return _frame?.DpiX ?? _reader.DpiX; }
        }

        public float DpiY
        {
            get { return _frame?.DpiY ?? _reader.DpiY; }
        }

        public PixelFormat PixelFormat
        {
            get { return _frame?.PixelFormat ?? _reader.PixelFormat; }
        }

        /// <summary>A pipeline whose source is the image (the page); add transforms and a writer or bitmap, then run it.</summary>
        public Pipeline GetPipeline()
        {
            return new Pipeline { _frame ?? (PipelineElement)_reader };
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
