// Stand-in for the vector-object library: enumerations of the object model.
namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public enum TextAlignment
    {
        Left,
        Center,
        Right,
        Block,
        FullLeft,
        FullCenter,
        FullRight
    }

    public enum TextVerticalAlignment
    {
        Top,
        Center,
        Middle = Center,
        Bottom
    }

    /// <summary>How text of other objects flows around an object.</summary>
    public enum TextWrappingMode
    {
        None,
        Square,
        TopBottom,
        BoundingBoxRectWithoutTransformation,
        Always
    }

    public enum BlendMode
    {
        Normal,
        Multiply,
        Screen,
        Overlay,
        Darken,
        Lighten
    }

    public enum HintingMode
    {
        None,
        Light,
        Full
    }

    public enum ImageEffect
    {
        None,
        FlipHorizontal,
        FlipVertical,
        Mask,
        Barcode,
        ColorIndexes
    }

    public enum ImageSourceType
    {
        None,
        Bitmap,
        File,
        StorageId
    }

    /// <summary>How a layer is printed: the ordinary colour output or one ink/texture channel.</summary>
    public enum RenderingType
    {
        Normal,
        Regular = Normal,
        Default = Normal,
        SpotColor,
        Texture
    }

    public enum RotationType
    {
        None,
        Rotate0,
        Rotate90,
        Rotate180,
        Rotate270
    }
}
