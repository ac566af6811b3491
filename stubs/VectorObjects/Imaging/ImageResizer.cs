// Stand-in for the vector-object library: thumbnails of cached images (with editor effects) and PSD-to-TIFF conversion.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects;
using Aurigma.GraphicsMill.Codecs;
using Newtonsoft.Json;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class ResizeOptions
    {
        public ResizeOptions(string fileId, Size size, ColorManagement colorManagement, bool enlarge = false,
            bool keepAspectRatio = true, ImageEffect effect = ImageEffect.None, IEnumerable<BaseImageEffect> effects = null)
        {
            FileId = fileId;
            Size = size;
            ColorManagement = colorManagement;
            Enlarge = enlarge;
            KeepAspectRatio = keepAspectRatio;
            Effect = effect;
            Effects = effects?.ToList() ?? new List<BaseImageEffect>();
        }

        /// <summary>File cache id of the source image.</summary>
        public string FileId { get; }

        /// <summary>The box the thumbnail must fit in, in pixels.</summary>
        public Size Size { get; }

        public ColorManagement ColorManagement { get; }

        /// <summary>When false an image smaller than the box keeps its size.</summary>
        public bool Enlarge { get; }

        /// <summary>When false the image is stretched to the box.</summary>
        public bool KeepAspectRatio { get; }

        public ImageEffect Effect { get; }

        public IList<BaseImageEffect> Effects { get; }
    }

    public class ImageResizer
    {
        /// <summary>Makes the thumbnail (a PNG) in the file cache and returns its id.</summary>
        public string GetThumbnail(ResizeOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            var fileCache = Configuration.FileCache;
            var id = "thumbnail_" + Common.CalculateMD5(string.Join("|", options.FileId, options.Size.Width, options.Size.Height,
                         options.Enlarge, options.KeepAspectRatio, options.Effect, JsonConvert.SerializeObject(options.Effects))) + ".png";

            var format = fileCache.GetSourceImageParams(options.FileId).FileFormat;
            using (var source = format == FileFormat.Psd
                       ? ConvertPsdToTiff(fileCache.GetReadStream(options.FileId, true))
                       : fileCache.GetReadStream(options.FileId, true))
            using (var reader = new CcImageReader(source))
            {
                var pipeline = reader.GetPipeline();
                try
                {
                    // The effects run even when the thumbnail exists: they report what they found (e.g. auto-erase colours).
                    foreach (var effect in options.Effects)
                    {
                        foreach (var element in effect.GetPipelineElements(reader, pipeline, options.ColorManagement))
                            pipeline.Add(element);
                    }

                    if (fileCache.FileExists(id))
                        return id;

                    using (var image = BaseImageEffect.RunToGdiBitmap(pipeline))
                    {
                        if (options.Effect == ImageEffect.FlipHorizontal)
                            image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        else if (options.Effect == ImageEffect.FlipVertical)
                            image.RotateFlip(RotateFlipType.RotateNoneFlipY);

                        using (var thumbnail = Resize(image, options))
                            fileCache.WriteToStream(id, stream => thumbnail.Save(stream, Gdi.Imaging.ImageFormat.Png));
                    }
                }
                finally
                {
                    pipeline.DisposeAllElements();
                }
            }
            return id;
        }

        private static Gdi.Bitmap Resize(Gdi.Bitmap image, ResizeOptions options)
        {
            double scaleX = (double)options.Size.Width / image.Width, scaleY = (double)options.Size.Height / image.Height;
            if (options.KeepAspectRatio)
                scaleX = scaleY = System.Math.Min(scaleX, scaleY);
            if (!options.Enlarge)
            {
                scaleX = System.Math.Min(scaleX, 1);
                scaleY = System.Math.Min(scaleY, 1);
            }

            var width = System.Math.Max(1, (int)System.Math.Round(image.Width * scaleX));
            var height = System.Math.Max(1, (int)System.Math.Round(image.Height * scaleY));
            var result = new Gdi.Bitmap(width, height, Gdi.Imaging.PixelFormat.Format32bppArgb);
            result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var g = Gdi.Graphics.FromImage(result))
            {
                g.InterpolationMode = Gdi.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = Gdi.Drawing2D.PixelOffsetMode.HighQuality;
                g.DrawImage(image, new Rectangle(0, 0, width, height));
            }
            return result;
        }

        /// <summary>The merged image of a PSD file as a TIFF in memory; the source stream is closed.</summary>
        public static Stream ConvertPsdToTiff(Stream psdStream)
        {
            var result = new MemoryStream();
            using (psdStream)
            using (var reader = CcImageReader.CreateReader(psdStream))
            {
                using (var writer = new TiffWriter(result))
                    new Pipeline { reader, writer }.Run();
            }
            result.Position = 0;
            return result;
        }
    }
}
