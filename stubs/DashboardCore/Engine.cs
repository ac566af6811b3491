// Stand-in for the dashboard data engine and exporter: a plain stand-in that lets the web back end run (no data processing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.Service;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.XtraPivotGrid.Data;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native.WebClientUIControl;

namespace DevExpress.DashboardCommon.Native {
	public sealed class DashboardSession { }
	/// <summary>Sets up the engine's cache of extracted data; the stand-in engine keeps no cache.</summary>
	public static class ExtractCacheOptionsInitializer {
		public static void InitializePersistenceCache() { }
	}
	/// <summary>Converts the data sources of older dashboard files; the stand-in's dashboards need no conversion.</summary>
	public sealed class DataSourceConversionManager : IDisposable {
		public void Initialize(DashboardSession session, Dashboard dashboard) { }
		public void Dispose() { }
	}
	public static class DXContract {
		public static void Requires<TException>(bool condition) where TException : Exception, new() {
			if(!condition) throw new TException();
		}
	}
	public class DimensionFilterValues {
		public string Name { get; set; }
		public bool Truncated { get; set; }
		public List<FormattableValue> Values { get; set; }
	}
	public enum MasterFilterValueType { Value, Range, OthersValue }
	public class FormattableValue {
		public object Value { get; set; }
		public object RangeLeft { get; set; }
		public object RangeRight { get; set; }
		public MasterFilterValueType Type { get; set; }
		public ValueFormatViewModel Format { get; set; }
	}
	public class MasterFilterRange {
		public object Left { get; set; }
		public object Right { get; set; }
	}
	public class MapViewportState {
		public double TopLatitude { get; set; }
		public double BottomLatitude { get; set; }
		public double LeftLongitude { get; set; }
		public double RightLongitude { get; set; }
		public double CenterPointLatitude { get; set; }
		public double CenterPointLongitude { get; set; }
	}
	public interface IValuesSet : IEnumerable { }
	public static class ValuesSetHelper {
		class ValuesSet(IEnumerable<object[]> rows) : List<object[]>(rows), IValuesSet;
		public static object[] AsSelectionRow(object[] values) { return values; }
		public static IValuesSet AsValuesSet(IEnumerable<object[]> rows) { return new ValuesSet(rows); }
	}
	public class SelectAllValues { }
	public interface IDataSourceFactory { DashboardDataSource CreateDataSource(string dashboardId, string dataSourceId); }
	/// <summary>Creates a dashboard's data source from the dashboard's XML.</summary>
	public class OnSpotDashboardFactory(XDocument dashboard, object serviceProvider) : IDataSourceFactory {
		public DashboardDataSource CreateDataSource(string dashboardId, string dataSourceId) {
			Dashboard d = new Dashboard();
			d.LoadFromXDocument(dashboard);
			// Reloads the whole dashboard XML on each call, and First throws
			// InvalidOperationException when no data source has that component name.
			return d.DataSources.Cast<DashboardDataSource>().First(ds => ds.ComponentName == dataSourceId);
		}
	}
	public class PivotAreaExpandCollapseState(IList<object[]> values, object subState) {
		public IList<object[]> Values { get; } = values;
	}
	public class PivotDashboardItemExpandCollapseState(PivotAreaExpandCollapseState columns, PivotAreaExpandCollapseState rows) {
		public PivotAreaExpandCollapseState Columns { get; } = columns;
		public PivotAreaExpandCollapseState Rows { get; } = rows;
	}
	public enum DimensionSortOrder { None, Ascending, Descending }
	public enum DateTimeGroupInterval { Year, Quarter, Month, Day, Hour, Minute, Second, DayOfYear, DayOfWeek, WeekOfYear, WeekOfMonth, MonthYear, QuarterYear, DayMonthYear, DateHour, DateHourMinute, DateHourMinuteSecond, None }
	public enum TextGroupInterval { None, Alphabetical }
	public class PivotGroupFilterItem : PivotGridFilterItem {
		public PivotGroupFilterItem(PivotGroupFilterItem parent, int level, object value, string text, bool? isChecked, bool isVisible) {
			Parent = parent; Level = level; Value = value; Text = text; IsChecked = isChecked; IsVisible = isVisible;
		}
		public PivotGroupFilterItem Parent { get; private set; }
		public int Level { get; private set; }
		public object Value { get; private set; }
		public string Text { get; private set; }
		public bool? IsChecked { get; private set; }
		public bool IsVisible { get; private set; }
	}
	public class ColorSchemeEntry { public XElement SaveToXml() { return new XElement("Entry"); } }
	public class ColorRepository { public IEnumerable<ColorSchemeEntry> GetColorSchemeEntries() { return new ColorSchemeEntry[0]; } }
	public class DynamicListLookUpSettings {
		public string DataMember { get; set; }
		public string ValueMember { get; set; }
		public string DisplayMember { get; set; }
		public string SortByMember { get; set; }
		public DimensionSortOrder SortOrder { get; set; }
	}

