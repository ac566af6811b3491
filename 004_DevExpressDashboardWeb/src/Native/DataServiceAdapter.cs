/*
 * Serves the dashboard designer's data requests. Each request method parses the request JSON into
 * a hashtable for plain values, converts embedded payloads (data source, dimension, dashboard)
 * back into XML unpatched with the data protection service, asks DataService for the result and
 * serializes it to JSON. The color methods go the other way: they build an XML element, patch it
 * with the same service and convert it to JSON. The two overrides let a request carry its own
 * dashboard or data source and otherwise fall back to the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native;
using DevExpress.Utils;
using DevExpress.XtraPivotGrid.Data;
using DevExpress.DataAccess;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DataAccess.Web;
using DevExpress.DashboardCommon;
using DevExpress.XtraPrinting.Native.WebClientUIControl;
using DevExpress.DataAccess.Sql;
using DevExpress.Utils.Controls;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DataAccess.Wizard.Services;
using DevExpress.DataAccess.Native.Sql;

namespace DevExpress.DashboardWeb.Native {
	public class DataServiceAdapter : RestrictedDataServiceAdapter {
		readonly IDataProtectionService dataProtectionService;
		public DataServiceAdapter(Func<string, XDocument> getDashboardXML, DataService dataService, IJsonSerializer jsonSerializer, IDataProtectionService dataProtectionService) : base(getDashboardXML, dataService, jsonSerializer) {
			this.dataProtectionService = dataProtectionService;
		}
		public string GetFieldList(string requestJson) {
			Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
			// ToString is used rather than a cast, so an ID sent as a JSON number is accepted as
			// well as a string.
			string dashboardId = requestHashtable["dashboardId"].ToString();
			string dataSourceId = (string)requestHashtable["dataSourceId"];
			string dataMember = (string)requestHashtable["dataMember"];
			string fieldPath = (string)requestHashtable["fieldPath"];
			// The whole request is also read as XML, because dataSourceJson holds a nested data
			// source document rather than a plain value.
			XElement requestXElement = JsonHelper.JsonToXml(requestJson);
			XElement unpatchedElement = DashboardClientXmlAdapter.UnpatchDataSource(requestXElement.Element("dataSourceJson"), dataProtectionService);
			ArrayList parameters = (ArrayList)requestHashtable["parameters"];
			System.Collections.Generic.IEnumerable<DashboardParameterModel> parametersModel = QueryParametersConverter.ToParametersModel(parameters);
			IEnumerable fieldList = DataService.GetFieldList(dashboardId, dataSourceId, unpatchedElement, dataMember, parametersModel, fieldPath);
			return JsonSerializer.ObjectToJson(fieldList);
		}
		public string GetDimensionUniqueValues(string requestJson) {
			Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
			string dashboardId = requestHashtable["dashboardId"].ToString();
			string dataSource = (string)requestHashtable["dataSourceId"];
			string dataMember = (string)requestHashtable["dataMember"] ?? string.Empty;
			ArrayList parameters = (ArrayList)requestHashtable["parameters"];
			IEnumerable<DashboardParameterModel> parametersModel = QueryParametersConverter.ToParametersModel(parameters);
			XElement requestXElement = JsonHelper.JsonToXml(requestJson);
			XElement unpatchedDataSourceElement = DashboardClientXmlAdapter.UnpatchDataSource(requestXElement.Element("dataSourceJson"), dataProtectionService);
			// The dimension payload goes through the same unpatch routine as the data source.
			XElement unpatchedDimensionElement = DashboardClientXmlAdapter.UnpatchDataSource(requestXElement.Element("dimension"), dataProtectionService);
			IEnumerable dimensionUniqueValues = DataService.GetDimensionUniqueValues(dashboardId, dataSource, unpatchedDataSourceElement, dataMember, unpatchedDimensionElement, parametersModel);
			return JsonSerializer.ObjectToJson(dimensionUniqueValues);
		}
		public string GetDimensionFilterString(string requestJson) {
			Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
			Hashtable query = (Hashtable)requestHashtable["query"];
			string filterString = string.Empty;
			// A request without a query gets an empty StateModel, and a missing or empty
			// previousState becomes null.
			filterString = DataService.GetDimensionFilterString(
				GetDashboardFromJson(requestJson, requestHashtable), 
				requestHashtable["dashboardId"].ToString(),
				(string)requestHashtable["itemId"],
				(string)requestHashtable["dimensionDataMember"],
				query != null ? QueryParametersConverter.ToStateModel(query) : new StateModel(),
				GenerateGroupFilterItems((ArrayList)requestHashtable["previousState"])
			);
			return JsonSerializer.ObjectToJson(filterString);
		}
		public string GetDimensionFilterItems(string requestJson) {
			Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
			Hashtable query = (Hashtable)requestHashtable["query"];
			IList<PivotGridFilterItem> previousState = GenerateGroupFilterItems((ArrayList)requestHashtable["previousState"]);
			// branch holds indexes into the flattened previousState list, so [0, 3] picks its
			// first and fourth items in that order. With no branch, previousStateBranch stays
			// null.
			ArrayList branch = (ArrayList)requestHashtable["branch"];
			object[] previousStateBranch = null;
			if(branch != null && branch.Count > 0) {
				previousStateBranch = new PivotGridFilterItem[branch.Count];
				for(int i = 0; i < branch.Count; i++) {
					previousStateBranch[i] = previousState[(int)branch[i]];
				}
			}
			IEnumerable<PivotGridFilterItem> list = DataService.GetDimensionFilterItems(
				GetDashboardFromJson(requestJson, requestHashtable), 
				requestHashtable["dashboardId"].ToString(),
				(string)requestHashtable["itemId"],
				(string)requestHashtable["dimensionDataMember"],
				query != null ? QueryParametersConverter.ToStateModel(query) : new StateModel(),
				previousState,
				previousStateBranch
			);
			return JsonSerializer.ObjectToJson(list);
		}
		/// <summary>
		/// Rebuilds the filter tree from a flat list in which each item carries its Level. parents
		/// keeps the latest item seen at each depth, so parents[level - 1] is the parent for the
		/// next item at that level. The walk relies on depth-first order. Returns null for a null
		/// or empty list.
		/// </summary>
		IList<PivotGridFilterItem> GenerateGroupFilterItems(ArrayList items) {
			if(items == null || items.Count == 0) {
				return null;
			}
			List<PivotGridFilterItem> allItems = new List<PivotGridFilterItem>();
			List<PivotGroupFilterItem> parents = new List<PivotGroupFilterItem>();
			foreach(Hashtable item in items) {
				int level = (int)item["Level"];
				PivotGroupFilterItem lastItem = allItems.Count > 0 ? (PivotGroupFilterItem)allItems[allItems.Count - 1] : null;
				// A parent slot is set when the level rises above the previous item or beyond the
				// stored depth. For items A0, B1, C2, D1, E0, F1: B stores A in slot 0, C appends
				// B as slot 1, D leaves the slots alone and takes A, E gets no parent, and F
				// overwrites slot 0 with E.
				if((parents.Count == 0 && level > 0) || (parents.Count > 0 && level > 0 && ((parents.Count - 1 < level && level != lastItem.Level) || level > lastItem.Level))) {
					if(parents.Count < level) {
						parents.Add(lastItem);
					}
					else {
						parents[level - 1] = lastItem;
					}
				}
				// Level-0 items, and items read before any parent was stored, get a null parent.
				allItems.Add(new PivotGroupFilterItem((parents.Count == 0 || level == 0) ? null : parents[level - 1], level, item["Value"], (string)item["Text"], (bool?)item["IsChecked"], (bool)item["IsVisible"]));
			}
			return allItems;
		}
		public string GetColoringScheme(string requestJson) {
			Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
			string dashboardId = requestHashtable["dashboardId"].ToString();
			string itemId = (string)requestHashtable["itemId"];
			ArrayList parameters = (ArrayList)requestHashtable["parameters"];
			Hashtable query = (Hashtable)requestHashtable["query"];
			IEnumerable<DashboardParameterModel> parametersModel = QueryParametersConverter.ToParametersModel(parameters);
			XDocument dashboardElement = GetDashboardFromJson(requestJson, requestHashtable);
			ColorRepository colorRepository;
			StateModel model = query != null ? QueryParametersConverter.ToStateModel(query) : new StateModel();
			colorRepository = DataService.GetColorizationModel(dashboardElement, dashboardId, itemId, model, parametersModel);
			XElement result = new XElement("ColorScheme");
			// With no repository the reply is an empty ColorScheme element rather than an error.
			if(colorRepository != null) {
				foreach(var item in colorRepository.GetColorSchemeEntries()) {
					result.Add(item.SaveToXml());
				}
			}
			DashboardClientXmlAdapter.PatchElement(result, dataProtectionService);
			return JsonConverter.XmlToJson(result);
		}
		public string GetDashboardPalette(string requestJson) {
			var requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
			string dashboardId = requestHashtable["dashboardId"].ToString();
			var palette = DataService.GetDashboardPalette(dashboardId);
			var result = new XElement("ColorPalette");
			foreach(var item in palette)
				result.Add(new XElement("Color", item.ToArgb()));
			DashboardClientXmlAdapter.PatchElement(result, dataProtectionService);
			return JsonConverter.XmlToJson(result);
		}
		/// <summary>
		/// A dashboard sent in the request under "dashboard" takes precedence, and only otherwise
		/// does the base class supply one.
		/// </summary>
		protected override XDocument GetDashboardFromJson(string requestJson, Hashtable requestHashtable) {
			if(requestHashtable.Contains("dashboard"))
				return DashboardJsonConverterInternal.JsonToXml(requestJson, "dashboard", dataProtectionService);
			return base.GetDashboardFromJson(requestJson, requestHashtable);
		}
		/// <summary>
		/// Likewise, a dataSourceJson payload takes precedence and is unpatched as in GetFieldList.
		/// </summary>
		protected override XElement GetDataSourceFromJson(string requestJson, Hashtable requestHashtable) {
			if(requestHashtable.Contains("dataSourceJson")) {
				XElement requestXElement = JsonHelper.JsonToXml(requestJson);
				XElement unpatchedElement = DashboardClientXmlAdapter.UnpatchDataSource(requestXElement.Element("dataSourceJson"), dataProtectionService);
				return unpatchedElement;
			}
			return base.GetDataSourceFromJson(requestJson, requestHashtable);
		}
		public string GetConvertedItem(string requestJson) {
			Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
			string dashboardId = requestHashtable["dashboardId"].ToString();
			string itemId = (string)requestHashtable["itemId"];
			string destinationItemTypeName = (string)requestHashtable["destinationItemTypeName"];
			XDocument dashboardElement = GetDashboardFromJson(requestJson, requestHashtable);
			// The converted item comes back as an XML document and goes through XmlToJson, not the
			// XmlToJsonDirect used for whole dashboards.
			XDocument newItemElement = DataService.GetConvertedItem(dashboardElement, dashboardId, itemId, destinationItemTypeName);
			return DashboardJsonConverterInternal.XmlToJson(newItemElement, dataProtectionService);
		}
	}
}
