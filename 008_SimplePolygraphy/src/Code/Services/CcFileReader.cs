/*
 * Opens a file on disk as a CcFile (name, stream, MIME type), optionally cropping and rotating it
 * first. With an empty crop area and no rotation, the file is streamed as-is. Otherwise the bitmap
 * is drawn onto a transparent 32-bit ARGB canvas the size of the crop, so that the crop centre
 * lands at the canvas centre. It is then optionally resized and re-encoded as an in-memory PNG. In
 * both paths the returned stream stays open, and closing it is up to the consumer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.Exceptions;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Model;
using Utils = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils;
using Bitmap = Aurigma.GraphicsMill.Bitmap;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;
using Path = System.IO.Path;

namespace SimplePolygraphy.Code.Services
{
    public class CcFileReader : ICcFileReader
    {
        public CcFile GetFile(string filePath, Rectangle cropArea, Size fileSize, float angle)
        {
            // A missing file throws CcArgumentException, and the message carries only the file
            // name, not the full path.
            if (!File.Exists(filePath))
            {
                throw new CcArgumentException(String.Format("File {0} does not exist.", Path.GetFileName(filePath)), "filePath");
            }

            // An angle within 0.0001 of zero counts as no rotation. The raw file is returned only
            // when both conditions hold.
            if (cropArea.IsEmpty && Utils.EqualsOfFloatNumbers(angle, 0, 0.0001))
            {
                // The FileStream is not disposed here; it belongs to the returned CcFile. The MIME
                // type is looked up from the file extension.
                return new CcFile(Path.GetFileName(filePath), new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read), MimeMapping.GetMimeMapping(filePath));
            }

            return Transform(filePath, cropArea, fileSize, angle);
        }

        private CcFile Transform(string filePath, Rectangle cropArea, Size fileSize, float angle)
        {
            using (var originalImage = new Bitmap(filePath))
            {
                // Images without alpha get a fully opaque alpha channel before being drawn onto
                // the transparent ARGB canvas.
                if (!originalImage.HasAlpha)
                {
                    originalImage.Channels.SetAlpha(1);
                }

                // A zero crop width or height falls back to the matching source dimension, so an
                // empty crop with a rotation gives a canvas as large as the source.
                var size = GetSize(cropArea.Size, originalImage.Width, originalImage.Height);
                using (var destinationImage = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb, RgbColor.Transparent))
                {
                    destinationImage.DpiX = originalImage.DpiX;
                    destinationImage.DpiY = originalImage.DpiY;

                    var sourceSize = new Size(originalImage.Width, originalImage.Height);
                    // The point is the crop centre relative to the image centre. For example, crop
                    // X=50, width 100 on a 400-wide image gives 50 + (100-400)/2 = -100, and
                    // 50+50-200 is also -100.
                    var point = GetSelectionPoint(cropArea, sourceSize);

                    if (!Utils.EqualsOfFloatNumbers(angle, 0, 0.0001))
                    {
                        originalImage.Transforms.Rotate(angle);
                        // The centre offset is rotated together with the image so it still points
                        // at the same content after the rotation.
                        point.Rotate(angle);
                    }

                    // This places the crop centre at the canvas centre, using the image width
                    // after rotation. Continuing the example without rotation: -(-100 +
                    // (400-100)/2) = -50, so source column 50 lands at canvas x 0.
                    float x = -(point.X + GetDiff(originalImage.Width, cropArea.Width));
                    float y = -(point.Y + GetDiff(originalImage.Height, cropArea.Height));

                    destinationImage.GetAdvancedGraphics().DrawImage(originalImage, x, y);

                    if (!fileSize.IsEmpty)
                    {
                        // Zero target dimensions fall back to the source size from before
                        // rotation. For example, fileSize 200x0 on a 400x300 source resizes to
                        // 200x300.
                        fileSize = GetSize(fileSize, sourceSize.Width, sourceSize.Height);
                        destinationImage.Transforms.Resize(fileSize, ResizeInterpolationMode.Auto, ResizeMode.Compatible);
                    }

                    var stream = new MemoryStream();
                    destinationImage.Save(stream, new PngSettings());
                    // The stream is rewound so that readers start at the first PNG byte.
                    stream.Position = 0;
                    return new CcFile(Path.GetFileName(filePath), stream, "image/png");
                }
            }
        }

        private Size GetSize(Size size, int sourceBitmapWidth, int sourceBitmapHeight)
        {
            var newWidth = size.Width != 0 ? size.Width : sourceBitmapWidth;
            var newHeight = size.Height != 0 ? size.Height : sourceBitmapHeight;

            return new Size(newWidth, newHeight);
        }


        private PointF GetSelectionPoint(Rectangle cropArea, Size bitmapSize)
        {
            float wDiff = GetDiff(cropArea.Width, bitmapSize.Width);
            float hDiff = GetDiff(cropArea.Height, bitmapSize.Height);

            return new PointF(cropArea.X + wDiff, cropArea.Y + hDiff);
        }

        /// <summary>
        /// This returns half of a minus b, and zero stays zero. For example, GetDiff(100, 400) =
        /// -150.
        /// </summary>
        private float GetDiff(int a, int b)
        {
            float diff = a - b;

            if (!Utils.EqualsOfFloatNumbers(diff, 0, 0.0001))
            {
                diff = diff / 2;
            }

            return diff;
        }
    }

    public class CcFile
    {
        public CcFile(string name, Stream stream, string mimeType)
        {
            Name = name;
            Stream = stream;
            MimeType = mimeType;
        }

        public string Name { get; }

        public Stream Stream { get; }

        public string MimeType { get; }
    }
}
