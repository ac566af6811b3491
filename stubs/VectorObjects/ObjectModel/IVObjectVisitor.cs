// Stand-in for the vector-object library: the visitor over the concrete object kinds.
namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>
    /// Every object kind's Accept calls the overload for its own type, and the Renderer's Painter
    /// implements all fourteen overloads to draw each kind.
    /// </summary>
    public interface IVObjectVisitor
    {
        void Visit(RectangleVObject rectangleVObject);
        void Visit(EllipseVObject ellipseVObject);
        void Visit(ImageVObject imageVObject);
        void Visit(CurvedTextVObject curvedTextVObject);
        void Visit(PlainTextVObject plainTextVObject);
        void Visit(BoundedTextVObject boundedTextVObject);
        void Visit(AutoScaledTextVObject autoScaledTextVObject);
        void Visit(PathBoundedTextVObject pathBoundedTextVObject);
        void Visit(PlaceholderVObject placeholderVObject);
        void Visit(LineVObject lineVObject);
        void Visit(DashedLineVObject dashedLineVObject);
        void Visit(PolylineVObject polylineVObject);
        void Visit(GridVObject gridVObject);
        void Visit(ShapeVObject shapeVObject);
    }
}
