// Stand-in for the vector-object library: how a sepia tone is computed from an image.
namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects
{
    public enum SepiaAlgorithm
    {
        /// <summary>Each channel is a fixed mix of the red, green and blue of the source (colour matrix).</summary>
        Matrix,

        /// <summary>The luminance of the source tints a brown tone.</summary>
        Tint
    }
}
