// Stand-in for the vector-object library: image effects of the image editor, computed with System.Drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill.Codecs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects
{
    /// <summary>
    /// An effect applied to an image being read. In JSON an effect names its kind in "type" ("crop", "autoErase").
    /// </summary>
    [JsonConverter(typeof(ImageEffectJsonConverter))]
    public abstract class BaseImageEffect
    {
        /// <summary>The kind written to and read from JSON.</summary>
        public abstract string Type { get; }

        /// <summary>
        /// Applies the effect to what the pipeline gives so far. This stand-in computes the effect at once: the pipeline's
        /// elements are run and replaced by the resulting bitmap, so no further elements are returned.
        /// </summary>
        public IEnumerable<ImageEffectElement> GetPipelineElements(CcImageReader imageReader, Pipeline pipeline, ColorManagement colorManagement)
        {
            float dpiX = imageReader.DpiX, dpiY = imageReader.DpiY;
            using (var source = RunToGdiBitmap(pipeline))
            using (var result = Apply(source))
            {
                ReplaceSource(pipeline, imageReader, result ?? source, dpiX, dpiY);
            }
            return Enumerable.Empty<ImageEffectElement>();
        }

        /// <summary>The effect on a 32-bit ARGB image: a new image, or null when the image was changed in place.</summary>
        protected internal abstract Gdi.Bitmap Apply(Gdi.Bitmap image);

        /// <summary>Runs the pipeline into a System.Drawing bitmap (through PNG in memory).</summary>
        internal static Gdi.Bitmap RunToGdiBitmap(Pipeline pipeline)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new PngWriter(stream);
                pipeline.Add(writer);
                try
                {
                    pipeline.Run();
                }
                finally
                {
                    pipeline.Remove(writer);
                    writer.Dispose();
                }

                stream.Position = 0;
                using (var loaded = new Gdi.Bitmap(stream))
                {
                    var result = new Gdi.Bitmap(loaded.Width, loaded.Height, Gdi.Imaging.PixelFormat.Format32bppArgb);
                    result.SetResolution(loaded.HorizontalResolution, loaded.VerticalResolution);
                    using (var g = Gdi.Graphics.FromImage(result))
                        g.DrawImage(loaded, new Gdi.Rectangle(0, 0, loaded.Width, loaded.Height));
                    return result;
                }
            }
        }

        /// <summary>Empties the pipeline (disposing all but the reader's own source) and makes the image its new source.</summary>
        internal static void ReplaceSource(Pipeline pipeline, CcImageReader imageReader, Gdi.Bitmap image, float dpiX, float dpiY)
        {
            var readerSource = imageReader.GetPipeline().First();
            foreach (var element in pipeline.ToList())
            {
                pipeline.Remove(element);
                if (!ReferenceEquals(element, readerSource))
                    element.Dispose();
            }

            using (var stream = new MemoryStream())
            {
                image.Save(stream, Gdi.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var bitmap = new Bitmap(stream) { DpiX = dpiX, DpiY = dpiY };
                pipeline.Add(bitmap);
            }
        }
    }

    /// <summary>A pipeline element of an effect, with the pixel formats it accepts.</summary>
    public class ImageEffectElement : Pipeline
    {
        public IEnumerable<PixelFormat> SupportedPixelFormats { get; set; } = new[]
        {
            PixelFormat.Format24bppRgb, PixelFormat.Format32bppRgb, PixelFormat.Format32bppArgb
        };
    }

    /// <summary>Reads an effect of the kind named by "type" (or "$type", the class name also accepted).</summary>
    public class ImageEffectJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return typeof(BaseImageEffect).IsAssignableFrom(objectType);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var json = JObject.Load(reader);
            var type = (string)(json.GetValue("type", StringComparison.OrdinalIgnoreCase) ?? json["$type"]);
            BaseImageEffect effect;
            switch ((type ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "crop":
                case "cropeffect":
                    effect = new CropEffect();
                    break;
                case "autoerase":
                case "autoeraseeffect":
                    effect = new AutoEraseEffect();
                    break;
                default:
                    if (!objectType.IsAbstract)
                    {
                        effect = (BaseImageEffect)Activator.CreateInstance(objectType);
                        break;
                    }
                    throw new JsonSerializationException(string.Format("Unknown image effect type '{0}'.", type));
            }
            json.Remove("type");
            json.Remove("$type");
            using (var jsonReader = json.CreateReader())
                serializer.Populate(jsonReader, effect);
            return effect;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
