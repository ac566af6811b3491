// Stand-in for the imaging library's PSD reader: channel planes to bitmaps, colours and vector masks.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Gdi = System.Drawing;
using Path = Aurigma.GraphicsMill.AdvancedDrawing.Path;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;

namespace Aurigma.GraphicsMill.Codecs.Psd
{
    internal static class PsdPixels
    {
        public static PixelFormat GetPixelFormat(PsdFile file, bool hasAlpha)
        {
            switch (file.ColorMode)
            {
                case PsdFile.ModeRgb:
                case PsdFile.ModeLab:
                case PsdFile.ModeIndexed:
                    return hasAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
                case PsdFile.ModeCmyk:
                    return hasAlpha ? PixelFormat.Format40bppAcmyk : PixelFormat.Format32bppCmyk;
                default:
                    return hasAlpha ? PixelFormat.Format16bppAgrayscale : PixelFormat.Format8bppGrayscale;
            }
        }

        public static ColorProfile GetColorProfile(PsdFile file) => file.IccProfile != null ? new ColorProfile(file.IccProfile) : null;

        public static Bitmap GetLayerBitmap(PsdFile file, PsdLayerRecord layer)
        {
            var format = GetPixelFormat(file, true);
            if (layer.Width <= 0 || layer.Height <= 0)
                return new Bitmap(1, 1, format) { DpiX = file.DpiX, DpiY = file.DpiY };

            var planes = new byte[file.ColorChannelCount][];
            byte[] alpha = null;
            foreach (var channel in layer.Channels)
            {
                if (channel.Id >= 0 && channel.Id < planes.Length)
                    planes[channel.Id] = file.DecodeLayerChannel(layer, channel);
                else if (channel.Id == -1)
                    alpha = file.DecodeLayerChannel(layer, channel);
            }
            return CreateBitmap(file, layer.Width, layer.Height, planes, alpha, format);
        }

        public static Bitmap GetCompositeBitmap(PsdFile file)
        {
            var planes = file.DecodeComposite() ?? throw new MediaUnsupportedException("The PSD file has no composite image.");
            var alpha = file.HasMergedAlpha && planes.Length > file.ColorChannelCount ? planes[file.ColorChannelCount] : null;
            return CreateBitmap(file, file.Width, file.Height, planes.Take(file.ColorChannelCount).ToArray(), alpha, GetPixelFormat(file, alpha != null));
        }

        /// <summary>Makes a bitmap from 8-bit planes in the document's colour mode (a missing plane reads as 0 ink / white).</summary>
        public static Bitmap CreateBitmap(PsdFile file, int width, int height, byte[][] planes, byte[] alpha, PixelFormat format)
        {
            var pixels = new int[width * height];
            var palette = file.ColorMode == PsdFile.ModeIndexed ? file.ColorModeData : null;
            var gray = format.ColorSpace == ColorSpace.Grayscale;
            byte Sample(int plane, int i) => plane < planes.Length && planes[plane] != null && i < planes[plane].Length ? planes[plane][i] : (byte)255;

            for (var i = 0; i < pixels.Length; i++)
            {
                int r, g, b;
                if (gray)
                {
                    r = g = b = Sample(0, i);
                }
                else
                {
                    switch (file.ColorMode)
                    {
                        case PsdFile.ModeRgb:
                            r = Sample(0, i);
                            g = Sample(1, i);
                            b = Sample(2, i);
                            break;
                        case PsdFile.ModeCmyk: // stored inverted: 255 = no ink
                            var k = Sample(3, i);
                            r = Sample(0, i) * k / 255;
                            g = Sample(1, i) * k / 255;
                            b = Sample(2, i) * k / 255;
                            break;
                        case PsdFile.ModeLab:
                            var rgb = PsdColors.LabToRgb(Sample(0, i) * 100f / 255f, Sample(1, i) - 128f, Sample(2, i) - 128f);
                            r = Clamp(rgb[0]);
                            g = Clamp(rgb[1]);
                            b = Clamp(rgb[2]);
                            break;
                        case PsdFile.ModeIndexed when palette != null && palette.Length >= 768:
                            var index = Sample(0, i);
                            r = palette[index];
                            g = palette[256 + index];
                            b = palette[512 + index];
                            break;
                        default:
                            r = g = b = Sample(0, i);
                            break;
                    }
                }
                var a = alpha != null && i < alpha.Length ? alpha[i] : 255;
                pixels[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }

            var image = new Gdi.Bitmap(width, height, Gdi.Imaging.PixelFormat.Format32bppArgb);
            var data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, Gdi.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                for (var y = 0; y < height; y++)
                    Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
            }
            finally
            {
                image.UnlockBits(data);
            }
            return new Bitmap(image, format, file.DpiX, file.DpiY);
        }