	/// <summary>The exporter: a plain stand-in that writes no document.</summary>
	public class DashboardExporter {
		public static DashboardExporter Instance { get; } = new DashboardExporter();
		public virtual void Export(XDocument dashboard, ExportArgs args) { }
	}
	public class DashboardPrintPreviewOptions { }
	public static class DashboardExportModelConfigurator {
		public static ExportInfo CreateExportInfo(DataService dataService, XDocument dashboard, string dashboardId, string itemName, ExtendedExportFormat format, DashboardExportMode mode, Size viewerSize, DashboardState state, IDashboardExportOptions options, DashboardPrintPreviewOptions previewOptions, IDictionary<string, ExportModel> models, DashboardItemPadding itemsPadding) {
			// Fills only the mode, viewer size, item padding and group name, and ignores the other
			// arguments. ExportOptions and FontInfo stay null, unlike DevExpress, which builds the
			// export settings from the dashboard, state and options.
			return new ExportInfo { Mode = mode, ViewerState = new ViewerState { Size = viewerSize, ItemPadding = itemsPadding }, GroupName = itemName };
		}
	}
	public class ExportInfo {
		public DashboardReportOptions ExportOptions { get; set; }
		public DashboardExportMode Mode { get; set; }
		public ViewerState ViewerState { get; set; }
		public string GroupName { get; set; }
		public Printing.DashboardFontInfo FontInfo { get; set; }
	}
	public class ExportArgs {
		public ExportInfo ExportInfo { get; set; }
		public Stream Stream { get; set; }
		public DashboardExporter Exporter { get; set; }
		public IExportUriResolver UriResolver { get; set; }
	}
	public class ViewerState {
		public Size Size { get; set; }
		public IDictionary<string, ItemViewerClientState> ItemsState { get; set; }
		public int TitleHeight { get; set; }
		public DashboardItemPadding ItemPadding { get; set; }
		public DashboardItemPadding GroupPadding { get; set; }
	}
	public class ClientArea {
		public int Left { get; set; }
		public int Top { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
	}
	public class ScrollingState {
		public int VirtualSize { get; set; }
		public int ScrollBarSize { get; set; }
		public object[] PositionListSourceRow { get; set; }
		public double PositionRatio { get; set; }
	}
	public class ItemViewerClientState {
		public ClientArea ViewerArea { get; set; }
		public ClientArea CaptionArea { get; set; }
		public string GridActiveFilterString { get; set; }
		public Dictionary<string, Data.ColumnSortOrder> GridColumnSortInfo { get; set; }
		public ScrollingState VScrollingState { get; set; }
		public ScrollingState HScrollingState { get; set; }
		public Dictionary<string, object> SpecificState { get; set; }
	}
	public enum GridColumnWidthMode { Manual, AutoFitToContents, AutoFitToGrid }
	public enum GridColumnFixedWidthType { Weight, FitToContent, FixedWidth }
	public class ColumnWidthOptions {
		public double Weight { get; set; }
		public GridColumnFixedWidthType WidthType { get; set; }
	}
	public class WidthOptions {
		public GridColumnWidthMode Mode { get; set; }
		public List<ColumnWidthOptions> ColumnsOptions { get; } = new List<ColumnWidthOptions>();
	}
	public static class Helper {
		public static double ConvertToDouble(object value) { return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture); }
	}
}
namespace DevExpress.DashboardCommon {
	using DevExpress.DashboardCommon.Native;
	public sealed class DataServer {
		public static DataServer Instance { get; } = new DataServer();
	}
	/// <summary>The data engine: without data processing, every query answers empty and exports write nothing.</summary>
	public class DataService {
		public DataService(DataServer server, IDataEventsProvider dataEventsProvider, IDataServiceConfigurator configurator) { }
		public IEnumerable GetFieldList(string dashboardId, string dataSourceId, XElement dataSource, string dataMember, IEnumerable<DashboardParameterModel> parameters, string fieldPath) { return new object[0]; }
		public IEnumerable GetDimensionUniqueValues(string dashboardId, string dataSourceId, XElement dataSource, string dataMember, XElement dimension, IEnumerable<DashboardParameterModel> parameters) { return new object[0]; }
		public string GetDimensionFilterString(XDocument dashboard, string dashboardId, string itemId, string dataMember, StateModel state, IList<PivotGridFilterItem> previousState) { return string.Empty; }
		public IEnumerable<PivotGridFilterItem> GetDimensionFilterItems(XDocument dashboard, string dashboardId, string itemId, string dataMember, StateModel state, IList<PivotGridFilterItem> previousState, object[] branch) { return new PivotGridFilterItem[0]; }
		public ColorRepository GetColorizationModel(XDocument dashboard, string dashboardId, string itemId, StateModel state, IEnumerable<DashboardParameterModel> parameters) { return new ColorRepository(); }
		public IEnumerable<Color> GetDashboardPalette(string dashboardId) { return new Color[0]; }
		/// <summary>
		/// Returns an unchanged copy of the whole dashboard and ignores itemId and
		/// destinationItemTypeName, while DevExpress converts the item to the requested type.
		/// </summary>
		public XDocument GetConvertedItem(XDocument dashboard, string dashboardId, string itemId, string destinationItemTypeName) { return new XDocument(dashboard); }
		public object GetItemData(XDocument dashboard, string dashboardId, string itemId, StateModel state) { return new Dictionary<string, object>(); }
		/// <summary>
		/// The call goes to args.Exporter.Export. DashboardExporter.Instance writes nothing, but
		/// Export is virtual, so a subclass passed in args would run here.
		/// </summary>
		public void GetExportData(XDocument dashboard, string dashboardId, IDictionary<string, ExportModel> models, ExportArgs args) { args.Exporter.Export(dashboard, args); }
		/// <summary>
		/// Gives null rather than a printable component as DevExpress does, so a caller that uses
		/// the result without a null check throws.
		/// </summary>
		public IPrintable GetPrintableComponent(XDocument dashboard, string dashboardId, IDictionary<string, ExportModel> models, ExportArgs args) { return null; }
		public object GetUnderlyingData(XDocument dashboard, string dashboardId, string itemId, StateModel state, IList columnValues, IList rowValues, IList columnNames) { return new object[0]; }
		public object GetMapShapeFileModel(XDocument dashboard, string dashboardId, string itemId) { return null; }
		/// <summary>
		/// Reloads nothing and only returns the current local time.
		/// </summary>
		public DateTime MarkDataSourcesForReload(string dashboardId) { return DateTime.Now; }
		public IEnumerable GetParameterValues(string dashboardId, string dataSourceId, XElement dataSource, Type parameterType, DynamicListLookUpSettings settings, IEnumerable<DashboardParameterModel> parameters) { return new object[0]; }
	}
}
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
	using DevExpress.DashboardCommon.Native;
	public class DimensionModel {
		public string ID { get; set; }
		public string DataMember { get; set; }
		public DateTimeGroupInterval DateTimeGroupInterval { get; set; }
		public TextGroupInterval TextGroupInterval { get; set; }
	}
	public class DimensionFilterModel {
		public DimensionModel Model { get; set; }
		public MasterFilterRange Range { get; set; }
		public IList<object> FilterValues { get; set; }
	}
	public class ItemFilterModel {
		public IEnumerable<DimensionFilterModel> DimensionFilters { get; set; }
		public bool IsExcludingAllFilter { get; set; }
	}
	public class MapClusterizationStateModel {
		public Size ClientSize { get; set; }
		public MapViewportState Viewport { get; set; }
		public IValuesSet SelectionPoints { get; set; }
	}
	public class ExpandingModel {
		public object[] Expand { get; set; }
		public bool IsColumn { get; set; }
		public PivotDashboardItemExpandCollapseState PivotExpandCollapseState { get; set; }
	}
	public class DashboardParameterModel {
		public DashboardParameterModel(string name, object value, Type type) { Name = name; Value = value; Type = type; }
		public string Name { get; private set; }
		public object Value { get; private set; }
		public Type Type { get; private set; }
	}
	public class StateModel {
		public IEnumerable<ItemFilterModel> Filters { get; set; }
		public IEnumerable<object> DrilldownValues { get; set; }
		public IEnumerable<DashboardParameterModel> Parameters { get; set; }
		public MapClusterizationStateModel ClusterizationInfo { get; set; }
		public int SelectedElementIndex { get; set; }
		public ExpandingModel ExpandingModel { get; set; }
		public bool ReduceHugeData { get; set; }
	}
	public class ExportModel {
		public StateModel StateModel { get; set; }
		public List<DimensionFilterValues> DrillDownFormattableValues { get; set; }
		public List<DimensionFilterValues> FilterValues { get; set; }
		public List<object> SelectedValues { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Service {
	/// <summary>The service's model classes, reached by type-qualified names.</summary>
	public static class DashboardRestfulService {
		public class ExportModel : Native.DashboardRestfulService.ExportModel { }
		public class StateModel : Native.DashboardRestfulService.StateModel { }
		public class ItemFilterModel : Native.DashboardRestfulService.ItemFilterModel { }
		public class DimensionFilterModel : Native.DashboardRestfulService.DimensionFilterModel { }
		public class DimensionModel : Native.DashboardRestfulService.DimensionModel { }
		public class ExpandingModel : Native.DashboardRestfulService.ExpandingModel { }
		public class MapClusterizationStateModel : Native.DashboardRestfulService.MapClusterizationStateModel { }
		public class DashboardParameterModel(string name, object value, Type type) : Native.DashboardRestfulService.DashboardParameterModel(name, value, type);
	}
}
namespace DevExpress.DashboardCommon.ViewModel {
	public enum DateTimeFormat { Default, Short, Long }
	public enum DateFormat { Default, Short, Long }
	public enum DayOfWeekFormat { Default, Abbreviated, Full, Numeric }
	public enum ExactDateFormat { Year, Quarter, Month, Day, Hour, Minute, Second }
	public enum HourFormat { Default, Short, Long }
	public enum QuarterFormat { Default, Numeric, Full }
	public enum MonthFormat { Default, Abbreviated, Full, Numeric }
	public enum YearFormat { Default, Abbreviated, Full }
	public enum DataItemNumericUnit { Auto, Ones, Thousands, Millions, Billions }
	public enum NumericFormatType { Auto, General, Number, Currency, Scientific, Percent }
	public class DateTimeFormatViewModel {
		public Native.DateTimeGroupInterval GroupInterval { get; set; }
		public DateTimeFormat DateTimeFormat { get; set; }
		public DateFormat DateFormat { get; set; }
		public DayOfWeekFormat DayOfWeekFormat { get; set; }
		public DateTimeFormat DateHourMinuteFormat { get; set; }
		public DateTimeFormat DateHourFormat { get; set; }
		public ExactDateFormat ExactDateFormat { get; set; }
		public HourFormat HourFormat { get; set; }
		public QuarterFormat QuarterFormat { get; set; }
		public MonthFormat MonthFormat { get; set; }
		public YearFormat YearFormat { get; set; }
	}
	public class NumericFormatViewModel {
		public int Precision { get; set; }
		public bool IncludeGroupSeparator { get; set; }
		public int SignificantDigits { get; set; }
		public DataItemNumericUnit Unit { get; set; }
		public string CurrencyCulture { get; set; }
		public NumericFormatType FormatType { get; set; }
		public bool ForcePlusSign { get; set; }
	}
	public class ValueFormatViewModel {
		public ValueFormatViewModel() { }
		public ValueFormatViewModel(DateTimeFormatViewModel dateTimeFormat) { DateTimeFormat = dateTimeFormat; }
		public ValueFormatViewModel(NumericFormatViewModel numericFormat) { NumericFormat = numericFormat; }
		public DateTimeFormatViewModel DateTimeFormat { get; private set; }
		public NumericFormatViewModel NumericFormat { get; private set; }
	}
}
namespace DevExpress.DashboardCommon { public class ResFinder { } }
