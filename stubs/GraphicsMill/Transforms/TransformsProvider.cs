// Stand-in for the imaging library: transforms applied in place to a bitmap.
using System.Drawing;

namespace Aurigma.GraphicsMill.Transforms
{
    public class TransformsProvider
    {
        private readonly Bitmap _bitmap;

        internal TransformsProvider(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public void Resize(Size size, ResizeInterpolationMode interpolationMode, ResizeMode resizeMode) =>
            Apply(new Transforms.Resize(size, interpolationMode, resizeMode));

        public void Crop(Rectangle rectangle) => Apply(new Transforms.Crop(rectangle));

        public void Flip(FlipType type) => Apply(new Transforms.Flip(type));

        public void Rotate(float angle) => Apply(new Transforms.Rotate(angle));

        private void Apply(BitmapTransform transform) => _bitmap.TakeOver(transform.Apply(_bitmap));
    }
}
