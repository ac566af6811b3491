// Stand-in for the vector-object library: erases (makes transparent) the area of similar colour around given points.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects
{
    public class AutoEraseEffect : BaseImageEffect
    {
        public class AutoErasePoint
        {
            /// <summary>Position in pixels of the image the effect gets.</summary>
            public float X { get; set; }

            public float Y { get; set; }

            /// <summary>Largest difference of a channel (0..255) that still counts as the same colour.</summary>
            public int Tolerance { get; set; } = 32;

            /// <summary>The colour found at the point, set when the effect runs.</summary>
            [JsonIgnore]
            public Color PointColor { get; set; }
        }

        public override string Type
        {
            get { return "autoErase"; }
        }

        public List<AutoErasePoint> Points { get; set; } = new List<AutoErasePoint>();

        /// <summary>Flood fill from each point: connected pixels within the tolerance of the point's colour become transparent.</summary>
        protected internal override Gdi.Bitmap Apply(Gdi.Bitmap image)
        {
            int width = image.Width, height = image.Height;
            var data = image.LockBits(new Gdi.Rectangle(0, 0, width, height), Gdi.Imaging.ImageLockMode.ReadWrite, Gdi.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new int[width * height];
                for (var row = 0; row < height; row++)
                    Marshal.Copy(data.Scan0 + row * data.Stride, pixels, row * width, width);

                foreach (var point in Points)
                {
                    int x = (int)point.X, y = (int)point.Y;
                    if (x < 0 || y < 0 || x >= width || y >= height)
                        continue;
                    var seed = pixels[y * width + x];
                    point.PointColor = new RgbColor(seed);
                    Erase(pixels, width, height, x, y, seed, point.Tolerance);
                }

                for (var row = 0; row < height; row++)
                    Marshal.Copy(pixels, row * width, data.Scan0 + row * data.Stride, width);
            }
            finally
            {
                image.UnlockBits(data);
            }
            return null;
        }

        private static void Erase(int[] pixels, int width, int height, int x, int y, int seed, int tolerance)
        {
            var visited = new bool[pixels.Length];
            var stack = new Stack<int>();
            stack.Push(y * width + x);
            while (stack.Count > 0)
            {
                var index = stack.Pop();
                if (visited[index] || !IsSimilar(pixels[index], seed, tolerance))
                    continue;
                visited[index] = true;
                pixels[index] &= 0x00FFFFFF;
                int px = index % width, py = index / width;
                if (px > 0) stack.Push(index - 1);
                if (px < width - 1) stack.Push(index + 1);
                if (py > 0) stack.Push(index - width);
                if (py < height - 1) stack.Push(index + width);
            }
        }

        private static bool IsSimilar(int argb, int seed, int tolerance)
        {
            for (var shift = 0; shift <= 24; shift += 8)
            {
                if (System.Math.Abs(((argb >> shift) & 0xFF) - ((seed >> shift) & 0xFF)) > tolerance)
                    return false;
            }
            return true;
        }
    }
}
