/*
 * Defines the event-argument types that the web dashboard hands to event handlers, each carrying
 * the id of the dashboard involved. Most of them wrap an argument object from the common dashboard
 * or data-access libraries and forward their properties to it. Their setters write straight
 * through to that wrapped object, so a handler's change reaches whoever raised the inner event.
 * The saving, loading, adding, state and timeout types instead hold their own values, such as an
 * XDocument, a Handled flag or a timeout. A few derive from library argument types and only add
 * the dashboard id and, for connection errors, the data source name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DataAccess.Excel;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
namespace DevExpress.DashboardWeb {
	/// <summary>
	/// Shared base for the export arguments: every forwarded property reads innerArgs each time it
	/// is called, so it shows the inner value at read time, and a null innerArgs makes the first
	/// such read throw NullReferenceException.
	/// </summary>
	public abstract class CustomExportBaseWebEventArgs : EventArgs {
		/// <summary>
		/// Typed as the common base export arguments; derived classes keep their own, more specific
		/// reference to the same object.
		/// </summary>
		readonly CustomExportBaseEventArgs innerArgs;
		public string DashboardId { get; private set; }
		public string ItemComponentName { get { return innerArgs.ItemComponentName; } }
		/// <summary>
		/// Hidden from property grids and IntelliSense and marked obsolete in favour of
		/// PdfExportOptions, but it still returns the inner object's value.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("This property is obsolete now. Use the PdfExportOptions property instead. To learn more, see the following KB article: https://support.example/Center/Question/Details/T488764")]
		public PdfExportOptions PdfOptions { get { return innerArgs.PdfOptions; } }
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("This property is obsolete now. Use the ImageExportOptions property instead. To learn more, see the following KB article: https://support.example/Center/Question/Details/T488764")]
		public ImageExportOptions ImageOptions { get { return innerArgs.ImageOptions; } }
		public DashboardExportMode ExportMode { get { return innerArgs.ExportMode; } }
		public DashboardExportAction ExportAction { get { return innerArgs.ExportAction; } }
		public DashboardPdfExportOptions PdfExportOptions { get { return innerArgs.PdfExportOptions; } }
		public DashboardImageExportOptions ImageExportOptions { get { return innerArgs.ImageExportOptions; } }
		protected CustomExportBaseWebEventArgs(string dashboardId, CustomExportBaseEventArgs innerArgs) {
			DashboardId = dashboardId;
			this.innerArgs = innerArgs;
		}
	}
	/// <summary>
	/// Lets a handler hide dashboard items before export; both overloads only forward to the
	/// wrapped arguments.
	/// </summary>
	public class BeforeExportDocumentWebEventArgs : EventArgs {
		readonly BeforeExportDocumentEventArgs innerArgs;
		public string DashboardId { get; private set; }
		internal BeforeExportDocumentWebEventArgs(string dashboardId, BeforeExportDocumentEventArgs innerArgs) {
			DashboardId = dashboardId;
			this.innerArgs = innerArgs;
		}
		public void HideItem(string itemComponentName) {
			innerArgs.HideItem(itemComponentName);
		}
		/// <summary>
		/// The predicate is handed to the wrapped arguments, which test it against the dashboard
		/// items.
		/// </summary>
		public void HideItem(Predicate<DashboardItem> match) {
			innerArgs.HideItem(match);
		}
	}
	/// <summary>
	/// Keeps a second, typed reference to the same inner object passed to the base constructor, so
	/// Report and PrintableComponents can be read without a cast.
	/// </summary>
	public class CustomExportWebEventArgs : CustomExportBaseWebEventArgs {
		readonly CustomExportEventArgs innerArgs;
		public XtraReport Report { get { return innerArgs.Report; } }
		/// <summary>
		/// Hidden from property grids and IntelliSense; returns the inner arguments' dictionary
		/// directly.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public Dictionary<string, IPrintable> PrintableComponents { get { return innerArgs.PrintableComponents; } }
		internal CustomExportWebEventArgs(string dashboardId, CustomExportEventArgs innerArgs) : base(dashboardId, innerArgs) {
			this.innerArgs = innerArgs;
		}
	}
	public class CustomizeExportDocumentWebEventArgs : CustomExportBaseWebEventArgs {
		readonly CustomizeExportDocumentEventArgs innerArgs;
		/// <summary>
		/// The setter throws ArgumentNullException for null, so a handler cannot clear the inner
		/// stream through this property; the getter returns whatever the inner arguments hold.
		/// </summary>
		public Stream Stream {
			get { return innerArgs.Stream; }
			set {
				if(value == null) {
					throw new ArgumentNullException("Stream");
				}
				innerArgs.Stream = value;
			}
		}
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("This property is obsolete now. Use the ExcelExportOptions property instead. To learn more, see the following KB article: https://support.example/Center/Question/Details/T488764")]
		public ExcelExportOptions ExcelOptions { get { return innerArgs.ExcelOptions; } }
		public DashboardExcelExportOptions ExcelExportOptions { get { return innerArgs.ExcelExportOptions; } }
		internal CustomizeExportDocumentWebEventArgs(string dashboardId, CustomizeExportDocumentEventArgs innerArgs) : base(dashboardId, innerArgs) {
			this.innerArgs = innerArgs;
		}
	}
	/// <summary>
	/// A palette assigned by a handler is stored on the wrapped arguments, where the code that
	/// raised the event reads it.
	/// </summary>
	public class CustomPaletteWebEventArgs : EventArgs {
		readonly CustomPaletteEventArgs innerArgs;
		public string DashboardId { get; private set; }
		public DashboardPalette Palette { get { return innerArgs.Palette; } set { innerArgs.Palette = value; } }
		public CustomPaletteWebEventArgs(string dashboardId, CustomPaletteEventArgs innerArgs) {
			DashboardId = dashboardId;
			this.innerArgs = innerArgs;
		}
	}
	/// <summary>
	/// Adds only the dashboard id; every other value, including the allowLoading flag, goes to the
	/// library base class.
	/// </summary>
	public class CustomAssemblyLoadingWebEventArgs : DashboardCustomAssemblyLoadingEventArgs {
		public string DashboardId { get; private set; }
		public CustomAssemblyLoadingWebEventArgs(string dashboardId, string dataSourceName, string dataSourceComponentName, string contextName, string assemblyPath, bool allowLoading) : base(dataSourceName, dataSourceComponentName, contextName, assemblyPath, allowLoading) {
			DashboardId = dashboardId;
		}
	}
	/// <summary>
	/// Exposes the default master-filter selection both as data rows (FilterValues) and as value
	/// lists (GetFilterValues and SetFilterValues); all of them forward to the wrapped arguments.
	/// </summary>
	public class MasterFilterDefaultValuesWebEventArgs : EventArgs {
		readonly MasterFilterDefaultValuesEventArgs innerArgs;
		public string DashboardId { get; private set; }
		public string ItemName { get { return innerArgs.ItemName; } }
		public string ItemComponentName { get { return innerArgs.ItemComponentName; } }
		public DashboardDataSet AvailableFilterValues { get { return innerArgs.AvailableFilterValues; } }
		public IEnumerable<DashboardDataRow> FilterValues { get { return innerArgs.FilterValues; } set { innerArgs.FilterValues = value; } }
		public MasterFilterDefaultValuesWebEventArgs(string dashboardId, MasterFilterDefaultValuesEventArgs innerArgs) {
			DashboardId = dashboardId;
			this.innerArgs = innerArgs;
		}
		public IEnumerable<IList> GetFilterValues() {
			return innerArgs.GetFilterValues();
		}
		public void SetFilterValues(IEnumerable<IList> values) {
			innerArgs.SetFilterValues(values);
		}
	}
	/// <summary>
	/// DashboardXml cannot be replaced, only read or edited in place; Handled starts as false.
	/// </summary>
	public class DashboardSavingWebEventArgs : EventArgs {
		public string DashboardId { get; private set; }
		public XDocument DashboardXml { get; private set; }
		public bool Handled { get; set; }
		public DashboardSavingWebEventArgs(string dashboardId, XDocument dashboardXml) {
			this.DashboardXml = dashboardXml;
			this.DashboardId = dashboardId;
		}
	}
	/// <summary>
	/// The list is settable, so a handler can either fill the list it was given or assign a new
	/// one.
	/// </summary>
	public class RequestDashboardIDsWebEventArgs : EventArgs {
		public List<DashboardInfo> DashboardIDs { get; set; }
		public RequestDashboardIDsWebEventArgs(List<DashboardInfo> dashboardIDs) {
			this.DashboardIDs = dashboardIDs;
		}
	}
	/// <summary>
	/// DashboardXml is settable, so a handler may swap in a different document for the one being
	/// loaded.
	/// </summary>
	public class DashboardLoadingWebEventArgs : EventArgs {
		public string DashboardId { get; private set; }
		public XDocument DashboardXml { get; set; }
		public DashboardLoadingWebEventArgs(string dashboardId, XDocument dashboard) {
			this.DashboardXml = dashboard;
			this.DashboardId = dashboardId;
		}
	}
	/// <summary>
	/// The constructor leaves DashboardId null and Handled false; a handler that stores the
	/// dashboard is the one that assigns the id.
	/// </summary>
	public class DashboardAddingWebEventArgs : EventArgs {
		public string DashboardId { get; set; }
		public string DashboardName { get; private set; }
		public XDocument DashboardXml { get; set; }
		public bool Handled { get; set; }
		public DashboardAddingWebEventArgs(XDocument dashboard, string dashboardName) {
			this.DashboardName = dashboardName;
			this.DashboardXml = dashboard;
		}
	}
	/// <summary>
	/// Adds the dashboard id and data source name to the connection error arguments; the connection
	/// name, parameters and exception go to the library base.
	/// </summary>
	public class ConnectionErrorWebEventArgs : DevExpress.DataAccess.Sql.ConnectionErrorEventArgs {
		public string DashboardId { get; private set; }
		public string DataSourceName { get; private set; }
		public ConnectionErrorWebEventArgs(string dashboardId, string dataSourceName, string connectionName,
			DevExpress.DataAccess.ConnectionParameters.DataConnectionParametersBase connectionParameters, Exception exception)
			: base(connectionName, connectionParameters, exception) {
			DashboardId = dashboardId;
			DataSourceName = dataSourceName;
		}
	}
	/// <summary>
	/// The timeout starts at the value the caller passes and a handler may overwrite it.
	/// </summary>
	public class ConfigureDataReloadingTimeoutWebEventArgs : EventArgs {
		public string DashboardId { get; private set; }
		public string DataSourceName { get; private set; }
		public string DataMember { get; private set; }
		public TimeSpan DataReloadingTimeout { get; set; }
		public ConfigureDataReloadingTimeoutWebEventArgs(string dashboardId, string dataSourceName, string dataMember, TimeSpan dataReloadingTimeout) {
			DashboardId = dashboardId;
			DataSourceName = dataSourceName;
			DataMember = dataMember;
			DataReloadingTimeout = dataReloadingTimeout;
		}
	}
	public class ConfigureItemDataCalculationWebEventArgs : EventArgs
	{
		public string DashboardId { get; private set; }
		public string ItemComponentName { get; private set; }
		public bool CalculateAllTotals { get; set; }
		/// <summary>
		/// The parameter shares the property's name, which is why the assignment below needs this.
		/// </summary>
		public ConfigureItemDataCalculationWebEventArgs(string dashboardId, string ItemComponentName) {
			DashboardId = dashboardId;
			this.ItemComponentName = ItemComponentName;
			CalculateAllTotals = false;
		}
	}
	/// <summary>
	/// InitialState stays null until a handler assigns a state.
	/// </summary>
	public class SetInitialDashboardStateEventArgs : EventArgs {
		public string DashboardId { get; private set; }
		public XDocument DashboardXml { get; private set; }
		public DashboardState InitialState { get; set; }
		public SetInitialDashboardStateEventArgs(string dashboardId, XDocument dashboard) {
			this.DashboardXml = dashboard;
			this.DashboardId = dashboardId;
		}
	}
	/// <summary>
	/// A handler that does nothing leaves the trust level at Full.
	/// </summary>
	public class VerifyClientTrustLevelEventArgs : EventArgs {
		public VerifyClientTrustLevelEventArgs() {
			ClientTrustLevel = ClientTrustLevel.Full;
		}
		public ClientTrustLevel ClientTrustLevel { get; set; }
	}
	/// <summary>
	/// Not derived from EventArgs; FileName, Stream, StreamDocumentFormat and SourceOptions read
	/// and write the wrapped Excel fill arguments.
	/// </summary>
	public class ExcelDataSourceBeforeFillWebEventArgs {
		DevExpress.DataAccess.Excel.BeforeFillEventArgs innerArgs;
		public string DashboardId { get; private set; }
		public string DataSourceComponentName { get; private set; }
		public string DataSourceName { get; private set; }
		public string FileName { get { return innerArgs.FileName; } set { innerArgs.FileName = value; } }
		public Stream Stream { get { return innerArgs.Stream; } set { innerArgs.Stream = value; } }
		public ExcelDocumentFormat StreamDocumentFormat { get { return innerArgs.StreamDocumentFormat; } set { innerArgs.StreamDocumentFormat = value; } }
		public ExcelSourceOptionsBase SourceOptions { get { return innerArgs.SourceOptions; } set { innerArgs.SourceOptions = value; } }
		public ExcelDataSourceBeforeFillWebEventArgs(string dashboardId, string dataSourceComponentName, string dataSourceName, DevExpress.DataAccess.Excel.BeforeFillEventArgs e) {
			DashboardId = dashboardId;
			DataSourceComponentName = dataSourceComponentName;
			DataSourceName = dataSourceName;
			innerArgs = e;
		}
	}
}
