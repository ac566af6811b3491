/*
 * Models the print areas and containers of the iframe API product. ModelJsonConverter reads the
 * base types: bounds selects PrintAreaDefinition, otherwise PrintAreaTemplate. For containers,
 * previewColor selects a spot colour container and texture selects a texture container.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Drawing;
using Aurigma.GraphicsMill;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;

namespace SimplePolygraphy.Code.IframeApiModel
{
    /// <summary>
    /// Abstract, so it is always read through the converter, which never creates this type itself.
    /// </summary>
    [JsonConverter(typeof(ModelJsonConverter))]
    public abstract class BasePrintAreaDefinition : IModelComponent
    {
        public string Name { get; set; }

        public IEnumerable<SafetyLine> SafetyLines { get; set; }

        public IEnumerable<CropMark> CropMarks { get; set; }

        public IEnumerable<ContainerDefinition> Containers { get; set; }

        public RenderingConfig.HiResOutputRendering HiResOutput { get; set; }
    }

    /// <summary>
    /// A print area from a design file
    /// </summary>
    public class PrintAreaTemplate : BasePrintAreaDefinition
    {
        public string DesignFile { get; set; }

        public PointF? DesignLocation { get; set; }
    }

    /// <summary>
    /// An empty print area with the given bounds
    /// </summary>
    public class PrintAreaDefinition : BasePrintAreaDefinition
    {
        public RectangleF Bounds { get; set; }
    }

    /// <summary>
    /// Concrete, so an object with neither previewColor nor texture stays a plain named container.
    /// One with both becomes a spot colour container.
    /// </summary>
    [JsonConverter(typeof(ModelJsonConverter))]
    public class ContainerDefinition : IModelComponent
    {
        public string Name { get; set; }
    }

    public class SpotColorContainerDefinition : ContainerDefinition
    {
        public RgbColor PreviewColor { get; set; }

        public string TranslationKey { get; set; }
    }

    public class TextureContainerDefinition : ContainerDefinition
    {
        /// <summary>Texture file in the design images folder</summary>
        public string Texture { get; set; }

        public string TranslationKey { get; set; }
    }
}
