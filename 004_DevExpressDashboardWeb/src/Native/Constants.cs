/*
 * Holds string constants for color scheme names and for the resource names of the dashboard's
 * scripts, styles, HTML and images, plus a few public category names. Each resource name is a
 * namespace-like prefix ending in a dot, followed by a file name. The two theme patterns take a
 * color scheme name in their {0} slot, so they can produce the per-scheme CSS names that are also
 * listed separately.
 */
namespace DevExpress.DashboardWeb.Native {
	public static class Constants {
		/// <summary>
		/// Appending this postfix to ColorSchemeLight or ColorSchemeDark gives the compact names
		/// below, for example "light" + ".compact" = "light.compact".
		/// </summary>
		internal const string ColorSchemeCompactPostfix = ".compact";
		internal const string ColorSchemeLight = "light";
		internal const string ColorSchemeDark = "dark";
		internal const string ColorSchemeLightCompact = "light.compact";
		internal const string ColorSchemeDarkCompact = "dark.compact";
		/// <summary>
		/// These are public, unlike the other constants here, so the category names are visible
		/// outside the assembly.
		/// </summary>
		public const string CategoryData = "Data";
		public const string CategoryClientSide = "Client-Side";
		public const string CategoryBehavior = "Behavior";
		public const string CategoryAppearance = "Appearance";
		public const string CategoryDashboardStorage = "Dashboard Storage";
		/// <summary>
		/// Each prefix ends in a dot, so adding a file name gives a full resource name:
		/// ClientResourcesScriptsPath + "Common.js" equals CommonScriptResourceName.
		/// </summary>
		internal const string ClientResourcesImagesPath = "DevExpress.DashboardWeb.Images.";
		internal const string ClientResourcesScriptsPath = "DevExpress.DashboardWeb.Scripts.";
		internal const string ClientResourcesCssPath = "DevExpress.DashboardWeb.Css.";
		internal const string ClientResourcesHtmlPath = "DevExpress.DashboardWeb.Html.";
		/// <summary>
		/// Same value as ClientResourcesImagesPath.
		/// </summary>
		internal const string DashboardViewerImagesPath = "DevExpress.DashboardWeb.Images.";

		/// <summary>
		/// Full resource names for single scripts, HTML, images and styles, each built from one of
		/// the prefixes above.
		/// </summary>
		internal const string ScriptsCheckerResourceName = "DevExpress.DashboardWeb.Scripts.scriptschecker.js";
		internal const string JQueryCheckerResourceName = "DevExpress.DashboardWeb.Scripts.jquerychecker.js";
		internal const string CommonScriptResourceName = "DevExpress.DashboardWeb.Scripts.Common.js";
		internal const string ClientDataAPIScriptResourceName = "DevExpress.DashboardWeb.Scripts.ClientDataAPI.js";
		internal const string DashboardDesignerScriptResourceName = "DevExpress.DashboardWeb.Scripts.DashboardDesigner.js";
		internal const string DashboardViewerScriptResourceName = "DevExpress.DashboardWeb.Scripts.DashboardViewer.js";
		internal const string DashboardDesignerHtmlName = "DevExpress.DashboardWeb.Html.dx-dashboard.html";
		internal const string DashboardControlImagesName = "DevExpress.DashboardWeb.Images.dx-dashboard.svg";
		internal const string DashboardScriptsName = "DevExpress.DashboardWeb.Scripts.dx-dashboard.min.js";
		internal const string DashboardLightCssName = "DevExpress.DashboardWeb.Css.dx-dashboard.light.min.css";
		internal const string DashboardLightCompactCssName = "DevExpress.DashboardWeb.Css.dx-dashboard.light.compact.min.css";
		internal const string DashboardDarkCssName = "DevExpress.DashboardWeb.Css.dx-dashboard.dark.min.css";
		internal const string DashboardDarkCompactCssName = "DevExpress.DashboardWeb.Css.dx-dashboard.dark.compact.min.css";
		/// <summary>
		/// Formatting this pattern with a color scheme name fills {0}, so "light.compact" yields
		/// the same string as DashboardLightCompactCssName.
		/// </summary>
		internal const string DashboardThemeCssResourcePattern = "DevExpress.DashboardWeb.Css.dx-dashboard.{0}.min.css";

		internal const string LegacyViewerScriptResourceName = "DevExpress.DashboardWeb.Scripts.dx-dashboard-legacy-viewer.min.js";
		internal const string LegacyViewerLightCssResourceName = "DevExpress.DashboardWeb.Css.dx-dashboard-legacy-viewer.light.min.css";
		internal const string LegacyViewerDarkCssResourceName = "DevExpress.DashboardWeb.Css.dx-dashboard-legacy-viewer.dark.min.css";
		internal const string LegacyViewerLightCompactCssResourceName = "DevExpress.DashboardWeb.Css.dx-dashboard-legacy-viewer.light.compact.min.css";
		internal const string LegacyViewerDarkCompactCssResourceName = "DevExpress.DashboardWeb.Css.dx-dashboard-legacy-viewer.dark.compact.min.css";
		/// <summary>
		/// The legacy viewer follows the same scheme, so formatting with "dark" yields
		/// LegacyViewerDarkCssResourceName.
		/// </summary>
		internal const string LegacyViewerThemeCssResourcePattern = "DevExpress.DashboardWeb.Css.dx-dashboard-legacy-viewer.{0}.min.css";
	}
}
