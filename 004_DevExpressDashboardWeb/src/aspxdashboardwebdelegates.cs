/*
 * Declares the public contract of the dashboard web layer. It holds event handler delegates, each
 * of which pairs a sender with its own event-args type, and the storage and state service
 * interfaces an application implements. It also holds the enums that select the working mode,
 * visible-data limiting, mobile layout and client trust level.
 */
namespace DevExpress.DashboardWeb {
	using System;
	using DevExpress.Utils;
	using DevExpress.DashboardCommon.Native;
	using DevExpress.DashboardCommon;
	using System.Collections.Generic;
	using System.Xml.Linq;
	using System.ComponentModel;
	using DevExpress.DashboardWeb.Native;

	/// <summary>
	/// Every delegate follows the .NET event pattern of sender plus arguments;
	/// CustomAssemblyLoadingWebEventHandler alone gives its argument a different parameter name,
	/// which callers do not see.
	/// </summary>
	public delegate void ConfigureDataReloadingTimeoutWebEventHandler(object sender, ConfigureDataReloadingTimeoutWebEventArgs e);

	public delegate void ExcelDataSourceBeforeFillWebEventHandler(object sender, ExcelDataSourceBeforeFillWebEventArgs e);
	public delegate void ConnectionErrorWebEventHandler(object sender, ConnectionErrorWebEventArgs e);
	public delegate void MasterFilterDefaultValuesWebEventHandler(object sender, MasterFilterDefaultValuesWebEventArgs e);
	public delegate void SetInitialDashboardStateEventHandler(object sender, SetInitialDashboardStateEventArgs e);
	public delegate void DashboardLoadedWebEventHandler(object sender, DashboardLoadedWebEventArgs e);
	public delegate void DashboardAddingWebEventHandler(object sender, DashboardAddingWebEventArgs e);
	public delegate void DashboardLoadingWebEventHandler(object sender, DashboardLoadingWebEventArgs e);
	public delegate void RequestDashboardIDsWebEventHandler(object sender, RequestDashboardIDsWebEventArgs e);
	public delegate void DataLoadingWebEventHandler(object sender, DataLoadingWebEventArgs e);
	public delegate void ConfigureDataConnectionWebEventHandler(object sender, ConfigureDataConnectionWebEventArgs e);
	public delegate void CustomExportWebEventHandler(object sender, CustomExportWebEventArgs e);
	public delegate void CustomizeExportDocumentWebEventHandler(object sender, CustomizeExportDocumentWebEventArgs e);
	public delegate void BeforeExportDocumentWebEventHandler(object sender, BeforeExportDocumentWebEventArgs e);
	public delegate void CustomParametersWebEventHandler(object sender, CustomParametersWebEventArgs e);
	public delegate void DashboardLoadingEventHandler(object sender, DashboardLoadingEventArgs e);
	public delegate void DashboardSaveEventHandler(object sender, SaveDashboardEventArgs e);
	public delegate void CustomAssemblyLoadingWebEventHandler(object sender, CustomAssemblyLoadingWebEventArgs customAssemblyLoading);
	public delegate void DashboardSavingWebEventHandler(object sender, DashboardSavingWebEventArgs e);
	public delegate void ConfigureItemDataCalculationWebEventHandler(object sender, ConfigureItemDataCalculationWebEventArgs e);
	public delegate void VerifyClientTrustLevelEventHandler(object sender, VerifyClientTrustLevelEventArgs e);
	public delegate void ValidateDashboardCustomSqlQueryWebEventHandler(object sender, ValidateDashboardCustomSqlQueryWebEventArgs e);
	public delegate void CustomFilterExpressionWebEventHandler(object sender, CustomFilterExpressionWebEventArgs e);
	public delegate void CustomPaletteWebEventHandler(object sender, CustomPaletteWebEventArgs e);

	/// <summary>
	/// Store keyed by dashboard ID that exchanges whole dashboards as XDocument values.
	/// </summary>
	public interface IDashboardStorage {
		IEnumerable<DashboardInfo> GetAvailableDashboardsInfo();
		XDocument LoadDashboard(string dashboardID);
		void SaveDashboard(string dashboardID, XDocument dashboard);
	}
	/// <summary>
	/// Read-only data source store; DataSourceStorageAdapter treats a null ID list as empty and a
	/// null document as a missing source.
	/// </summary>
	public interface IDataSourceStorage {
		IEnumerable<string> GetDataSourcesID();
		XDocument GetDataSource(string dataSourceID);
	}
	public interface IDashboardStateService {
		DashboardState GetState(string dashboardId, XDocument dashboard);
	}
	/// <summary>
	/// Extends IDashboardStorage with AddDashboard, which takes a document and a name and returns a
	/// string.
	/// </summary>
	public interface IEditableDashboardStorage : IDashboardStorage {
		string AddDashboard(XDocument dashboard, string dashboardName);
	}
	/// <summary>
	/// Designer and Viewer carry Browsable(false), so property grids list only ViewerOnly.
	/// </summary>
	public enum WorkingMode {
		[Browsable(false)]
		Designer,
		[Browsable(false)]
		Viewer,
		ViewerOnly
	}
	public enum LimitVisibleDataMode {
		Designer,
		DesignerAndViewer,
		None,
		AllData
	}
	public enum MobileLayoutMode {
		/// <summary>
		/// Auto is marked Obsolete without the error flag, so code that uses it compiles with a
		/// warning carrying the referenced message.
		/// </summary>
		[Obsolete(ObsoleteText.SRMobileLayoutModeAuto)]
		Auto,
		Always,
		Never
	}
	public enum ClientTrustLevel {
		Full,
		Restricted,
		ClientRead,
		ClientWrite
	}
}
namespace DevExpress.DashboardWeb.Localization {
	public enum DashboardWebStringId {
		IncompatibleBrowser
	}
}
