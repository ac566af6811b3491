using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Psd;
using Aurigma.GraphicsMill.Transforms;
using Autofac;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json.Linq;
using NLog;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;

namespace SimplePolygraphy.Code.Controllers
{
    // Inside the namespace, so that FileCache names the library's static accessor, not its type.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    /// <summary>
    /// Renders hi-res outputs, proof images and template thumbnails (api/Rendering). Rendered files go to the file cache;
    /// their URLs are those of its download action (api/userimages/download).
    /// </summary>
    public class RenderingController : ApiController
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IStatesService _statesService;
        private readonly TemplateConverter _templateConverter;
        private readonly StateSerializer _stateSerializer;

        public RenderingController(IStatesService statesService, TemplateConverter templateConverter, StateSerializer stateSerializer)
        {
            _statesService = statesService;
            _templateConverter = templateConverter;
            _stateSerializer = stateSerializer;
        }

        public class RenderingData
        {
            public string userId;

            public SpState state;

            public string stateId;

            public Dictionary<string, object> options;
        }

        public class FinishProductDesignResult
        {
            public string stateId;

            public IEnumerable<string> hiResOutputUrls;

            public IEnumerable<IEnumerable<string>> proofImageUrls;
        }

        /// <summary>
        /// The editor's finish: body {userId, stateId, state (the state JSON of the editor), options {forceProofImages, maxWidth, maxHeight}}.
        /// </summary>
        [HttpPost, ActionName("FinishProductDesign")]
        public async Task<HttpResponseMessage> Finish(JObject body)
        {
            try
            {
                if (body?["state"] == null)
                    return ControllerHelper.ErrorMessageToResponse("state is required.", HttpStatusCode.BadRequest);

                var data = new RenderingData
                {
                    userId = (string) body["userId"],
                    stateId = (string) body["stateId"],
                    state = _stateSerializer.Deserialize<SpState>(body["state"].ToString()),
                    options = body["options"]?.ToObject<Dictionary<string, object>>()
                };
                return ControllerHelper.ToJsonResponse(await FinishProductDesign(data, HttpContext.Current));
            }
            catch (Exception ex)
            {
                return WebApiExceptionHandler.WebApiExceptionToJsonResponse(ex, null, "Exception in FinishProductDesign");
            }
        }

        /// <summary>
        /// Saves the state, renders its hi-res outputs and, when options hold forceProofImages, its proof images.
        /// </summary>
        [NonAction]
        public Task<FinishProductDesignResult> FinishProductDesign(RenderingData data, HttpContext context)
        {
            var userId = string.IsNullOrWhiteSpace(data.userId) ? EditorInitController.GetDefaultUserId(context) : data.userId;
            var renderingConfig = RenderingConfig.Merge(RenderingConfig.GetDefault(), data.state.RenderingConfig);
            var product = Copy(data.state.Product);

            var stateId = _statesService.SaveState(userId, data.state, data.stateId);
            _logger.Info($"Finish of state {stateId} (user {userId})");

            var result = new FinishProductDesignResult
            {
                stateId = stateId,
                hiResOutputUrls = RenderHiResOutputs(product, renderingConfig).Select(path => GetFileUrl(context, path)).ToList()
            };
            if (Arg<bool>(data.options, "forceProofImages") == true)
                result.proofImageUrls = CreateProofImageUrls(context, product, renderingConfig, userId, stateId, data.options);

            return Task.FromResult(result);
        }

        /// <summary>
        /// Hi-res outputs: one PDF of all print areas, or one file per print area when the format holds one page
        /// or the config asks for separate files.
        /// </summary>
        private static IEnumerable<string> RenderHiResOutputs(Product product, RenderingConfig renderingConfig)
        {
            var printAreas = product.Surfaces.SelectMany(s => s.PrintAreas.Select(p => new { Surface = s, PrintArea = p })).ToList();
            if (printAreas.Count == 0)
                return new string[0];

            var first = renderingConfig.GetHiResOutputRendering(printAreas[0].Surface, printAreas[0].PrintArea);
            if (first.FileFormat == FileFormat.Pdf && renderingConfig.HiResOutputToSeparateFiles != true)
                return new[] { ProductRenderer.RenderHiResOutput(Copy(product), renderingConfig) };

            return printAreas.Select(p => ProductRenderer.RenderHiResOutput(Copy(product), renderingConfig,
                product.Surfaces.IndexOf(p.Surface), p.Surface.PrintAreas.IndexOf(p.PrintArea))).ToList();
        }

