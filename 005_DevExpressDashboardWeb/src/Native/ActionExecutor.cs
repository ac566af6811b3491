/*
 * Holds two types: a design-mode icon description for ASPxDashboardViewer and a dispatcher for
 * dashboard HTTP actions. Execute splits the action path and, based on the HTTP method and the
 * action name, picks an adapter from the shared AdaptersFactory and returns that adapter's string
 * result. Combinations it does not recognize throw NotSupportedException. Export is handled
 * separately: callers check IsExportOperation and then call PerformExport, which writes a file
 * into the response instead of returning a string.
 */
using System.Linq;

namespace DevExpress.DashboardWeb.Native {
	public class ASPxDashboardViewerDesignModeImages : DevExpress.Web.WebClientUIControl.Internal.ClientControlsDesignModeImages {
		public const string DashboardViewerDesignModeName = "ASPxDashboardViewerDesignModeIcon";
		protected override string IconName { get { return DashboardViewerDesignModeName; } }
		protected override System.Type GetResourceType() { return typeof(ASPxDashboardViewer); }
		protected override string GetResourceImagePath() { return "DevExpress.DashboardWeb.Images."; }
	}
}

namespace DevExpress.DashboardWeb.Native {
	using System;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Web;
	using System.Web.UI;
	using DevExpress.Web.Internal;

	public class ActionExecutor {
		/// <summary>
		/// Built once per executor with WebForms JSON serialization and data protection. Every call
		/// on this executor creates its adapters from this factory.
		/// </summary>
		readonly AdaptersFactory factory;

		public ActionExecutor(IDashboardServiceProvider serviceProvider) {
			factory = new AdaptersFactory(serviceProvider, new WebFormsJsonSerializer(), new WebFormsDataProtectionService());
		}

		/// <summary>
		/// Exact, case-sensitive match. Every other action name goes through Execute instead.
		/// </summary>
		public static bool IsExportOperation(string action) {
			return action == "PerformExportAction";
		}

		/// <summary>
		/// Gets export data from a data service adapter and writes its stream into the HTTP
		/// response as a file with the returned name, format and content type. The finally block
		/// disposes the stream even if writing throws.
		/// </summary>
		public void PerformExport(string exportData) {
			ExportResponseInfo res = factory.CreateDataServiceAdapter().GetExportData(exportData);
			try {
				HttpUtils.WriteFileToResponse(null, res.Stream, res.FileName, true, res.FileFormat, res.ContentType, false);
			} finally {
				res.Stream.Dispose();
			}
		}

		public string Execute(string actionPath, string method, NameValueCollection queryValues, Func<string> getRequestBody) {
			// Example: "DashboardAction/sales" gives action "DashboardAction" and actionParams
			// ["sales"]. A path with no slash gives an empty actionParams, so actions that read
			// actionParams[0] need a segment after the action name.
			string[] actionPathParts = actionPath.Split('/');
			string action = actionPathParts[0];
			string[] actionParams = actionPathParts.Skip(1).ToArray();
			// The method must be exactly "GET" or "POST". Other verbs, and unknown actions under
			// either verb, fall through the breaks to the NotSupportedException at the end.
			switch(method) {
				case "GET":
					switch(action) {
						case "GetDashboardsAction":
							return factory.CreateDashboardStorageAdapter().GetDashboards();
						case "GetDataSourcesAction":
							return factory.CreateDataSourceRepositoryAdapter().GetDataSources();
						case "DashboardAction":
							return factory.CreateDashboardStorageAdapter().LoadDashboard(actionParams[0]);
						case "DashboardItemGetAction":
							// A key that is missing from the query yields null here.
							string dashboardId = queryValues["dashboardId"];
							string itemId = queryValues["itemId"];
							// Every other query key becomes an item parameter. For example,
							// ?dashboardId=d1&itemId=c1&action=x&region=west yields the parameters
							// {region: west}.
							var parameters = queryValues.AllKeys
								.Where(key => key != "dashboardId" && key != "itemId" && key != "action")
								.ToDictionary(key => key, key => queryValues[key]);
							return factory.CreateDataServiceAdapter().GetItemData(dashboardId, itemId, parameters);
						case "GetConnectionStringsAction":
							return factory.CreateDataSourceWizardAdapter().GetConnectionStrings();
					}
					break;
				// getRequestBody is called only inside the chosen branch, so the request body is
				// read only for POST actions and at most once per call.
				case "POST":
					switch (action) {
						// The same action name behaves differently by verb: GetDashboardsAction
						// lists dashboards under GET but creates one from the body under POST, and
						// DashboardAction loads under GET but saves under POST.
						case "GetDashboardsAction":
							return factory.CreateDashboardStorageAdapter().CreateNewDashboard(getRequestBody());
						case "DashboardAction":
							return factory.CreateDashboardStorageAdapter().SaveDashboard(actionParams[0], getRequestBody());
						case "DashboardItemPostAction":
							return factory.CreateDataServiceAdapter().GetItemData(getRequestBody());
						case "ConvertItemAction":
							// Conversion, field list, dimension, coloring and palette actions use
							// the designer-ready adapter. The item data, parameter, underlying
							// data, map shape and reload actions use the plain data service
							// adapter.
							return factory.CreateDesignerReadyDataServiceAdapter().GetConvertedItem(getRequestBody());
						case "FieldListAction":
							return factory.CreateDesignerReadyDataServiceAdapter().GetFieldList(getRequestBody());
						case "ParameterValuesAction":
							return factory.CreateDataServiceAdapter().GetParameterValues(getRequestBody());
						case "DimensionUniqueValuesAction":
							return factory.CreateDesignerReadyDataServiceAdapter().GetDimensionUniqueValues(getRequestBody());
						case "DimensionFilterItemsAction":
							return factory.CreateDesignerReadyDataServiceAdapter().GetDimensionFilterItems(getRequestBody());
						case "DimensionFilterStringAction":
							return factory.CreateDesignerReadyDataServiceAdapter().GetDimensionFilterString(getRequestBody());
						case "GetColoringSchemeAction":
							return factory.CreateDesignerReadyDataServiceAdapter().GetColoringScheme(getRequestBody());
						case "GetDashboardPaletteAction":
							return factory.CreateDesignerReadyDataServiceAdapter().GetDashboardPalette(getRequestBody());
						case "GetUnderlyingDataAction":
							return factory.CreateDataServiceAdapter().GetUnderlyingData(getRequestBody());
						case "GetMapShapeFileAction":
							return factory.CreateDataServiceAdapter().GetMapShapeFile(getRequestBody());
						case "MarkDataSourcesForReloadAction":
							return factory.CreateDataServiceAdapter().MarkDataSourcesForReload(getRequestBody());
						case "DataSourceWizardAction":
							return factory.CreateDataSourceWizardAdapter().Execute(getRequestBody());
					}
					break;
			}
			throw new NotSupportedException();
		}
	}
}
