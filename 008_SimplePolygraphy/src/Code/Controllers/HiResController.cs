/*
 * Turns a batch of product definitions into high-resolution output URLs. GenerateHiRes resolves
 * the user id, optionally merges a rendering config over the defaults, and obtains products from
 * PreviewController. It then passes each product's state to
 * RenderingController.FinishProductDesign in turn and collects the state id and URLs into one
 * list. Request ClientData is echoed in an X-ClientData header, and any exception becomes a 500
 * JSON response carrying the same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Data;
using Newtonsoft.Json;
using PsdEditorDemo;
using ProductModel = CustomersCanvas.Core.ProductModel;
using SimplePolygraphy.Code.Model;
using SimplePolygraphy.Code.Serialization;

namespace SimplePolygraphy.Code.Controllers
{
    [RoutePrefix("api/HiRes")]
    [ApiKeyAuthorizationFilter(false)]
    public class HiResController : ApiController
    {
        private readonly RenderingController _renderingController;
        private readonly PreviewController _previewController;

        public HiResController(RenderingController renderingController, PreviewController previewController)
        {
            _renderingController = renderingController;
            _previewController = previewController;
        }

        /// <summary>
        /// Both members are nullable; leaving either out means no forced proofs and no merged
        /// rendering config.
        /// </summary>
        public class HiResOptions
        {
            public bool? RenderProofImages { get; set; }
            public RenderingConfig RenderingConfig { get; set; }
        }
        
        public class HiResResponseItem
        {
            public string StateId { get; set; }
            public string[] HiResUrls { get; set; }
        }

        /// <summary>
        /// Used only when proofs were requested, so ProofImageUrls appears in the JSON only in that
        /// case.
        /// </summary>
        public class HiResResponseItemWithProof : HiResResponseItem
        {
            public IEnumerable<IEnumerable<string>> ProofImageUrls { get; set; }
        }

        /// <summary>
        /// Serialized as a JSON array holding one item per product returned by GetPreviewProducts.
        /// </summary>
        public class GenerateHiResResponse : List<HiResResponseItem>
        {
        }

        public class GenerateHiResRequest
        {
            public HiResOptions HiResOptions { get; set; }
            [JsonConverter(typeof(ProductDefinitionsCollectionConverter))]
            public ProductDefinitionsCollection ProductDefinitions { get; set; }
            public ProductThemeConfig ProductTheme { get; set; }
            public string ProductThemeName { get; set; }
            public ProductModel.ItemsData ItemsData { get; set; }
            public string UserId { get; set; }
            public object ClientData { get; set; }
        }

        [HttpPost]
        public async Task<HttpResponseMessage> GenerateHiRes(GenerateHiResRequest request)
        {
            try
            {
                var response = new GenerateHiResResponse();
                // A null request or missing definitions yields 400 before any preview or rendering
                // work starts.
                if (request?.ProductDefinitions == null)
                {
                    return ControllerHelper.ErrorMessageToResponse("ProductDefinitions is required.", HttpStatusCode.BadRequest);
                }

                var httpContext = System.Web.HttpContext.Current;
                
                // A null, empty or whitespace userId is replaced by a default derived from the
                // current HttpContext, and the request is modified in place.
                if (string.IsNullOrWhiteSpace(request.UserId))
                {
                    request.UserId = EditorInitController.GetDefaultUserId(httpContext);
                }

                // Stays null when no config is supplied, and null is then passed to
                // GetPreviewProducts. Otherwise Merge is called with the defaults first and the
                // request's config second.
                RenderingConfig mergedRenderingConfig = null; 
                if (request.HiResOptions?.RenderingConfig != null)
                {
                    var hiresRenderingConfig = request.HiResOptions?.RenderingConfig;
                    mergedRenderingConfig = RenderingConfig.Merge(RenderingConfig.GetDefault(), hiresRenderingConfig);
                }

                var products = await _previewController.GetPreviewProducts(request.ItemsData, request.ProductDefinitions, request.UserId, request.ProductTheme, request.ProductThemeName, mergedRenderingConfig, httpContext, false);
                foreach (var product in products)
                {
                    var data = new RenderingController.RenderingData
                    {
                        userId = request.UserId,
                        state = product.State,
                        stateId = product.StateId,
                        options = new Dictionary<string, object>()
                    };

                    // Only an explicit true forces proofs; false or null leave the options
                    // dictionary empty.
                    var forceProof = false;
                    if (request.HiResOptions?.RenderProofImages != null)
                    {
                        if (request.HiResOptions.RenderProofImages.Value)
                        {
                            forceProof = true;
                            data.options["forceProofImages"] = true;
                        }
                    }

                    var hiResUrls = await _renderingController.FinishProductDesign(data, httpContext);

                    // For example, RenderProofImages=true builds a HiResResponseItemWithProof
                    // carrying proofImageUrls; any other value builds the base item.
                    var item = !forceProof ? new HiResResponseItem() : new HiResResponseItemWithProof
                    {
                        ProofImageUrls = hiResUrls.proofImageUrls
                    };
                    
                    // A null hiResOutputUrls leaves HiResUrls null rather than an empty array.
                    item.HiResUrls = hiResUrls.hiResOutputUrls?.ToArray();
                    // The state id comes from the rendering result, not from product.StateId.
                    item.StateId = hiResUrls.stateId;
                    response.Add(item);
                }
                
                var responseMessage = ControllerHelper.ObjectToJsonResponse(response);
                if (request.ClientData != null)
                {
                    // ClientData is serialized with the graphics library's ColorConverter, so it
                    // must be JSON-serializable.
                    responseMessage.Headers.Add("X-ClientData", Newtonsoft.Json.JsonConvert.SerializeObject(request.ClientData, new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter(null)));
                }

                return responseMessage;
            }
            catch (Exception ex)
            {
                // The request? operator keeps this handler from throwing again when the request
                // itself was null.
                return WebApiExceptionHandler.WebApiExceptionToJsonResponse(ex, request?.ClientData, "Exception in GenerateHiRes", HttpStatusCode.InternalServerError);
            }
        }
    }
}
