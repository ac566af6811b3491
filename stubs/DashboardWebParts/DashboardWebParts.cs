// Stand-in for parts of the dashboard web library that 004 calls and the repo lacks; compiled into 004's assembly.
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;

namespace DevExpress.DashboardWeb {
	public class ValidateDashboardCustomSqlQueryWebEventArgs : ValidateDashboardCustomSqlQueryEventArgs {
		public ValidateDashboardCustomSqlQueryWebEventArgs(ValidateDashboardCustomSqlQueryEventArgs args) {
			DashboardId = args.DashboardId;
			DataSourceName = args.DataSourceName;
			DataSourceComponentName = args.DataSourceComponentName;
			CustomSqlQuery = args.CustomSqlQuery;
			ConnectionParameters = args.ConnectionParameters;
		}
	}
}
namespace DevExpress.DashboardWeb.Native {
	/// <summary>Prepares dashboard XML for the client and back: element adaptations and protection of connection data.</summary>
	public static class DashboardClientXmlAdapter {
		static DashboardXmlToJsonAdapter CreateAdapter() { return new DashboardXmlToJsonAdapter(new[] { DashboardXmlToJsonAdapter.Items }, new DataAccess.Native.Web.ArrayElementInfo[0]); }
		public static XElement GetDashboardRootElement(XDocument document) { return document.Root; }
		public static void PatchDashboardXML(XElement root, IDataProtectionService dataProtectionService) { PatchElement(root, dataProtectionService); }
		public static void UnpatchDashboardXML(XElement root, IDataProtectionService dataProtectionService) {
			CreateAdapter().UnPatch(root);
			foreach(XElement element in ProtectedElements(root)) dataProtectionService?.Unprotect(element);
		}
		public static XElement UnpatchDataSource(XElement element, IDataProtectionService dataProtectionService) {
			if(element == null) return null;
			XElement result = new XElement(element);
			UnpatchDashboardXML(result, dataProtectionService);
			return result;
		}
		public static void PatchElement(XElement element, IDataProtectionService dataProtectionService) {
			foreach(XElement protectedElement in ProtectedElements(element)) dataProtectionService?.Protect(protectedElement);
			CreateAdapter().Patch(element);
		}
		static XElement[] ProtectedElements(XElement root) {
			return root.DescendantsAndSelf().Where(e => e.Name == "Connection" || e.Name == "DataConnection").ToArray();
		}
	}
}
namespace DevExpress.DashboardWeb.Localization {
	/// <summary>English texts of the dashboard web library.</summary>
	public class DashboardWebLocalizer : Utils.Localization.XtraLocalizer<DashboardWebStringId> {
		public override Utils.Localization.XtraLocalizer<DashboardWebStringId> CreateResXLocalizer() { return new DashboardWebLocalizer(); }
		/// <summary>
		/// Only IncompatibleBrowser gets a text in this stub, whereas the library's localizer fills
		/// English texts for its other string identifiers too.
		/// </summary>
		protected override void PopulateStringTable() {
			AddString(DashboardWebStringId.IncompatibleBrowser, "The dashboard cannot be shown in this browser.");
		}
	}
}
namespace DevExpress.DashboardCommon {
	public class ServiceValidateDashboardCustomSqlQueryEventArgs : DashboardWeb.ValidateDashboardCustomSqlQueryWebEventArgs {
		public ServiceValidateDashboardCustomSqlQueryEventArgs(DashboardWeb.ValidateDashboardCustomSqlQueryWebEventArgs args) : base(args) { }
	}
}
