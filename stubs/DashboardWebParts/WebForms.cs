// Stand-in for the WebForms dashboard library's export options holder and viewer control, which 005 names and the repo lacks; compiled into 005's assembly.
#pragma warning disable 618
using DevExpress.DashboardCommon;

namespace DevExpress.DashboardWeb {
	/// <summary>The obsolete per-item export options, wired to the control's current export options.</summary>
	public class DashboardExportOptions {
		public DashboardPdfExportOptions PdfExportOptions { get; set; }
		public DashboardImageExportOptions ImageExportOptions { get; set; }
		public DashboardExcelExportOptions ExcelExportOptions { get; set; }
		public CardExportOptions CardExportOptions { get; } = new CardExportOptions();
		public ChartExportOptions ChartExportOptions { get; } = new ChartExportOptions();
		public GaugeExportOptions GaugeExportOptions { get; } = new GaugeExportOptions();
		public GridExportOptions GridExportOptions { get; } = new GridExportOptions();
		public PieExportOptions PieExportOptions { get; } = new PieExportOptions();
		public PivotExportOptions PivotExportOptions { get; } = new PivotExportOptions();
		public MapExportOptions MapExportOptions { get; } = new MapExportOptions();
		public TreemapExportOptions TreemapExportOptions { get; } = new TreemapExportOptions();
		public RangeFilterExportOptions RangeFilterExportOptions { get; } = new RangeFilterExportOptions();
		public ImageFormatExportOptions ImageFormatOptions { get; } = new ImageFormatExportOptions();
		public DocumentContentExportOptions DocumentContentOptions { get; } = new DocumentContentExportOptions();
		public void InitializeExportOptions() {
			CardExportOptions.PdfExportOptions = ChartExportOptions.PdfExportOptions = GaugeExportOptions.PdfExportOptions = GridExportOptions.PdfExportOptions =
				PieExportOptions.PdfExportOptions = PivotExportOptions.PdfExportOptions = MapExportOptions.PdfExportOptions =
				TreemapExportOptions.PdfExportOptions = RangeFilterExportOptions.PdfExportOptions = DocumentContentOptions.PdfExportOptions = PdfExportOptions;
			ImageFormatOptions.ImageExportOptions = DocumentContentOptions.ImageExportOptions = ImageExportOptions;
		}
	}
	/// <summary>The dashboard viewer control: its client part is not in the repo.</summary>
	public class ASPxDashboardViewer : DevExpress.Web.ASPxWebControl { }
}
