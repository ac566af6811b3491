/*
 * Builds the localization string dictionary for the current UI culture. It turns each key/value
 * pair from LocalizationInitializerHelper into a ResourceFileInfo, appends those after the entries
 * of a new LocalizationFilesSet, and passes the combined sequence to
 * LocalizationGenerator.CreateLocalizationSet.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.DashboardWeb.Native;
using DevExpress.Web.Resources.Native;

namespace DevExpress.DashboardWeb.Designer.Native {
	public static class LocalizationInitializer {
		public static Dictionary<string, string> GetLocalization() {
			var additionalLocalizationInfo = LocalizationInitializerHelper.GetLocalizationResources();
			var manager = new LocalizationFilesSet();
			var subModules = additionalLocalizationInfo.Select(info => new ResourceFileInfo(info.Key, info.Value)).ToArray();
			IEnumerable<ResourceFileInfo> resources = manager.Concat(subModules);
			return LocalizationGenerator.CreateLocalizationSet(resources, CultureInfo.CurrentUICulture, null);
		}
	}
}
