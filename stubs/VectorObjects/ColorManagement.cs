// Stand-in for the vector-object library: colour profiles per colour space and profile-free colour conversion through the imaging library.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>
    /// Profiles come from the files named by the appSettings keys RgbColorProfileFile, CmykColorProfileFile and
    /// GrayscaleColorProfileFile (paths as Configuration.GetAbsolutePath reads them); without one a bare profile of
    /// the colour space stands in. Conversions use the imaging library's formulas, not the profiles.
    /// </summary>
    public class ColorManagement
    {
        private static readonly ConditionalWeakTable<ColorProfile, byte[]> _knownProfileData = new ConditionalWeakTable<ColorProfile, byte[]>();
        private static readonly Lazy<ColorProfile> _defaultRgb = new Lazy<ColorProfile>(() => LoadProfile("RgbColorProfileFile", ColorSpace.Rgb));
        private static readonly Lazy<ColorProfile> _defaultCmyk = new Lazy<ColorProfile>(() => LoadProfile("CmykColorProfileFile", ColorSpace.Cmyk));
        private static readonly Lazy<ColorProfile> _defaultGrayscale = new Lazy<ColorProfile>(() => LoadProfile("GrayscaleColorProfileFile", ColorSpace.Grayscale));
        private static readonly Lazy<ColorProfile> _srgb = new Lazy<ColorProfile>(() => CreateBareProfile(ColorSpace.Rgb));

        public ColorManagement()
        {
            RgbColorProfile = GetDefaultRgbProfile();
            CmykColorProfile = GetDefaultCmykColorProfile();
            GrayscaleColorProfile = GetDefaultGrayscaleProfile();
        }

        public ColorProfile RgbColorProfile { get; set; }

        public ColorProfile CmykColorProfile { get; set; }

        public ColorProfile GrayscaleColorProfile { get; set; }

        /// <summary>Pixel format and profile of an image (or of a colour's target).</summary>
        public class ImageParams
        {
            public ImageParams(PixelFormat pixelFormat, ColorProfile colorProfile)
            {
                PixelFormat = pixelFormat;
                ColorProfile = colorProfile;
            }

            public PixelFormat PixelFormat { get; }

            public ColorProfile ColorProfile { get; }
        }

        /// <summary>Converts colours from one image's colour space into another colour space.</summary>
        public class Converter
        {
            private readonly ColorManagement _colorManagement;
            private readonly ImageParams _target;

            internal Converter(ColorManagement colorManagement, ImageParams source, ImageParams target)
            {
                _colorManagement = colorManagement;
                Source = source;
                _target = target;
            }

            public ImageParams Source { get; }

            public Color ConvertColor(Color color)
            {
                return ColorManagement.ConvertColor(_colorManagement, color, _target);
            }
        }

        public static ColorProfile GetDefaultRgbProfile()
        {
            return _defaultRgb.Value;
        }

        public static ColorProfile GetDefaultCmykColorProfile()
        {
            return _defaultCmyk.Value;
        }

        public static ColorProfile GetDefaultGrayscaleProfile()
        {
            return _defaultGrayscale.Value;
        }

        public static ColorProfile GetSrgbProfile()
        {
            return _srgb.Value;
        }

        public static ColorProfile GetDefaultProfile(ColorSpace colorSpace)
        {
            switch (colorSpace)
            {
                case ColorSpace.Rgb:
                case ColorSpace.Rgba32:
                    return GetDefaultRgbProfile();
                case ColorSpace.Cmyk:
                    return GetDefaultCmykColorProfile();
                case ColorSpace.Grayscale:
                    return GetDefaultGrayscaleProfile();
                default:
                    return null;
            }
        }

        /// <summary>The colour management's profile for the colour space, or the default one when it has none.</summary>
        public static ColorProfile GetProfile(ColorManagement colorManagement, ColorSpace colorSpace)
        {
            if (colorManagement == null)
                return GetDefaultProfile(colorSpace);
            switch (colorSpace)
            {
                case ColorSpace.Rgb:
                case ColorSpace.Rgba32:
                    return colorManagement.RgbColorProfile ?? GetDefaultRgbProfile();
                case ColorSpace.Cmyk:
                    return colorManagement.CmykColorProfile ?? GetDefaultCmykColorProfile();
                case ColorSpace.Grayscale:
                    return colorManagement.GrayscaleColorProfile ?? GetDefaultGrayscaleProfile();
                default:
                    return null;
            }
        }

        /// <summary>Same object, or same colour space and same profile data where the data is known.</summary>
        public static bool CompareProfiles(ColorProfile first, ColorProfile second)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null || first.ColorSpace != second.ColorSpace)
                return false;
            return _knownProfileData.TryGetValue(first, out var a) && _knownProfileData.TryGetValue(second, out var b) &&
                   a.SequenceEqual(b);
        }

        /// <summary>The pixel format (with alpha) used for content of the colour space.</summary>
        public static PixelFormat GetPixelFormat(ColorSpace colorSpace)
        {
            switch (colorSpace)
            {
                case ColorSpace.Cmyk:
                    return PixelFormat.Format40bppAcmyk;
                case ColorSpace.Grayscale:
                    return PixelFormat.Format16bppAgrayscale;
                case ColorSpace.Rgb:
                case ColorSpace.Rgba32:
                    return PixelFormat.Format32bppArgb;
                default:
                    throw new ColorSpaceNotSupportedException(string.Format("Color space {0} is not supported.", colorSpace));
            }
        }

        public static Color GetTransparentColor(ColorSpace colorSpace)
        {
            switch (colorSpace)
            {
                case ColorSpace.Cmyk:
                    return new CmykColor(0, 0, 0, 0, 0);
                case ColorSpace.Grayscale:
                    return new GrayscaleColor(0, 0);
                default:
                    return new RgbColor(0, 0, 0, 0);
            }
        }

        public static Color GetTransparentColor(PixelFormat pixelFormat)
        {
            return GetTransparentColor(pixelFormat.ColorSpace);
        }

        public static Color GetBlackColor(ColorSpace colorSpace)
        {
            switch (colorSpace)
            {
                case ColorSpace.Cmyk:
                    return new CmykColor(0, 0, 0, 255);
                case ColorSpace.Grayscale:
                    return new GrayscaleColor(0);
                default:
                    return new RgbColor(0, 0, 0);
            }
        }

        /// <summary>How the colour looks on screen: an RGB colour with the same alpha.</summary>
        public static RgbColor GetPreviewColor(ColorManagement colorManagement, Color color)
        {
            if (color == null)
                return null;
            return (RgbColor)ConvertColor(colorManagement, color, new ImageParams(PixelFormat.Format32bppArgb, GetSrgbProfile()));
        }

        public static Color ConvertColor(ColorManagement colorManagement, Color color, ImageParams target)
        {
            if (color == null)
                return null;
            if (target == null)
                throw new ArgumentNullException(nameof(target));

            var result = color.ColorSpace == target.PixelFormat.ColorSpace && !(color is SpotColor)
                ? color.CloneColor()
                : color.Convert(target.PixelFormat);
            if (target.PixelFormat.HasAlpha)
                result.A = color.A;
            result.Profile = target.ColorProfile ?? GetProfile(colorManagement, target.PixelFormat.ColorSpace);
            return result;
        }

        public static Converter GetColorConverter(ColorManagement colorManagement, ImageParams source, ColorSpace targetColorSpace)
        {
            var pixelFormat = GetPixelFormat(targetColorSpace);
            return new Converter(colorManagement, source, new ImageParams(pixelFormat, GetProfile(colorManagement, targetColorSpace)));
        }

        private static ColorProfile LoadProfile(string settingKey, ColorSpace colorSpace)
        {
            var file = ConfigurationManager.AppSettings[settingKey];
            if (!string.IsNullOrEmpty(file))
            {
                var path = Configuration.GetAbsolutePath(file);
                if (File.Exists(path))
                {
                    var data = File.ReadAllBytes(path);
                    var profile = new ColorProfile(data);
                    _knownProfileData.Add(profile, data);
                    return profile;
                }
                Configuration.Logger.Warning(string.Format("Color profile file {0} ({1}) not found.", path, settingKey));
            }
            return CreateBareProfile(colorSpace);
        }

        /// <summary>A profile that carries only an ICC header naming the colour space.</summary>
        private static ColorProfile CreateBareProfile(ColorSpace colorSpace)
        {
            var data = new byte[132];
            Action<int, uint> write = (offset, value) =>
            {
                data[offset] = (byte)(value >> 24);
                data[offset + 1] = (byte)(value >> 16);
                data[offset + 2] = (byte)(value >> 8);
                data[offset + 3] = (byte)value;
            };
            Action<int, string> writeTag = (offset, tag) => Encoding.ASCII.GetBytes(tag, 0, 4, data, offset);
            write(0, (uint)data.Length);
            write(8, 0x02100000);
            writeTag(12, colorSpace == ColorSpace.Cmyk ? "prtr" : "mntr");
            writeTag(16, colorSpace == ColorSpace.Cmyk ? "CMYK" : colorSpace == ColorSpace.Grayscale ? "GRAY" : "RGB ");
            writeTag(20, "XYZ ");
            writeTag(36, "acsp");
            var profile = new ColorProfile(data);
            _knownProfileData.Add(profile, data);
            return profile;
        }
    }
}
