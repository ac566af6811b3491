// Stand-in for the imaging library: file formats that readers recognise and writers produce.
namespace Aurigma.GraphicsMill.Codecs
{
    public enum FileFormat
    {
        Unknown,
        Bmp,
        Gif,
        Jpeg,
        Jpg = Jpeg,
        Png,
        Tiff,
        Pdf,
        PDF = Pdf,
        Psd,
        Svg,
        Idml,
        /// <summary>The library's own raster format; written here as PNG.</summary>
        Gmp
    }
}
