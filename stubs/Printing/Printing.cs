// Stand-in for the printing and reporting libraries: export option holders, the printable interface and the report class.
using System;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace DevExpress.XtraPrinting {
	public interface IPrintable { }
	public class PdfExportOptions { }
	public class ImageExportOptions {
		public ImageFormat Format { get; set; } = ImageFormat.Png;
		public int Resolution { get; set; } = 96;
	}
	public class ExcelExportOptions { }
	public class PageOptions {
		public PaperOptions PaperOptions { get; set; }
		public ScalingOptions ScalingOptions { get; set; }
	}
	public class PaperOptions {
		public PaperKind PaperKind { get; set; }
		public bool Landscape { get; set; }
		public bool UseCustomMargins { get; set; }
	}
	public class ScalingOptions {
		public float ScaleFactor { get; set; } = 1f;
		public int AutoFitPageCount { get; set; }
	}
}
namespace DevExpress.XtraPrinting.Native.WebClientUIControl {
	public interface IExportUriResolver { string ResolveUri(string uriString); }
}
namespace DevExpress.XtraReports.UI {
	/// <summary>
	/// Dispose does nothing in this stub, while the DevExpress XtraReport is a component whose
	/// Dispose releases the report's resources.
	/// </summary>
	public class XtraReport : IDisposable { public void Dispose() { } }
}
namespace DevExpress.XtraPivotGrid.Data {
	public class PivotGridFilterItem { }
}
namespace DevExpress.XtraPrinting.Native {
	public class ExportOptionsLocalizer { }
}
namespace DevExpress.XtraPrinting.Native.WebClientUIControl {
	/// <summary>XML to JSON and back: attributes as "@name" properties, repeated elements as arrays.</summary>
	public static class JsonConverter {
		public static string XmlToJson(System.Xml.Linq.XElement element) {
			return Newtonsoft.Json.JsonConvert.SerializeXNode(element, Newtonsoft.Json.Formatting.None, true);
		}
		public static byte[] JsonToXml(string json, bool indent) {
			System.Xml.Linq.XDocument document = Newtonsoft.Json.JsonConvert.DeserializeXNode(json, "Root");
			return System.Text.Encoding.UTF8.GetBytes(document.Root.ToString(indent ? System.Xml.Linq.SaveOptions.None : System.Xml.Linq.SaveOptions.DisableFormatting));
		}
	}
}
namespace DevExpress.XtraPivotGrid { public class ResFinder { } }
namespace DevExpress.XtraReports { public class ResFinder { } }
