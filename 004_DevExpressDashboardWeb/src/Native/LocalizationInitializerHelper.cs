/*
 * Builds the map from resource base names to the assemblies that hold them. Two type arrays supply
 * the namespace and assembly for PropertyNamesRes and LocalizationRes entries, and five fixed
 * names point to the assembly of the unqualified ResFinder, giving fifteen entries.
 */
using DevExpress.DashboardCommon;
using System.Collections.Generic;
using System.Reflection;
namespace DevExpress.DashboardWeb.Native {
	public static class LocalizationInitializerHelper {
		public static Dictionary<string, Assembly> GetLocalizationResources() {
			var propertyName = new[] {
				typeof(DevExpress.Data.ResFinder),
				typeof(DevExpress.XtraPivotGrid.ResFinder),
				typeof(DevExpress.XtraReports.ResFinder),
				typeof(DevExpress.DashboardCommon.ResFinder),
				typeof(DevExpress.DataAccess.ResFinder)
			};
			var localization = new[] {
				typeof(DevExpress.XtraPivotGrid.ResFinder),
				typeof(DevExpress.XtraReports.ResFinder),
				typeof(DevExpress.DashboardCommon.ResFinder),
				typeof(ResFinder),
				typeof(DevExpress.DataAccess.ResFinder)
			};
			var assemblies = new Dictionary<string, Assembly>();
			// For example, DevExpress.Data.ResFinder yields the key
			// DevExpress.Data.PropertyNamesRes; the distinct suffixes keep the two loops from
			// adding the same key, which Dictionary.Add would reject.
			foreach(var typeName in propertyName) {
				assemblies.Add(typeName.Namespace + ".PropertyNamesRes", typeName.Assembly);
			}
			foreach(var typeName in localization) {
				assemblies.Add(typeName.Namespace + ".LocalizationRes", typeName.Assembly);
			}
			assemblies.Add("DevExpress.DashboardWeb.ResFiles.Dashboard.Win.LocalizationRes", typeof(ResFinder).Assembly);
			assemblies.Add("DevExpress.DashboardWeb.ResFiles.XtraCharts.LocalizationRes", typeof(ResFinder).Assembly);
			assemblies.Add("DevExpress.DashboardWeb.ResFiles.XtraReports.Web.LocalizationRes", typeof(ResFinder).Assembly);
			assemblies.Add("DevExpress.DashboardWeb.ResFiles.WebDashboardDesigner", typeof(ResFinder).Assembly);
			assemblies.Add("DevExpress.DashboardWeb.ResFiles.DevExpress.Utils.UI.LocalizationRes", typeof(ResFinder).Assembly);
			return assemblies;
		}

	}
}
