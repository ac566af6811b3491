/*
 * Builds preview product states from a list of product definitions, each given either as a stored
 * state id or as an inline definition, and returns proof image URLs for them. GeneratePreview
 * checks the request, resolves the user id and an optional rendering config, calls
 * GetPreviewProducts, then builds URL arguments for each result. GetPreviewProducts derives a
 * deterministic id for each definition with GetPreviewStateId. When storage is enabled it reuses a
 * cached state stored under that id; otherwise it downloads external images and builds a fresh
 * state from editor init data. PreparePreviewState applies the theme and item data, then saves the
 * state either to the file cache or through the states service.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.ItemHandlers;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using PsdEditorDemo;
using SimplePolygraphy.Code.EditorInit;
using SimplePolygraphy.Code.Model;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;
using ItemsData = CustomersCanvas.Core.ProductModel.ItemsData;
using SimplePolygraphy.Code.Serialization;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// Generates preview images and product states for products.
    /// </summary>
    [RoutePrefix("api/Preview")]
    [ApiKeyAuthorizationFilter(false)]
    public class PreviewController : ApiController
    {
        #region Fields

        /// <summary>
        /// The states service is used to read stored state bytes for id hashing and to save states
        /// when the file cache is not used.
        /// </summary>
        private readonly IStatesService _statesService;
        private readonly IClientConfigJsonService _clientConfigService;
        private readonly EditorInitController _editorInitController;
        private readonly ITemplateConfigShortcutsService _shortcutsService;
        private readonly RemoteImageLoader _remoteImageLoader;

        #endregion

        #region .ctor

        public PreviewController(IStatesService statesService, IClientConfigJsonService clientConfigService, EditorInitController editorInitController, ITemplateConfigShortcutsService shortcutsService, RemoteImageLoader remoteImageLoader)
        {
            _statesService = statesService;
            _clientConfigService = clientConfigService;
            _editorInitController = editorInitController;
            _shortcutsService = shortcutsService;
            _remoteImageLoader = remoteImageLoader;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generates preview states for the product definitions and returns their proof image URLs as json.
        /// </summary>
        /// <remarks>
        /// This method can be used to generate previews in advance, so that when the product is opened in the editor, it opens faster.
        /// </remarks>
        [HttpPost]
        public async Task<HttpResponseMessage> GeneratePreview(GeneratePreviewRequest request)
        {
            try
            {
                // Holds one entry for each result from GetPreviewProducts, in the same order, and
                // each entry is the nested URL sequence returned by CreateProofImageUrls.
                var previewUrls = new List<IEnumerable<IEnumerable<string>>>();

                // A null body or a missing ProductDefinitions gives a 400 response before any
                // rendering work starts.
                if (request?.ProductDefinitions == null)
                    return ControllerHelper.ErrorMessageToResponse("ProductDefinitions is required.", HttpStatusCode.BadRequest);

                var cc = HttpContext.Current;

                // The default id is written back into the request, so the preview state ids and
                // the proof URLs built later all use the same user.
                if (string.IsNullOrWhiteSpace(request.UserId))
                    request.UserId = EditorInitController.GetDefaultUserId(cc);

                // This stays null unless a proof rendering is supplied, and a null config hashes
                // to 0 and lets PreparePreviewState fall back to the editor's config. When a proof
                // rendering is given, it is merged over the defaults with the hi-res output
                // rendering left null.
                RenderingConfig renderingConfig = null;
                if (request.PreviewOptions?.ProofImageRendering != null)
                    renderingConfig = RenderingConfig.Merge(RenderingConfig.GetDefault(), new RenderingConfig { DefaultProofRendering = request.PreviewOptions.ProofImageRendering, DefaultHiResOuputRendering = null });

                // Passing true makes the state ids carry the "preview_" prefix and sends states to
                // the file cache instead of the states service.
                var res = await GetPreviewProducts(request.ItemsData, request.ProductDefinitions, request.UserId, request.ProductTheme, request.ProductThemeName, renderingConfig, cc, previewStorageEnabled: true);

                foreach (var item in res)
                {
                    // Either dimension falls back to ProofImageDefaultMaxSize on its own when it
                    // is absent.
                    var args = new Dictionary<string, object>
                    {
                        ["maxWidth"] = request.PreviewOptions?.Width ?? ProductRenderer.ProofImageDefaultMaxSize,
                        ["maxHeight"] = request.PreviewOptions?.Height ?? ProductRenderer.ProofImageDefaultMaxSize
                    };

                    // Any requested mode other than Fit maps to ShrinkOnly.
                    if (request.PreviewOptions?.ResizeMode != null)
                        args["resizeMode"] = request.PreviewOptions.ResizeMode == ResizeMode.Fit
                                          ? Aurigma.GraphicsMill.Transforms.ResizeMode.Fit
                                          : Aurigma.GraphicsMill.Transforms.ResizeMode.ShrinkOnly;
                    if (request.PreviewOptions?.InterpolationMode != null)
                        args["interpolationMode"] = request.PreviewOptions.InterpolationMode;

                    var urls = RenderingController.CreateProofImageUrls(cc, item.State.Product, item.State.RenderingConfig, request.UserId, item.StateId, args);
                    previewUrls.Add(urls);
                }


                var result = ControllerHelper.ObjectToJsonResponse(previewUrls);
                // Client data is echoed back as a JSON header, and colors are serialized through
                // the vector-object color converter.
                if (request.ClientData != null)
                    result.Headers.Add("X-ClientData", Newtonsoft.Json.JsonConvert.SerializeObject(request.ClientData, new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter(null)));
                return result;
            }
            catch (Exception ex)
            {
                // Any exception from validation, state preparation or URL building becomes a 500
                // JSON response that still carries the client data.
                return WebApiExceptionHandler.WebApiExceptionToJsonResponse(ex, request?.ClientData, "Exception in GeneratePreview", HttpStatusCode.InternalServerError);
            }
        }

        internal class GetPreviewProductsResult
        {
            public string StateId { get; set; }
            public SpState State { get; set; }
        }

        /// <summary>
        /// Returns at most one result for each definition, and items that have neither a StateId
        /// nor a ProductDefinition are skipped without producing a result.
        /// </summary>
        internal async Task<IEnumerable<GetPreviewProductsResult>> GetPreviewProducts(ItemsData itemsData, ProductDefinitionsCollection productDefinitions, string userId, ProductThemeConfig productTheme, string productThemeName, RenderingConfig renderingConfig, HttpContext currentHttpContext, bool previewStorageEnabled)
        {
            var previewProducts = new List<GetPreviewProductsResult>();

            // An explicitly passed theme wins, and the theme name is looked up only when none is
            // given.
            productTheme = productTheme ?? _clientConfigService.GetProductTheme(productThemeName);
            // Missing inputs contribute 0, so their absence still feeds a fixed value into every
            // state id.
            var itemsDataHash = itemsData?.GetHashCode() ?? 0;
            var productThemeHash = productTheme?.GetHashCode() ?? 0;
            var renderingConfigHash = renderingConfig?.GetHashCode() ?? 0;

            foreach (var item in productDefinitions)
            {
                // The id is computed before the cache lookup, so identical inputs resolve to the
                // same cached entry.
                var previewStateId = PreviewController.GetPreviewStateId(item, itemsDataHash, productThemeHash, renderingConfigHash, userId, _shortcutsService, _statesService, previewStorageEnabled);

                if (previewStorageEnabled)
                {
                    // Check if previously generated state exists
                    var cachedPreview = FileCacheStateSerializer.Deserialize(userId, previewStateId, previewStorageEnabled);
                    // On a cache hit, both the image downloads and the state rebuild are skipped
                    // for this definition.
                    if (cachedPreview != null)
                    {
                        previewProducts.Add(new GetPreviewProductsResult
                        {
                            State = cachedPreview,
                            StateId = previewStateId
                        });
                        continue;
                    }
                }

                // This runs once for each definition that missed the cache, with the same item
                // data each time.
                DownloadExternalImages(itemsData);

                // A StateId takes precedence when a definition also carries a ProductDefinition.
                if (item.StateId != null)
                {
                    // Generate preview from stored states
                    var initRequestData = new RequestData { States = new[] { item.StateId }, UserId = userId };
                    var editorInitData = _editorInitController.GetInitData(initRequestData, currentHttpContext);
                    var state = PreparePreviewState(editorInitData, productTheme, itemsData, _remoteImageLoader, editorInitData.UserId, previewStateId, renderingConfig, previewStorageEnabled);
                    previewProducts.Add(new GetPreviewProductsResult
                    {
                        State = state,
                        StateId = previewStateId
                    });
                }

                else if (item.ProductDefinition != null)
                {
                    // Generate preview from the static product definition json
                    var editorInitRequestData = new RequestData { ProductDefinition = item.ProductDefinition, UserId = userId };
                    var editorInitData = _editorInitController.GetInitData(editorInitRequestData, currentHttpContext);
                    // When GetInitData yields nothing for an inline definition, the request is
                    // wrapped as first-request data and initialized through GetFirstInitData.
                    if (editorInitData == null)
                    {
                        var request = new FirstRequestData(editorInitRequestData, null, null);
                        editorInitData = _editorInitController.GetFirstInitData(request, currentHttpContext, false);
                    }
                    var state = PreparePreviewState(editorInitData, productTheme, itemsData, _remoteImageLoader, editorInitData.UserId, previewStateId, renderingConfig, previewStorageEnabled);
                    previewProducts.Add(new GetPreviewProductsResult
                    {
                        State = state,
                        StateId = previewStateId
                    });
                }
            }

            return previewProducts;
        }

        /// <summary>
        /// The id is an MD5 string over four 4-byte hashes followed by the definition's content
        /// bytes. For example, 16 hash bytes plus 200 template bytes give a 216-byte input, and any
        /// change in data, theme, config or content changes the id.
        /// </summary>
        internal static string GetPreviewStateId(ProductDefinitionsItem item, int itemsDataHash, int productThemeHash, int renderingConfigHash, string userId, ITemplateConfigShortcutsService shortcutsService, IStatesService statesService, bool previewStorageEnabled)
        {
            byte[] defninitionStateIdBytes = null;
            if (item.ProductDefinition != null && item.ProductDefinition.Surfaces != null)
            {
                // Concatenates the bytes of every parsed template in order, and Aggregate without
                // a seed throws on a definition that parses to no templates.
                defninitionStateIdBytes = new ProductDefinitionParser().Parse(item.ProductDefinition).Templates
                                                                       .Select(x => x.GetBytes(shortcutsService).ToList())
                                                                       .Aggregate((x, y) => { var parameterList = new List<byte>(); parameterList.AddRange(x); parameterList.AddRange(y); return parameterList; }).ToArray();
            }
            else if (item.StateId != null)
                defninitionStateIdBytes = statesService.GetStateFileBytes(userId, item.StateId);

            // The StateId hash is preferred, and the ProductDefinitionJson hash is used only when
            // there is no StateId.
            var previewStateIdHash = item.StateId?.GetHashCode() ?? item.ProductDefinitionJson.GetHashCode();

            var parameters = new List<byte>();
            // BitConverter emits each int as 4 bytes in machine byte order.
            parameters.AddRange(BitConverter.GetBytes(previewStateIdHash));
            parameters.AddRange(BitConverter.GetBytes(itemsDataHash));
            parameters.AddRange(BitConverter.GetBytes(productThemeHash));
            parameters.AddRange(BitConverter.GetBytes(renderingConfigHash));

            if (defninitionStateIdBytes != null)
                parameters.AddRange(defninitionStateIdBytes);

            var previewStateId = Md5Utils.ComputeFileIdString(parameters.ToArray());
            // With storage enabled, a hash string "abc" becomes "preview_abc", and otherwise the
            // bare hash is returned.
            return previewStorageEnabled ? $"preview_{previewStateId}" : $"{previewStateId}";
        }

        internal SpState PreparePreviewState(EditorInitController.EditorInitData editorInitData, ProductThemeConfig productTheme, ItemsData itemsData, RemoteImageLoader remoteImageLoader, string userId, string previewStateId, RenderingConfig renderingConfig, bool storeStateInCache)
        {
            // An explicit rendering config overrides the one from editor init, and the chosen
            // config is used both for applying changes and for the saved state.
            var effectiveRenderingConfig = renderingConfig ?? editorInitData.RenderingConfig;

            // The theme is applied before the item data, so data values are applied on top of
            // themed content.
            if (productTheme != null)
                ProductHandler.ApplyProductTheme(editorInitData.Product, productTheme, effectiveRenderingConfig);
            if (itemsData != null)
                ProductHandler.ApplyProductData(editorInitData.Product, itemsData, SpConfiguration.Instance.PublicGalleryFolderPath,
                    UserDataPathResolver.GetImageFolderPath(userId), remoteImageLoader, effectiveRenderingConfig);

            // The state wraps the product that was modified in place above.
            var state = new SpState(editorInitData.Product) { RenderingConfig = effectiveRenderingConfig };

            // Serialize takes the id by ref, and any value it writes back stays local, so callers
            // keep using the id they computed.
            if (storeStateInCache)
                FileCacheStateSerializer.Serialize(userId, state, ref previewStateId);
            else
                _statesService.SaveState(userId, state, previewStateId);

            return state;
        }

        /// <summary>
        /// Collects http image URLs from the root items and from each non-null surface, then
        /// downloads them in parallel and blocks until all downloads finish.
        /// </summary>
        internal void DownloadExternalImages(ItemsData itemsData)
        {
            if (itemsData == null) return;

            IEnumerable<string> urls = GetImageUrls(itemsData.RootItems);
            if (itemsData.Surfaces != null)
            {
                foreach (var surface in itemsData.Surfaces.Where(surface => surface.Value != null))
                    urls = urls.Union(GetImageUrls(surface.Value));
            }

            // Each download catches its own exception, including a malformed URI, and logs it, so
            // one failure neither stops the others nor fails the preview.
            Task.WaitAll(urls.Select(url => Task.Factory.StartNew(() =>
            {
                try
                {
                    _remoteImageLoader.DownloadImageToCache(new Uri(url));
                }
                catch (Exception ex)
                {
                    Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.Logger.Error($"Exception while downloading external image '{url}'", ex);
                }
            })).ToArray());
        }

        private IEnumerable<string> GetImageUrls(ItemDataCollection itemsData)
        {
            // Only values starting with "http", which includes "https", count as remote, and empty
            // or local image paths are ignored.
            return itemsData.Where(item => !string.IsNullOrEmpty(item.Value.Image) && item.Value.Image.StartsWith("http"))
                            .Select(item => item.Value.Image);
        }

        #endregion
    }
}
