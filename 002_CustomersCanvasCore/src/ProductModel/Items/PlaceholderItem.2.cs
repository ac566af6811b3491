using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser;
using Newtonsoft.Json;
using ZXing;
using FileInfo = CustomersCanvas.Core.Data.FileInfo;

namespace CustomersCanvas.Core.ProductModel.Items
{
}
