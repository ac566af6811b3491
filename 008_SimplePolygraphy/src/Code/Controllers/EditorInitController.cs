using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization.Json;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using SimplePolygraphy.Code.BaseEditor.UiConfiguration;
using SimplePolygraphy.Code.EditorInit;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using SimplePolygraphy.Code.Services;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// Initialises the editor (api/EditorInit): builds the product from templates or saved states and gathers the config the editor starts with.
    /// </summary>
    public class EditorInitController : ApiController
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IStatesService _statesService;
        private readonly IClientConfigJsonService _clientConfigService;
        private readonly IProductCachingService _productCachingService;
        private readonly TemplateConverter _templateConverter;
        private readonly UserInfoService _userInfoService;
        private readonly StateSerializer _stateSerializer;

        public EditorInitController(IStatesService statesService, IClientConfigJsonService clientConfigService, IProductCachingService productCachingService,
            TemplateConverter templateConverter, UserInfoService userInfoService, StateSerializer stateSerializer)
        {
            _statesService = statesService;
            _clientConfigService = clientConfigService;
            _productCachingService = productCachingService;
            _templateConverter = templateConverter;
            _userInfoService = userInfoService;
            _stateSerializer = stateSerializer;
        }

        public class EditorInitData
        {
            public Product Product;

            public RenderingConfig RenderingConfig;

            public string UserId;

            /// <summary>The saved state the product comes from, if any.</summary>
            public string StateId;

            /// <summary>Default config, client config and the config from the API, merged; its UserInfo is the checked user info.</summary>
            public PublicApiConfig Config;

            public JObject Translations;

            /// <summary>Thumbnails of the surfaces for the editor's first request that gives a maximum thumbnail size.</summary>
            public string[] SurfaceThumbnailUrls;
        }

        /// <summary>
        /// The user of requests that name none: in demo mode each session has its own user (demo_&lt;session id&gt;, whose
        /// folder Global removes when the session ends), otherwise the configured default user.
        /// </summary>
        public static string GetDefaultUserId(HttpContext context)
        {
            if (SpConfiguration.Instance.DemoModeEnabled && context?.Session != null)
                return "demo_" + context.Session.SessionID;

            return SpConfiguration.Instance.DefaultUserId;
        }

        /// <summary>
        /// The editor's start data; null when the product must first be converted from its templates (see <see cref="GetFirstInitData"/>).
        /// </summary>
        [NonAction]
        public EditorInitData GetInitData(RequestData data, HttpContext context)
        {
            return CreateInitData(data, context, false);
        }

        /// <summary>
        /// The editor's start data, converting the templates of the product definition when no product of them is cached.
        /// </summary>
        [NonAction]
        public EditorInitData GetFirstInitData(FirstRequestData data, HttpContext context, bool isFirstRequest)
        {
            var result = CreateInitData(data, context, true);
            if (isFirstRequest && data.MaxThumbnailWidth > 0 && data.MaxThumbnailHeight > 0)
            {
                var size = new Size(data.MaxThumbnailWidth.Value, data.MaxThumbnailHeight.Value);
                result.SurfaceThumbnailUrls = result.Product.Surfaces.Select((surface, i) => RenderingController.GetFileUrl(context,
                    ProductRenderer.RenderThumbnail(RenderingController.Copy(result.Product), result.RenderingConfig, i, size))).ToArray();
            }
            return result;
        }

        /// <summary>
        /// The start data of the editor. The body is the iframe API's request data, or holds the editor page's
        /// parameters as "queryParameters" (serialized) or "queryString" (as in the page URL).
        /// </summary>
        [HttpPost]
        [Route("api/EditorInit")]
        public HttpResponseMessage Init(JObject body)
        {
            try
            {
                if (body == null)
                    return ControllerHelper.ErrorMessageToResponse("Request data is required.", HttpStatusCode.BadRequest);

                var context = HttpContext.Current;
                var initData = GetFirstInitData(ToRequestData(body), context, true);

                var state = new SpState { Product = initData.Product, RenderingConfig = initData.RenderingConfig, UiConfig = initData.Config };
                return ControllerHelper.ToJsonResponse(new
                {
                    initData.UserId,
                    initData.StateId,
                    State = JObject.Parse(_stateSerializer.Serialize(state)),
                    initData.Translations,
                    initData.SurfaceThumbnailUrls
                });
            }
            catch (Exception ex)
            {
                return WebApiExceptionHandler.WebApiExceptionToJsonResponse(ex, null, "Exception in EditorInit");
            }
        }

        private static FirstRequestData ToRequestData(JObject body)
        {
            var queryString = (string) body["queryString"];
            var queryParameters = queryString != null
                ? new QueryParameters(HttpUtility.ParseQueryString(queryString)).Serialize()
                : (string) body["queryParameters"];

            // Colours (safety lines, spot colour containers) are read as the rest of the program reads them.
            var data = body.ToObject<FirstRequestData>(JsonSerializer.Create(new JsonSerializerSettings
                { Converters = { Injector.Instance.Resolve<Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter>() } }));
            return queryParameters == null
                ? data
                : new FirstRequestData(LegacyRequestDataConvertor.Convert(new LegacyRequestData(queryParameters)), data.MaxThumbnailWidth, data.MaxThumbnailHeight);
        }

        private EditorInitData CreateInitData(RequestData data, HttpContext context, bool convertTemplates)
        {
            var result = new EditorInitData { UserId = string.IsNullOrWhiteSpace(data.UserId) ? GetDefaultUserId(context) : data.UserId };

            var clientConfig = PublicApiConfig.Deserialize(_clientConfigService.Get());
            var apiConfig = data.ConfigFromApi?.ToObject<PublicApiConfig>();
            var config = Utils.Merge(PublicApiConfig.GetDefault(), clientConfig, apiConfig);
            config.FontList = FontList.Merge(PublicApiConfig.GetDefault().FontList, clientConfig?.FontList, apiConfig?.FontList);
            config.GalleryOnly = data.GalleryOnly ?? config.GalleryOnly;
            var renderingConfig = RenderingConfig.Merge(RenderingConfig.GetDefault(), config.Rendering?.ToRenderingConfig());

            if (data.States != null && data.States.Length > 0)
            {
                result.StateId = data.States.First();
                var state = _statesService.LoadState(result.UserId, result.StateId, out _);
                result.Product = state.Product;
                result.RenderingConfig = RenderingConfig.Merge(renderingConfig, state.RenderingConfig);
            }
            else if (data.ProductDefinition != null)
            {
                var parsed = new ProductDefinitionParser().Parse(data.ProductDefinition);
                var templates = parsed.Templates.ToList();
                result.Product = _productCachingService.GetCachedProduct(templates);
                if (result.Product == null)
                {
                    if (!convertTemplates)
                        return null;

                    _logger.Info($"Converting {templates.Count} templates (user {result.UserId})");
                    var converted = _templateConverter.Convert(templates);
                    _productCachingService.CacheProduct(templates, converted.Item1, converted.Item2);
                    result.Product = converted.Item1;
                }
                // The cached product holds no safety lines or crop marks (the templates' cache key leaves them out): each request adds its own.
                for (var i = 0; i < result.Product.Surfaces.Count; i++)
                {
                    var template = templates.ElementAtOrDefault(i) ?? templates.FirstOrDefault();
                    foreach (var printArea in result.Product.Surfaces[i].PrintAreas)
                    {
                        template?.SafetyLines?.ForEach(printArea.SafetyLines.Add);
                        template?.CropMarks?.ForEach(printArea.CropMarks.Add);
                    }
                }
                result.RenderingConfig = RenderingConfig.Merge(renderingConfig, parsed.RenderingConfig);

                result.Product.WatermarkConfig = result.Product.WatermarkConfig ?? config.Watermark;
                if (config.DefaultProductTheme != null && config.ProductThemes != null && config.ProductThemes.TryGetValue(config.DefaultProductTheme, out var theme))
                    ProductHandler.ApplyProductTheme(result.Product, theme, result.RenderingConfig);
            }
            else
            {
                throw ControllerHelper.CreateHttpResponseException("ProductDefinition or States is required.", HttpStatusCode.BadRequest);
            }

            config.UserInfo = _userInfoService.UpdateUserInfo(data.UserInfo, result.UserId, result.Product, result.RenderingConfig);
            result.Config = config;
            result.Translations = Translations.GetTranslationForLang(config.DefaultLanguage);
            return result;
        }
    }
}
