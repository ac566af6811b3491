/*
 * Converts dashboard documents between XML and the JSON the client uses, patching the XML on the
 * way out and unpatching it on the way in with the given data protection service.
 */
using System.Xml.Linq;
using System.Web;
namespace DevExpress.DashboardWeb.Native {
	public static class DashboardJsonConverterInternal {
		public static string XmlToJson(XDocument dashboardDocument, IDataProtectionService dataProtectionService) {
			XDocument internalDashboardDocument = DashboardStorageService.ExternalToInternalRepresentation(dashboardDocument);
			return XmlToJsonDirect(internalDashboardDocument, dataProtectionService);
		}
		public static XDocument JsonToXml(string json, IDataProtectionService dataProtectionService) {
			return JsonToXml(json, null, dataProtectionService);
		}
		internal static string XmlToJsonDirect(XDocument dashboardDocument, IDataProtectionService dataProtectionService)
		{
			// Patching runs on a copy made by the XDocument copy constructor, so the caller's
			// document is not modified.
			XElement patchedDashboardRootElement = DashboardClientXmlAdapter.GetDashboardRootElement(new XDocument(dashboardDocument));
			DashboardClientXmlAdapter.PatchDashboardXML(patchedDashboardRootElement, dataProtectionService);
			return JsonHelper.XmlToJson(patchedDashboardRootElement);
		}
		/// <summary>
		/// With dashboardElementName null the parsed root is used; otherwise its child of that
		/// name. Either way, the element is renamed to Dashboard and becomes the root of a new
		/// document.
		/// </summary>
		internal static XDocument JsonToXml(string json, string dashboardElementName, IDataProtectionService dataProtectionService) 
		{
			XElement dashboardRootElement = JsonHelper.JsonToXml(json);
			if(dashboardElementName != null) {
				dashboardRootElement = dashboardRootElement.Element(dashboardElementName);
			}
			DashboardClientXmlAdapter.UnpatchDashboardXML(dashboardRootElement, dataProtectionService);
			dashboardRootElement.Name = "Dashboard";
			return new XDocument(dashboardRootElement);
		}
	}
}
