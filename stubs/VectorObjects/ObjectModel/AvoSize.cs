// Stand-in for the vector-object library: an integer size that serialises as plain Width/Height.
namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class AvoSize
    {
        public AvoSize()
        {
        }

        public AvoSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public AvoSize(System.Drawing.Size size)
            : this(size.Width, size.Height)
        {
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public System.Drawing.Size ToSize()
        {
            return new System.Drawing.Size(Width, Height);
        }

        public override bool Equals(object obj)
        {
            var other = obj as AvoSize;
            return other != null && other.Width == Width && other.Height == Height;
        }

        public override int GetHashCode()
        {
            return (Width * 397) ^ Height;
        }
    }
}
