/*
 * Connects a dashboard storage back end to JSON web clients. It lists stored dashboards, loads one
 * as JSON with an optional initial state, and saves or adds dashboards sent back as JSON,
 * converting between stored XML and client JSON through the data protection service. Storage calls
 * go through WrapStorageExceptions. When isFullTrustClientState is false, data source and
 * connection nodes are stripped from loaded dashboards, and each write call throws before touching
 * storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using DevExpress.DashboardCommon;

namespace DevExpress.DashboardWeb.Native {
	public class DashboardStorageAdapter {
		readonly IDashboardStorageService storage;
		readonly IDashboardStateService stateService;
		readonly IJsonSerializer jsonSerializer;
		readonly IDataProtectionService dataProtectionService;
		readonly bool isFullTrustClientState;
		/// <summary>
		/// Uses no state service and full trust, so loaded dashboards carry no initialState and
		/// keep their data source nodes.
		/// </summary>
		public DashboardStorageAdapter(IDashboardStorageService storage, IJsonSerializer jsonSerializer, IDataProtectionService dataProtectionService) : this(storage, jsonSerializer, dataProtectionService, null, true) { }
		public DashboardStorageAdapter(IDashboardStorageService storage, IJsonSerializer jsonSerializer, IDataProtectionService dataProtectionService, IDashboardStateService stateService, bool isFullTrustClientState) {
			this.storage = storage;
			// A missing storage is reported as an HTTP 500 when the adapter is built, not on first
			// use.
			if(storage == null) {
				throw new HttpException((int)System.Net.HttpStatusCode.InternalServerError, "Dashboard storage is can`t be null");
			}
			this.stateService = stateService;
			this.isFullTrustClientState = isFullTrustClientState;
			this.jsonSerializer = jsonSerializer;
			this.dataProtectionService = dataProtectionService;
		}
		public string GetDashboards() {
			// A null list from storage yields an empty JSON array, and a dashboard with no name is
			// listed under its ID; for example, ID "d1" with Name null becomes {id: "d1", name:
			// "d1"}.
			IEnumerable<DashboardInfo> dashboardsInfo = storage.GetAvailableDashboardsInfo() ?? new DashboardInfo[0];
			IEnumerable<ServerResourceInfo> dashboards = dashboardsInfo.Select(info => new ServerResourceInfo { id = info.ID, name = info.Name ?? info.ID });
			return jsonSerializer.ObjectToJson(dashboards);
		}
		public string LoadDashboard(string id) {
			XDocument dashboardElement = WrapStorageExceptions(id, () => {
				XDocument dashboard = storage.LoadDashboard(id);
				if(dashboard == null) {
					throw new HttpException((int)System.Net.HttpStatusCode.NotFound, string.Format("The dashboard \"{0}\" is not found.", id));
				}
				return dashboard;
			});
			String stateString = "";
			if(stateService != null) {
				// The state is read from the full document, before the restricted-mode step below
				// strips its data nodes.
				var state = stateService.GetState(id, dashboardElement);
				if(state != null) {
					var stateConverter = new DashboardStateExtensionsHelper();
					var stateHashtable = stateConverter.ConvertDashboardStateToDictionary(state);
					stateString = String.Format(", \"initialState\": {0}", jsonSerializer.ObjectToJson(stateHashtable));
				}
			}
			if(!isFullTrustClientState) {
				XElement dataSourcesNode = dashboardElement.Root.Element("DataSources");
				if(dataSourcesNode != null) {
					dataSourcesNode.Remove();
				}
				XElement dataConnectionsNode = dashboardElement.Root.Element("DataConnections");
				if(dataConnectionsNode != null) {
					dataConnectionsNode.Remove();
				}
			}
			string dashboardJson = DashboardJsonConverterInternal.XmlToJsonDirect(dashboardElement, dataProtectionService);
			// The state fragment starts with its own comma, so the result is either { "Dashboard":
			// {...} } or { "Dashboard": {...} , "initialState": {...}}.
			return String.Format("{{ \"Dashboard\": {0} {1}}}", dashboardJson, stateString);
		}
		public string SaveDashboard(string id, string json) {
			if(!isFullTrustClientState) {
				throw new DashboardRestrictedModeException();
			}
			XDocument dashboard;
			try {
				dashboard = DashboardJsonConverterInternal.JsonToXml(json, dataProtectionService);
			} catch {
				throw new HttpException((int)System.Net.HttpStatusCode.BadRequest, string.Format("The dashboard \"{0}\" JSON is broken.", id));
			}
			WrapStorageExceptions(id, () => {
				storage.SaveDashboard(dashboard, id);
				return true;
			});
			// The response is rebuilt from the converted XML, not reloaded from storage.
			return DashboardJsonConverterInternal.XmlToJsonDirect(dashboard, dataProtectionService);
		}
		/// <summary>
		/// The writer is flushed but not disposed, because disposing it would close the stream. The
		/// position is rewound so the caller reads from the start, and the caller owns the stream.
		/// </summary>
		public static Stream GenerateStreamFromString(string s) {
			var stream = new MemoryStream();
			var writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}
		public string CreateNewDashboard(string requestJson){
			if(!isFullTrustClientState) {
				throw new DashboardRestrictedModeException();
			}
			if(storage.IsAddSupported){
				var requestHashtable = jsonSerializer.JsonToHashtable(requestJson);
				string dashboardName = (string)requestHashtable["name"];
				XDocument dashboard = DashboardJsonConverterInternal.JsonToXml(requestJson, "dashboard", dataProtectionService);
				string id = WrapStorageExceptions(dashboardName, () => storage.AddDashboard(dashboard, dashboardName));
				// Reloading by the new ID returns the stored copy in LoadDashboard's shape.
				// Restricted mode has already thrown above, so nothing is stripped here, and the
				// result nests as { "dashboardId": "7", "dashboard": { "Dashboard": ... } }.
				var resultParam = LoadDashboard(id);
				return String.Format("{{ \"dashboardId\": \"{0}\", \"dashboard\": {1} }}", id, resultParam);
			} else {
				throw new HttpException((int)System.Net.HttpStatusCode.BadRequest, "The dashboard creation is not allowed.");
			}
		}
		/// <summary>
		/// Only DashboardXmlIsBrokenException is translated, into a 404 naming the dashboard. Every
		/// other exception passes through unchanged, including the 404 thrown inside
		/// LoadDashboard's lambda.
		/// </summary>
		static T WrapStorageExceptions<T>(string name, Func<T> storageAction) {
			try {
				return storageAction();
			}
			catch(DashboardXmlIsBrokenException) {
				throw new HttpException((int)System.Net.HttpStatusCode.NotFound, string.Format("The dashboard \"{0}\" is broken.", name));
			}
		}
	}
}