        private static int Clamp(float value) => (int)Math.Max(0, Math.Min(255, Math.Round(value)));
    }

    /// <summary>The composite (merged) image of the document: the image the reader gives as a plain image reader.</summary>
    internal sealed class PsdCompositeFrame : Frame
    {
        private readonly PsdFile _file;

        public PsdCompositeFrame(PsdFile file)
        {
            _file = file;
            Width = file.Width;
            Height = file.Height;
            DpiX = file.DpiX;
            DpiY = file.DpiY;
            PixelFormat = PsdPixels.GetPixelFormat(file, file.HasMergedAlpha);
            ColorProfile = PsdPixels.GetColorProfile(file);
        }

        internal override Bitmap GetBitmap() => PsdPixels.GetCompositeBitmap(_file);
    }

    internal static class PsdColors
    {
        public static Color Rgb(byte r, byte g, byte b) => new RgbColor(r, g, b);

        public static Color Cmyk(byte c, byte m, byte y, byte k) => new CmykColor(c, m, y, k);

        public static Color Lab(double l, double a, double b)
        {
            var rgb = LabToRgb((float)l, (float)a, (float)b);
            return new RgbColor(PsdDescriptorColors.ToByte(rgb[0]), PsdDescriptorColors.ToByte(rgb[1]), PsdDescriptorColors.ToByte(rgb[2]));
        }

        /// <param name="hue">Degrees.</param>
        /// <param name="saturation">Percent.</param>
        /// <param name="brightness">Percent.</param>
        public static Color Hsb(double hue, double saturation, double brightness)
        {
            double s = saturation / 100, v = brightness / 100, h = ((hue % 360) + 360) % 360 / 60;
            var i = (int)Math.Floor(h);
            double f = h - i, p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            double[] rgb;
            switch (i)
            {
                case 0: rgb = new[] { v, t, p }; break;
                case 1: rgb = new[] { q, v, p }; break;
                case 2: rgb = new[] { p, v, t }; break;
                case 3: rgb = new[] { p, q, v }; break;
                case 4: rgb = new[] { t, p, v }; break;
                default: rgb = new[] { v, p, q }; break;
            }
            return new RgbColor(PsdDescriptorColors.ToByte(rgb[0] * 255), PsdDescriptorColors.ToByte(rgb[1] * 255), PsdDescriptorColors.ToByte(rgb[2] * 255));
        }

        /// <summary>Colour of an extra channel's display information (a Photoshop colour structure).</summary>
        public static Color FromDisplayInfo(PsdExtraChannel channel)
        {
            var c = channel.ColorComponents;
            switch (channel.ColorSpace)
            {
                case 0:
                    return new RgbColor((byte)(c[0] / 257), (byte)(c[1] / 257), (byte)(c[2] / 257));
                case 1:
                    return Hsb(c[0] * 360.0 / 65536, c[1] * 100.0 / 65535, c[2] * 100.0 / 65535);
                case 2: // 0 = 100% ink
                    return new CmykColor((byte)(255 - c[0] / 257), (byte)(255 - c[1] / 257), (byte)(255 - c[2] / 257), (byte)(255 - c[3] / 257));
                case 7:
                    return Lab(c[0] / 100.0, (short)c[1] / 100.0, (short)c[2] / 100.0);
                case 8: // 0..10000, 10000 = black
                    var v = PsdDescriptorColors.ToByte(255 - c[0] * 255.0 / 10000);
                    return new RgbColor(v, v, v);
                default:
                    return new RgbColor(0, 0, 0);
            }
        }