        /// <summary>Proof image URLs of the product: per surface, per mockup.</summary>
        /// <param name="args">maxWidth, maxHeight, resizeMode, interpolationMode of the images.</param>
        public static IEnumerable<IEnumerable<string>> CreateProofImageUrls(HttpContext context, Product product, RenderingConfig renderingConfig,
            string userId, string stateId, Dictionary<string, object> args)
        {
            _logger.Trace($"Proof images of state {stateId} (user {userId})");
            var maxSize = new Size(Arg<int>(args, "maxWidth") ?? ProductRenderer.ProofImageDefaultMaxSize,
                Arg<int>(args, "maxHeight") ?? ProductRenderer.ProofImageDefaultMaxSize);

            return product.Surfaces.Select((surface, surfaceIndex) => Enumerable.Range(0, Math.Max(1, surface.PreviewMockupsCount))
                .Select(mockupIndex => GetFileUrl(context, ProductRenderer.RenderProofImage(Copy(product), renderingConfig, surfaceIndex, mockupIndex,
                    maxSize, Arg<ResizeMode>(args, "resizeMode"), false, Arg<ResizeInterpolationMode>(args, "interpolationMode"))))
                .ToList()).ToList();
        }

        /// <summary>Whether the PSD file holds the merged (composite) image of its layers.</summary>
        public static bool IsPsdHasMergedImageFrame(string filePath)
        {
            using (ImageReader reader = new PsdReader(filePath))
                return reader.Frames.Count > 0;
        }

        /// <summary>Thumbnail of the template file (IDML by its product); returns its file cache id.</summary>
        [NonAction]
        public string RenderTemplateThumbnail(string filePath, int width, int height)
        {
            var format = ImageReader.RecognizeFormat(filePath);
            if (format == FileFormat.Idml || format == FileFormat.Unknown)
                return RenderTemplateThumbnailByProduct(filePath, width, height, false);

            var options = new ResizeOptions(FileCache.AddFile(filePath), new Size(width, height), Injector.Instance.Resolve<ColorManagement>());
            return new ImageResizer().GetThumbnail(options);
        }

        /// <summary>
        /// Thumbnail of the product built from the template file, or with fromMergedFrame of a PSD's merged image
        /// when it has one; returns its file cache id.
        /// </summary>
        [NonAction]
        public string RenderTemplateThumbnailByProduct(string filePath, int width, int height, bool fromMergedFrame)
        {
            if (fromMergedFrame && ImageReader.RecognizeFormat(filePath) == FileFormat.Psd && IsPsdHasMergedImageFrame(filePath))
                return RenderTemplateThumbnail(filePath, width, height);

            var product = _templateConverter.Convert(filePath);
            return AddToFileCache(ProductRenderer.RenderThumbnail(product, RenderingConfig.GetDefault(), 0, new Size(width, height)));
        }

        /// <summary>Thumbnails of designs (files: design ids); answers the URL of each by design id.</summary>
        [HttpGet]
        public HttpResponseMessage GetPsdThumbnails([FromUri] string[] files, int width, int height, bool fromMergedFrame = true)
        {
            if (files == null || files.Length == 0)
                return ControllerHelper.ErrorMessageToResponse("files is required.", HttpStatusCode.BadRequest);
            if (width <= 0 || height <= 0)
                return ControllerHelper.ErrorMessageToResponse("width and height must be positive.", HttpStatusCode.BadRequest);

            var context = HttpContext.Current;
            var urls = new Dictionary<string, string>();
            foreach (var file in files)
            {
                var filePath = ProductTemplatesController.GetDesignFilePath(file);
                if (filePath == null || !File.Exists(filePath))
                    return ControllerHelper.ErrorMessageToResponse($"Design {file} not found", HttpStatusCode.NotFound);

                urls[file] = GetFileUrl(context, null, RenderTemplateThumbnailByProduct(filePath, width, height, fromMergedFrame));
            }
            return ControllerHelper.ToJsonResponse(urls, resolver: new Newtonsoft.Json.Serialization.DefaultContractResolver());
        }

        internal static Product Copy(Product product)
        {
            var serializer = Injector.Instance.Resolve<StateSerializer>();
            return serializer.Deserialize<State>(serializer.Serialize(new State { Product = product })).Product;
        }

        /// <summary>Moves the rendered temporary file into the file cache; returns its id.</summary>
        internal static string AddToFileCache(string path)
        {
            try
            {
                return FileCache.AddFile(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>URL of the rendered temporary file (moved into the file cache) or of the file cache id.</summary>
        internal static string GetFileUrl(HttpContext context, string path, string fileId = null)
        {
            return $"{UrlUtil.GetApplicationUrl(context)}/api/userimages/download/{fileId ?? AddToFileCache(path)}";
        }

        private static T? Arg<T>(Dictionary<string, object> args, string key) where T : struct
        {
            if (args == null || !args.TryGetValue(key, out var value) || value == null)
                return null;
            if (value is T typed)
                return typed;
            return typeof(T).IsEnum
                ? (T) Enum.Parse(typeof(T), value.ToString(), true)
                : (T) System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
