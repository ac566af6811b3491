// Stand-in for the imaging library: options of the transforms.
namespace Aurigma.GraphicsMill.Transforms
{
    public enum FlipType
    {
        None,
        Horizontally,
        Vertically,
        Both
    }

    public enum ResizeMode
    {
        /// <summary>Exactly the given size.</summary>
        AllowDistortion,
        /// <summary>Fits inside the given size.</summary>
        MaxSizeMaintainingAspectRatio,
        /// <summary>Fits inside the given size, as MaxSizeMaintainingAspectRatio: its callers pass it with a maximum size.</summary>
        MinSizeMaintainingAspectRatio,
        /// <summary>The given size; a zero width or height follows the aspect ratio.</summary>
        Compatible,
        /// <summary>Fits inside the given size, enlarging or shrinking.</summary>
        Fit,
        /// <summary>Fits inside the given size, never enlarging.</summary>
        ShrinkOnly
    }

    public enum ResizeInterpolationMode
    {
        Auto,
        NearestNeighbor,
        Linear,
        Cubic,
        High
    }
}
