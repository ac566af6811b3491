// Stand-in for the imaging library: the renderer a canvas draws its objects with (implemented by the vector-object library).
namespace Aurigma.GraphicsMill.Templates
{
    public interface IRenderer
    {
    }
}
