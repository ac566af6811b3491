/*
 * Carries the body of a preview request: product definitions read through
 * ProductDefinitionsCollectionConverter, the items data, the user, a theme given inline or by
 * name, client data of any JSON shape, and the size and rendering options of the preview.
 */
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core;
using CustomersCanvas.Core.ProductModel;
using Newtonsoft.Json;
using SimplePolygraphy.Code.Model;
using ResizeMode = SimplePolygraphy.Code.Model.ResizeMode;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// Request of PreviewController.GeneratePreview
    /// </summary>
    public class GeneratePreviewRequest
    {
        /// <summary>
        /// Every option is nullable, so a request may leave any of them unset.
        /// </summary>
        public class Options
        {
            public int? Width { get; set; }
            public int? Height { get; set; }
            public ResizeMode? ResizeMode { get; set; }
            public ResizeInterpolationMode? InterpolationMode { get; set; }
            public RenderingConfig.ProofImageRendering ProofImageRendering { get; set; }
        }

        /// <summary>
        /// Json.NET reads this property through the named converter instead of its default
        /// handling.
        /// </summary>
        [JsonConverter(typeof(ProductDefinitionsCollectionConverter))]
        public ProductDefinitionsCollection ProductDefinitions { get; set; }
        public ItemsData ItemsData { get; set; }
        public string UserId { get; set; }
        public ProductThemeConfig ProductTheme { get; set; }
        public string ProductThemeName { get; set; }
        public object ClientData { get; set; }
        public Options PreviewOptions { get; set; }
    }
}
