// Stand-in for the imaging library: pixel formats (colour space, alpha, bits per pixel).
using System;

namespace Aurigma.GraphicsMill
{
    public sealed class PixelFormat : IEquatable<PixelFormat>
    {
        public static readonly PixelFormat FormatUnknown = new PixelFormat("FormatUnknown", ColorSpace.Unknown, false, 0);
        public static readonly PixelFormat Format8bppGrayscale = new PixelFormat("Format8bppGrayscale", ColorSpace.Grayscale, false, 8);
        public static readonly PixelFormat Format16bppAgrayscale = new PixelFormat("Format16bppAgrayscale", ColorSpace.Grayscale, true, 16);
        public static readonly PixelFormat Format24bppRgb = new PixelFormat("Format24bppRgb", ColorSpace.Rgb, false, 24);
        public static readonly PixelFormat Format32bppRgb = new PixelFormat("Format32bppRgb", ColorSpace.Rgb, false, 32);
        public static readonly PixelFormat Format32bppArgb = new PixelFormat("Format32bppArgb", ColorSpace.Rgb, true, 32);
        public static readonly PixelFormat Format32bppCmyk = new PixelFormat("Format32bppCmyk", ColorSpace.Cmyk, false, 32);
        public static readonly PixelFormat Format40bppAcmyk = new PixelFormat("Format40bppAcmyk", ColorSpace.Cmyk, true, 40);

        private readonly string _name;

        private PixelFormat(string name, ColorSpace colorSpace, bool hasAlpha, int bitsPerPixel)
        {
            _name = name;
            ColorSpace = colorSpace;
            HasAlpha = hasAlpha;
            BitsPerPixel = bitsPerPixel;
        }

        public ColorSpace ColorSpace { get; }

        public bool HasAlpha { get; }

        public int BitsPerPixel { get; }

        internal static PixelFormat For(ColorSpace colorSpace, bool hasAlpha)
        {
            switch (colorSpace)
            {
                case ColorSpace.Cmyk: return hasAlpha ? Format40bppAcmyk : Format32bppCmyk;
                case ColorSpace.Grayscale: return hasAlpha ? Format16bppAgrayscale : Format8bppGrayscale;
                case ColorSpace.Rgb:
                case ColorSpace.Rgba32: return hasAlpha ? Format32bppArgb : Format24bppRgb;
                default: return FormatUnknown;
            }
        }

        public bool Equals(PixelFormat other) => ReferenceEquals(this, other) ||
            other != null && other.ColorSpace == ColorSpace && other.HasAlpha == HasAlpha && other.BitsPerPixel == BitsPerPixel;

        public override bool Equals(object obj) => Equals(obj as PixelFormat);

        public override int GetHashCode() => ((int)ColorSpace * 397 ^ BitsPerPixel) * 2 + (HasAlpha ? 1 : 0);

        public static bool operator ==(PixelFormat a, PixelFormat b) => a?.Equals(b) ?? ReferenceEquals(b, null);

        public static bool operator !=(PixelFormat a, PixelFormat b) => !(a == b);

        public override string ToString() => _name;
    }
}
