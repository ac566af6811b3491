// Stand-in for the imaging library: colour spaces of colours, pixel formats and profiles.
namespace Aurigma.GraphicsMill
{
    public enum ColorSpace
    {
        Unknown,
        Rgb,
        Rgba32,
        Cmyk,
        Grayscale,
        /// <summary>Separate channels (process and spot inks); no colour converts into it.</summary>
        MultiChannel
    }
}