        /// <summary>CIE L*a*b* (D50) to sRGB components (0..255, unclamped).</summary>
        public static float[] LabToRgb(float l, float a, float b)
        {
            double fy = (l + 16) / 116.0, fx = fy + a / 500.0, fz = fy - b / 200.0;
            Func<double, double> f = t => t * t * t > 0.008856 ? t * t * t : (t - 16 / 116.0) / 7.787;
            double x = 0.9642 * f(fx), y = f(fy), z = 0.8249 * f(fz);
            // Bradford adaptation D50 -> D65, then XYZ -> linear sRGB
            double x65 = 0.9555766 * x - 0.0230393 * y + 0.0631636 * z;
            double y65 = -0.0282895 * x + 1.0099416 * y + 0.0210077 * z;
            double z65 = 0.0122982 * x - 0.0204830 * y + 1.3299098 * z;
            double[] linear =
            {
                3.2404542 * x65 - 1.5371385 * y65 - 0.4985314 * z65,
                -0.9692660 * x65 + 1.8760108 * y65 + 0.0415560 * z65,
                0.0556434 * x65 - 0.2040259 * y65 + 1.0572252 * z65
            };
            return linear.Select(c => (float)(255 * (c <= 0.0031308 ? 12.92 * c : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055))).ToArray();
        }
    }

    /// <summary>Vector masks ('vmsk'/'vsms'): path records with knots in 8.24 fixed point, relative to the document size.</summary>
    internal static class PsdVectorMask
    {
        public static Path Read(byte[] block, int documentWidth, int documentHeight)
        {
            if (block == null || block.Length < 8)
                return null;

            var s = new PsdStream(block);
            s.ReadInt32(); // version
            s.ReadInt32(); // flags
            var path = new Path();
            var knots = new List<PointF[]>();
            var closed = false;
            var remaining = 0;

            void Flush()
            {
                if (knots.Count == 0)
                    return;
                path.MoveTo(knots[0][1].X, knots[0][1].Y);
                for (var i = 1; i < knots.Count; i++)
                    AddSegment(knots[i - 1], knots[i]);
                if (closed)
                {
                    var last = knots[knots.Count - 1];
                    if (last[2] != last[1] || knots[0][0] != knots[0][1])
                        AddSegment(last, knots[0]);
                    path.Close();
                }
                knots.Clear();
            }

            // A segment between two knots is straight when both its control points sit on their anchors.
            void AddSegment(PointF[] from, PointF[] to)
            {
                if (from[2] == from[1] && to[0] == to[1])
                    path.LineTo(to[1].X, to[1].Y);
                else
                    path.CurveTo(from[2].X, from[2].Y, to[0].X, to[0].Y, to[1].X, to[1].Y);
            }

            PointF ReadPoint()
            {
                var y = s.ReadInt32() / 16777216.0 * documentHeight;
                var x = s.ReadInt32() / 16777216.0 * documentWidth;
                return new PointF((float)x, (float)y);
            }

            while (s.End - s.Position >= 26)
            {
                var selector = s.ReadUInt16();
                var recordEnd = s.Position + 24;
                switch (selector)
                {
                    case 0: // closed subpath length record
                    case 3: // open subpath length record
                        Flush();
                        closed = selector == 0;
                        remaining = s.ReadUInt16();
                        break;
                    case 1:
                    case 2:
                    case 4:
                    case 5: // knots: preceding control point, anchor, leaving control point
                        if (remaining > 0)
                        {
                            knots.Add(new[] { ReadPoint(), ReadPoint(), ReadPoint() });
                            remaining--;
                        }
                        break;
                }
                s.Position = recordEnd;
            }
            Flush();
            return path;
        }
    }
}
