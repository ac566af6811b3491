using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser;
using Newtonsoft.Json;
using ZXing;

namespace CustomersCanvas.Core.ProductModel.Items
{
}
