using System.Collections.Generic;
using Newtonsoft.Json;
using CustomersCanvas.Core;
using CoreSurfaceTemplate = CustomersCanvas.Core.Convert.SurfaceTemplate;

namespace SimplePolygraphy.Code.IframeApiModel
{
    [JsonConverter(typeof(ModelJsonConverter))]
    public abstract class BaseSurfaceDefinition : IModelComponent
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A surface listed with its own print areas
    /// </summary>
    public abstract class SurfaceWithPrintAreas : BaseSurfaceDefinition
    {
        public IEnumerable<BasePrintAreaDefinition> PrintAreas { get; set; }

        public IEnumerable<CoreSurfaceTemplate.Spine> Spines { get; set; }

        public IEnumerable<CoreSurfaceTemplate.FoldingLine> FoldingLines { get; set; }

        public CoreSurfaceTemplate.BgFoldingModeParams BgFoldingMode { get; set; }

        public RenderingConfig.ProofImageRendering ProofImage { get; set; }
    }

    /// <summary>
    /// A blank surface of the given size (points)
    /// </summary>
    public class SurfaceDefinition : SurfaceWithPrintAreas
    {
        public float Width { get; set; }

        public float Height { get; set; }
    }

    /// <summary>
    /// A surface with a mockup and preview mockups
    /// </summary>
    public class SurfaceTemplate : SurfaceWithPrintAreas
    {
        public MockupTemplate Mockup { get; set; }

        public List<MockupTemplate> PreviewMockups { get; set; }
    }

    /// <summary>
    /// Surfaces made from the files of a design folder and mockup folders (one surface per file)
    /// </summary>
    public class SurfacesFromFolder : BaseSurfaceDefinition
    {
        public string DesignFolder { get; set; }

        public MockupTemplate MockupFolder { get; set; }

        public MockupTemplate PreviewMockupFolder { get; set; }

        public string[] Names { get; set; }

        public IEnumerable<CoreSurfaceTemplate.FoldingLine> FoldingLines { get; set; }

        public IEnumerable<CoreSurfaceTemplate.Spine> Spines { get; set; }
    }

    /// <summary>
    /// Surfaces made from the pages of one multipage template
    /// </summary>
    public class SurfacesFromMultipageTemplate : BaseSurfaceDefinition
    {
        public string File { get; set; }

        public string[] Names { get; set; }

        public IEnumerable<CoreSurfaceTemplate.FoldingLine> FoldingLines { get; set; }

        public IEnumerable<CoreSurfaceTemplate.Spine> Spines { get; set; }

        public CoreSurfaceTemplate.BgFoldingModeParams BgFoldingMode { get; set; }

        public RenderingConfig.ProofImageRendering ProofImage { get; set; }

        public RenderingConfig.HiResOutputRendering HiResOutput { get; set; }
    }

    /// <summary>
    /// Mockup files (or folders) over and under the design
    /// </summary>
    public class MockupTemplate : IModelComponent
    {
        public string Name { get; set; }

        public string Up { get; set; }

        public string Down { get; set; }
    }
}
