// Stand-in for the dashboard export options and export events (option holders; the exporter itself is a plain stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace DevExpress.DashboardCommon {
	public enum DashboardExportMode { EntireDashboard, SingleItem }
	public enum DashboardExportAction { ExportToPdf, ExportToImage, ExportToExcel, Print }
	public enum DashboardExportFormat { Pdf, Image, Excel }
	public enum ExtendedExportFormat { Pdf, Image, Excel }
	public enum DashboardExportImageFormat { Png, Gif, Jpg, Jpeg = Jpg }
	public enum DashboardExportPageLayout { Portrait, Landscape, Auto }
	public enum DashboardExportDocumentScaleMode { None, UseScaleFactor, AutoFitToPagesWidth, AutoFitWithinOnePage }
	public enum ChartExportSizeMode { None, Stretch, Zoom }
	public enum TreemapExportSizeMode { None, Zoom }
	public enum MapExportSizeMode { None, Zoom }
	public enum RangeFilterExportSizeMode { None, Stretch, Zoom }
	public enum DashboardStateExportPosition { Below, SeparatePage }
	public enum DashboardStateExcelExportPosition { Below, SeparateSheet }
	public enum ExcelFormat { Xls, Xlsx, Csv }
	/// <summary>Where the filter state goes in an export; any export filter-state enumeration converts to it by value.</summary>
	public struct FilterStatePresentation {
		public static readonly FilterStatePresentation None = new FilterStatePresentation(0), After = new FilterStatePresentation(1), AfterAndSplitPage = new FilterStatePresentation(2);
		FilterStatePresentation(int value) { Value = value; }
		public int Value { get; private set; }
		public static implicit operator FilterStatePresentation(Enum value) { return new FilterStatePresentation(Convert.ToInt32(value)); }
	}
	public interface IDashboardExportOptions { }
	public class ExportFontInfo {
		public string Name { get; set; }
		public byte GdiCharSet { get; set; }
		public bool UseCustomFontInfo { get; set; }
		public Printing.DashboardFontInfo GetDashboardFontInfo() {
			return UseCustomFontInfo ? new Printing.DashboardFontInfo { Name = Name, GdiCharSet = GdiCharSet } : null;
		}
	}
	public class DashboardExportOptionsBase : IDashboardExportOptions {
		public DefaultBoolean ShowTitle { get; set; } = DefaultBoolean.Default;
		public string Title { get; set; }
		public bool ExportFilters { get; set; }
		public bool ExportParameters { get; set; }
		public bool IncludeHiddenParameters { get; set; }
		public float ScaleFactor { get; set; } = 1f;
		public ExportFontInfo FontInfo { get; set; } = new ExportFontInfo();
	}
	public class DashboardPdfExportOptions : DashboardExportOptionsBase {
		public DashboardExportPageLayout PageLayout { get; set; }
		public PaperKind PaperKind { get; set; } = PaperKind.Letter;
		public DashboardExportDocumentScaleMode DocumentScaleMode { get; set; }
		public int AutoFitPageCount { get; set; } = 1;
		public bool DashboardAutomaticPageLayout { get; set; } = true;
		public bool ChartAutomaticPageLayout { get; set; } = true;
		public ChartExportSizeMode ChartSizeMode { get; set; }
		public bool GridFitToPageWidth { get; set; } = true;
		public bool GridPrintHeadersOnEveryPage { get; set; } = true;
		public bool PivotPrintHeadersOnEveryPage { get; set; } = true;
		public bool CardAutoArrangeContent { get; set; } = true;
		public bool GaugeAutoArrangeContent { get; set; } = true;
		public bool PieAutoArrangeContent { get; set; } = true;
		public bool TreemapAutomaticPageLayout { get; set; } = true;
		public TreemapExportSizeMode TreemapSizeMode { get; set; }
		public bool MapAutomaticPageLayout { get; set; } = true;
		public MapExportSizeMode MapSizeMode { get; set; }
		public bool RangeFilterAutomaticPageLayout { get; set; } = true;
		public RangeFilterExportSizeMode RangeFilterSizeMode { get; set; }
		public DashboardStateExportPosition DashboardStatePosition { get; set; }
	}
	public class DashboardImageExportOptions : DashboardExportOptionsBase {
		public DashboardExportImageFormat Format { get; set; }
		public int Resolution { get; set; } = 96;
	}
	public class DashboardExcelExportOptions : DashboardExportOptionsBase {
		public ExcelFormat Format { get; set; } = ExcelFormat.Xlsx;
		public string CsvValueSeparator { get; set; } = ",";
		public DashboardStateExcelExportPosition DashboardStatePosition { get; set; }
	}
	public class DashboardItem { public string ComponentName { get; set; } }
	public class DashboardPalette { }
	public class DashboardDataRow { }
	public class DashboardDataSet { }

	public abstract class CustomExportBaseEventArgs : EventArgs {
		public string ItemComponentName { get; set; }
		public PdfExportOptions PdfOptions { get; set; }
		public ImageExportOptions ImageOptions { get; set; }
		public DashboardExportMode ExportMode { get; set; }
		public DashboardExportAction ExportAction { get; set; }
		public DashboardPdfExportOptions PdfExportOptions { get; set; }
		public DashboardImageExportOptions ImageExportOptions { get; set; }
	}
	public class CustomExportEventArgs : CustomExportBaseEventArgs {
		public XtraReport Report { get; set; }
		public Dictionary<string, IPrintable> PrintableComponents { get; } = new Dictionary<string, IPrintable>();
	}
	public class CustomizeExportDocumentEventArgs : CustomExportBaseEventArgs {
		public Stream Stream { get; set; }
		public ExcelExportOptions ExcelOptions { get; set; }
		public DashboardExcelExportOptions ExcelExportOptions { get; set; }
	}
	public class BeforeExportDocumentEventArgs : EventArgs {
		/// <summary>
		/// The predicates that both HideItem overloads add are only collected in this stub and
		/// nothing reads them, so hiding has no effect here, whereas in the dashboard library the
		/// items a predicate matches are left out of the exported document.
		/// </summary>
		readonly List<Predicate<DashboardItem>> hidden = new List<Predicate<DashboardItem>>();
		public void HideItem(string itemComponentName) { hidden.Add(item => item.ComponentName == itemComponentName); }
		public void HideItem(Predicate<DashboardItem> match) { hidden.Add(match); }
	}
	public class CustomPaletteEventArgs : EventArgs { public DashboardPalette Palette { get; set; } }
	public class MasterFilterDefaultValuesEventArgs : EventArgs {
		List<IList> values = new List<IList>();
		public string ItemName { get; set; }
		public string ItemComponentName { get; set; }
		public DashboardDataSet AvailableFilterValues { get; set; }
		public IEnumerable<DashboardDataRow> FilterValues { get; set; }
		public IEnumerable<IList> GetFilterValues() { return values; }
		public void SetFilterValues(IEnumerable<IList> filterValues) { values = new List<IList>(filterValues); }
	}
}
namespace DevExpress.DashboardCommon.Service {
	public class DashboardItemPadding {
		public DashboardItemPadding(int all) : this(all, all, all, all) { }
		public DashboardItemPadding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Printing {
	public class DashboardFontInfo {
		public string Name { get; set; }
		public byte? GdiCharSet { get; set; }
	}

	public enum ItemSizeMode { None, Stretch, Zoom, FitWidth }
	public class FormatOptions {
		public DashboardExportFormat Format { get; set; }
		public ImageExportOptions ImageOptions { get; set; }
		public PdfExportOptions PdfOptions { get; set; }
		public DashboardExcelExportOptions ExcelOptions { get; set; }
		public DashboardPdfExportOptions PdfExportOptions { get; set; }
		public DashboardImageExportOptions ImageExportOptions { get; set; }
	}
	public class DocumentContentOptions {
		public string Title { get; set; }
		public bool ShowTitle { get; set; }
		public bool ExportFilters { get; set; }
		public bool ExportParameters { get; set; }
		public bool IncludeHiddenParameters { get; set; }
		public DashboardStateExportPosition DashboardStatePosition { get; set; }
	}
	public class AutomaticPageOptions {
		public bool AutoFitToPageSize { get; set; }
		public bool AutoRotate { get; set; }
	}
	public class ArrangerOptions { public bool AutoArrangeContent { get; set; } }
	public class HeadersOptions { public bool PrintHeadersOnEveryPage { get; set; } }
	public class ItemContentOptions {
		public ArrangerOptions ArrangerOptions { get; set; }
		public HeadersOptions HeadersOptions { get; set; }
		public ItemSizeMode SizeMode { get; set; }
	}
	public class DashboardReportOptions {
		public PageOptions PageOptions { get; set; }
		public FormatOptions FormatOptions { get; set; }
		public DocumentContentOptions DocumentContentOptions { get; set; }
		public AutomaticPageOptions AutoPageOptions { get; set; }
		public ItemContentOptions ItemContentOptions { get; set; }
		public string FileName { get; set; }
	}
}
