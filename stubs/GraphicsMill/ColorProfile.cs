// Stand-in for the imaging library: an ICC colour profile, read for its colour space and description only.
using System;
using System.IO;
using System.Text;

namespace Aurigma.GraphicsMill
{
    public class ColorProfile
    {
        public ColorProfile(string fileName) : this(File.ReadAllBytes(fileName))
        {
        }

        public ColorProfile(byte[] data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            // ICC header: bytes 16..19 name the data colour space.
            var signature = data.Length >= 20 ? Encoding.ASCII.GetString(data, 16, 4) : "";
            switch (signature)
            {
                case "CMYK": ColorSpace = ColorSpace.Cmyk; break;
                case "GRAY": ColorSpace = ColorSpace.Grayscale; break;
                case "RGB ": ColorSpace = ColorSpace.Rgb; break;
                default: ColorSpace = ColorSpace.Unknown; break;
            }
        }

        public ColorSpace ColorSpace { get; }

        internal byte[] Data { get; }
    }
}
