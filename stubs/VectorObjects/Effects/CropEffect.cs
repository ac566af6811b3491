// Stand-in for the vector-object library: cuts a rectangle (in pixels) out of an image.
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects
{
    public class CropEffect : BaseImageEffect
    {
        public override string Type
        {
            get { return "crop"; }
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>Size of the result: the rectangle clipped to the image (known once the effect ran).</summary>
        public int AfterCropWidth { get; private set; }

        public int AfterCropHeight { get; private set; }

        protected internal override Gdi.Bitmap Apply(Gdi.Bitmap image)
        {
            var area = Gdi.Rectangle.Intersect(new Gdi.Rectangle(X, Y, Width, Height), new Gdi.Rectangle(0, 0, image.Width, image.Height));
            if (area.Width <= 0 || area.Height <= 0)
                throw new System.ArgumentException("The crop rectangle lies outside the image.");

            AfterCropWidth = area.Width;
            AfterCropHeight = area.Height;
            var result = new Gdi.Bitmap(area.Width, area.Height, Gdi.Imaging.PixelFormat.Format32bppArgb);
            result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var g = Gdi.Graphics.FromImage(result))
            {
                g.CompositingMode = Gdi.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImage(image, new Gdi.Rectangle(0, 0, area.Width, area.Height), area, Gdi.GraphicsUnit.Pixel);
            }
            return result;
        }
    }
}
