using System.Collections.Generic;
using System.Drawing;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;

namespace SimplePolygraphy.Code.IframeApiModel
{
    /// <summary>
    /// Product definition given through the iframe API: the surfaces and the defaults of their print areas
    /// </summary>
    public class ProductDefinition
    {
        public IEnumerable<BaseSurfaceDefinition> Surfaces { get; set; }

        public IEnumerable<SafetyLine> DefaultSafetyLines { get; set; }

        public PointF? DefaultDesignLocation { get; set; }

        public IEnumerable<CropMark> DefaultCropMarks { get; set; }
    }
}
