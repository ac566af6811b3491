/*
 * Serves image editing for files held in the library's file cache: previews with effects applied,
 * a contrasting color for auto-erase markers, and a processed copy stored back in the cache.
 * Effects arrive in ImageEditorData, as JSON in the query string for the GET actions or as a
 * posted body for ProcessImage. The GET actions hand the effects to ImageResizer. ProcessImage
 * chains each effect's pipeline elements between a reader and a temp-file writer, then registers
 * the result with FileCache. ColorManagement is resolved through Injector on each request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects;
using Aurigma.GraphicsMill.Codecs;
using Autofac;
using CustomersCanvas.Core;
using SimplePolygraphy.Code.Controllers;
using Newtonsoft.Json;

namespace SimplePolygraphy.Controllers
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    [ApiKeyAuthorizationFilter(false)]
    public class ImageEditorController : ApiController
    {
        [HttpGet]
        public HttpResponseMessage GetPreview(string id, int width, int height, string data)
        {
            // The id is checked before the sizes, so an unknown id returns 404 even when width or
            // height is also invalid.
            if (!FileCache.FileExists(id))
                return ControllerHelper.ErrorMessageToResponse(String.Format("Cannot find file with {0} id", id),
                    HttpStatusCode.NotFound);

            if (width <= 0)
                return ControllerHelper.ErrorMessageToResponse("width is out of the range of valid values",
                    HttpStatusCode.BadRequest);
            if (height <= 0)
                return ControllerHelper.ErrorMessageToResponse("height is out of the range of valid values",
                    HttpStatusCode.BadRequest);
            // Null or empty data means no effects, and dataObj?.Effects then passes null to
            // ResizeOptions.
            var dataObj = string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<ImageEditorData>(data);
            var options = new ResizeOptions(id, new System.Drawing.Size(width, height), Injector.Instance.Resolve<ColorManagement>(),
                false, true, ImageEffect.None, dataObj?.Effects);
            return ControllerHelper.CacheFileToResponse(new ImageResizer().GetThumbnail(options));
        }
        [HttpGet]
        public HttpResponseMessage GetContrastPixelColor(string id, string data)
        {
            // Black is the fallback when there is no auto-erase point. CreateContrastColor turns
            // black (S=0, L=0) into white, so the response is white with isLight true.
            var color = RgbColor.Black;

            var dataObj = string.IsNullOrEmpty(data) ? null : JsonConvert.DeserializeObject<ImageEditorData>(data);
            var cm = Injector.Instance.Resolve<ColorManagement>();
            var options = new ResizeOptions(id, new System.Drawing.Size(100, 100), cm, false, true, ImageEffect.None, dataObj?.Effects);
            new ImageResizer().GetThumbnail(options);
            // Only an AutoEraseEffect that is the last effect counts, and only its last point;
            // earlier auto-erase effects are ignored.
            var lastAutoErasePoint =
                (dataObj?.Effects?.LastOrDefault() as AutoEraseEffect)?.Points.LastOrDefault();
            if (lastAutoErasePoint != null)
            {
                // A non-RGB point color is converted through the color manager to 24bpp sRGB
                // before it is cast.
                color = lastAutoErasePoint.PointColor is RgbColor ? (RgbColor)lastAutoErasePoint.PointColor : (RgbColor)ColorManagement.ConvertColor(cm, lastAutoErasePoint.PointColor, new ColorManagement.ImageParams(PixelFormat.Format24bppRgb, ColorManagement.GetSrgbProfile()));
            }
            color = CreateContrastColor(color);
            // These are the Rec. 601 luma weights, so luminance runs from 0 to 255 and anything
            // above 128 is reported as light.
            var luminance = (0.299*color.R) + (0.587*color.G) + (0.114*color.B); 
            return ControllerHelper.ObjectToJsonResponse(new {color = Common.ConvertToWebColor(color), isLight = luminance>128});
        }

        /// <summary>
        /// A color with saturation below 0.2 becomes pure white when its lightness is under 0.4 and
        /// pure black otherwise. Any other color keeps its saturation and lightness and has its hue
        /// turned half a circle. For example, H=0.7 becomes 1.2, which wraps to 0.2.
        /// </summary>
        public static RgbColor CreateContrastColor(RgbColor color)
        {
            var hslColor = new HslColor(color);
            if (hslColor.S < 0.2)
                hslColor.L = hslColor.L < 0.4 ? 1 : 0;
            else
            {
                var newHue = hslColor.H + 0.5f;
                if (newHue > 1)
                    newHue -= 1;
                hslColor.H = newHue;
            }

            return hslColor.ToRgbColor();
        }

        [HttpPost]
        public HttpResponseMessage ProcessImage(string id, ImageEditorData data)
        {
            if (!FileCache.FileExists(id))
                return ControllerHelper.ErrorMessageToResponse(String.Format("Cannot find file with {0} id", id),
                    HttpStatusCode.NotFound);

            if (data == null)
                return ControllerHelper.ErrorMessageToResponse("Parameter data cannot be null",
                    HttpStatusCode.BadRequest);

            // The using blocks dispose the reader and then the source stream, which
            // GetSourceStream hands over to this method.
            using (var sourceStream = GetSourceStream(id))
            {
                using (var imageReader = new CcImageReader(sourceStream))
                {
                    var pipeline = imageReader.GetPipeline();
                    var width = imageReader.Width;
                    var height = imageReader.Height;

                    // Null means no element has limited the formats yet. The first element sets
                    // the list, and each later one intersects it, so {A,B} followed by {B,C}
                    // leaves {B}.
                    List<PixelFormat> supportedPixelFormats = null;
                    if (data.Effects != null && data.Effects.Any())
                    {
                        foreach (var effect in data.Effects)
                        {
                            foreach (var element in effect.GetPipelineElements(imageReader, pipeline,
                                Injector.Instance.Resolve<ColorManagement>()))
                            {
                                var interSect = (supportedPixelFormats == null)
                                    ? null
                                    : supportedPixelFormats
                                        .Intersect(element.SupportedPixelFormats)
                                        .ToList();
                                supportedPixelFormats = interSect ?? element.SupportedPixelFormats.ToList();

                                // Elements are appended in effect order, so effects apply in the
                                // order the list gives them.
                                pipeline.Add(element);
                            }
                            // Without a crop, the reported size is the source size; with several
                            // crops, the last one sets it.
                            if (effect is CropEffect)
                            {
                                width = (effect as CropEffect).AfterCropWidth;
                                height = (effect as CropEffect).AfterCropHeight;
                            }
                        }
                    }

                    var fileFormat = imageReader.FileFormat;
                    // && binds tighter than ||, so TIFF is chosen when an auto-erase effect meets
                    // a JPEG source, or when the source pixel format is not in the intersected
                    // formats.
                    if (data.Effects != null && data.Effects.OfType<AutoEraseEffect>().Any() &&
                        imageReader.FileFormat == FileFormat.Jpeg || (supportedPixelFormats != null && !supportedPixelFormats.Contains(imageReader.PixelFormat)))
                    {
                        fileFormat = FileFormat.Tiff;
                    }
                    var tempFilePath = Common.GetTempFilePath(fileFormat);
                    // The writer is added last, so it receives the output of every effect element.
                    pipeline.Add(ImageWriter.Create(tempFilePath));
                    try
                    {
                        pipeline.Run();
                        pipeline.DisposeAllElements();

                        // The response text carries the cache id of the written file together with
                        // the size tracked above.
                        var result = new {

                            id = FileCache.AddFile(tempFilePath, true),
                            sizes = new {
                                width = width,
                                height = height
                            }
                        };

                        // A failed delete is only logged, and the request still succeeds.
                        try
                        {
                            File.Delete(tempFilePath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning(String.Format("Unable to delete {0} file.", tempFilePath), ex);
                        }

                        return ControllerHelper.ObjectToTextResponse(result);
                    }
                    catch (Exception)
                    {
                        // When the run or caching fails, the temp file is removed and the
                        // exception is rethrown to the caller.
                        if (File.Exists(tempFilePath))
                            File.Delete(tempFilePath);
                        throw;
                    }
                    finally
                    {
                        // Disposal also runs in finally, so elements are released on the failure
                        // path as well.
                        pipeline.DisposeAllElements();
                    }
                }
            }
        }

        /// <summary>
        /// A PSD source is read through a TIFF stream made by ImageResizer.ConvertPsdToTiff, and
        /// its own cache stream is closed once conversion is done. Any other format is returned as
        /// the cache stream itself. Either way the caller disposes the result.
        /// </summary>
        private static System.IO.Stream GetSourceStream(string id)
        {
            if (FileCache.GetSourceImageParams(id, 0).FileFormat == FileFormat.Psd)
            {
                using (System.IO.Stream sourceStream = FileCache.GetReadStream(id, false))
                {
                    return ImageResizer.ConvertPsdToTiff(sourceStream);
                }
            }
            return FileCache.GetReadStream(id, false);
        }

        public class ImageEditorData
        {
            /// <summary>
            /// The field starts as an empty list, but deserialized input can still set it to null,
            /// which ProcessImage checks for.
            /// </summary>
            public List<BaseImageEffect> Effects = new List<BaseImageEffect>();
        }
    }
}
