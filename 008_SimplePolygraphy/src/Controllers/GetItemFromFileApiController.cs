/*
 * Takes the first uploaded file of the request, stores it in the file cache and turns it into one
 * editor item. In Shape mode an SVG becomes a shape item from its outline, unless that outline is
 * empty; every other case loads the file as an image item. The vector object is then converted to
 * the product item model and serialized with SpProductJsonConverter, which can write a lone item.
 * Library and argument errors become a 400 response carrying the first line of the message.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.Convert.VectorObjects;
using Newtonsoft.Json;
using NLog;
using SimplePolygraphy.Code.Controllers;
using SimplePolygraphy.Code.Serialization.Converter;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;

namespace SimplePolygraphy.Controllers
{
    // Inside the namespace, so that FileCache names the library's static accessor, not its type.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    /// <summary>
    /// Turns an uploaded image into the editor's item (api/GetItemFromFileApi/GetItemFromFile): an image item at the image's
    /// own size, or a shape item of an SVG's outline (an SVG without shapes stays an image); written as the product's items
    /// are ("$type", camelCase).
    /// </summary>
    [ApiKeyAuthorizationFilter(false)]
    public class GetItemFromFileApiController : ApiController
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [HttpPost]
        public HttpResponseMessage GetItemFromFile(
            ImagePickerController.SvgActionMode svgAction = ImagePickerController.SvgActionMode.Vector, int pageIndex = 0)
        {
            var files = HttpContext.Current.Request.Files;
            // Only the first file is used. A request without files, or with an empty first file,
            // is refused before anything is cached.
            if (files.Count < 1 || files[0].ContentLength <= 0)
                return ControllerHelper.ErrorMessageToResponse("Invalid file", HttpStatusCode.BadRequest);

            VObject vObject = null;
            try
            {
                // The file is cached before it is read, so it stays in the cache even when reading
                // fails below.
                var storageId = FileCache.AddFile(Path.GetExtension(files[0].FileName), files[0].InputStream, true);
                if (svgAction == ImagePickerController.SvgActionMode.Shape &&
                    FileCache.GetSourceImageParams(storageId).FileFormat == FileFormat.Svg)
                {
                    using (var stream = FileCache.GetReadStream(storageId, true))
                    using (var svgReader = new SvgReader(stream))
                    {
                        var shape = ImagePickerController.CreateShapeItemFromSvg(svgReader);
                        // An SVG without shapes gives an empty path; vObject then stays null and
                        // the image branch below handles the file.
                        if (!shape.Path.IsEmpty)
                            vObject = shape;
                    }
                }

                if (vObject == null)
                {
                    // Created at the origin with zero size before the cached file is loaded into
                    // it.
                    var image = new ImageVObject(true, new PointF(0, 0), 0, 0);
                    image.LoadImage(storageId, pageIndex, true, false);
                    vObject = image;
                }
            }
            catch (Exception e) when (e is GMException || e is ArgumentException)
            {
                _logger.Error(e, e.Message);
                // The reason phrase takes one line only.
                return ControllerHelper.ErrorMessageToResponse($"Unable to read {files[0].FileName}: {e.Message.Split('\r', '\n')[0]}",
                    HttpStatusCode.BadRequest);
            }

            // Conversion and serialization run outside the try, so errors there are not turned
            // into a 400 response.
            var item = new VObjectConverter().Convert(vObject);
            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(JsonConvert.SerializeObject(item, new SpProductJsonConverter()))
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return result;
        }
    }
}
