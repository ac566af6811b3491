/*
 * Registers the dashboard's scripts, stylesheets and HTML templates on a page of type T through
 * three injected helpers. RegisterScripts adds third-party libraries first, then DevExtreme and
 * designer scripts, then the dashboard bundle. RegisterCss follows the same pattern for styles and
 * also sets the chart theme and editor theme from the colour scheme. A derived class supplies the
 * scripts-checker registration and, through GetType, the type passed to the DevExtreme helpers.
 */
using System.Text;
using System.Web.UI;
using DevExpress.DashboardCommon;
namespace DevExpress.DashboardWeb.Native {
	public abstract class ResourcesRegistratorBase<T> {
		readonly IResourceManager<T> resourceManager;
		readonly IRegistrationUtils<T> registrationUtils;
		readonly IThirdPartyRegistrationUtils<T> thirdPartyRegistrationUtils;
		protected abstract void RegisterScriptsCheckerResource(T page);
		public ResourcesRegistratorBase(IResourceManager<T> resourceManager, IRegistrationUtils<T> registrationUtils, IThirdPartyRegistrationUtils<T> thirdPartyRegistrationUtils) {
			this.resourceManager = resourceManager;
			this.registrationUtils = registrationUtils;
			this.thirdPartyRegistrationUtils = thirdPartyRegistrationUtils;
		}
		public void RegisterScripts(T page) {
			RegisterThirdPartyFrameworksScripts(page);
			RegisterDevExtremeScripts(page);
			// The embedded dashboard script is registered last, after every library call above it.
			resourceManager.RegisterScriptResource(page, typeof(ResourcesRegistratorBase<>), "DevExpress.DashboardWeb.Scripts.dx-dashboard.min.js");
		}
		public void RegisterCss(T page, string colorScheme) {
			thirdPartyRegistrationUtils.RegisterJQueryUICss(page);
			RegisterDevExtremeCss(page, colorScheme);
			// The .compact suffix is dropped from the file name, so light.compact gives
			// dx-dashboard.light.min.css; colorScheme must not be null because Replace is called
			// on it.
			resourceManager.RegisterCssResource(page, typeof(ResourcesRegistratorBase<>), "DevExpress.DashboardWeb.Css.dx-dashboard." + colorScheme.Replace(".compact", string.Empty) + ".min.css");
			RegisterWidgetsTheme(page, colorScheme);
			// The editor theme flag is true for any scheme containing light, such as
			// light.compact, and false for one like dark.
			registrationUtils.RegisterAceEditorTheme(page, colorScheme.Contains("light"));
		}
		public void RegisterWidgetsTheme(T page, string colorScheme) {
			// Emits a script block keyed DashboardColorScheme that sets the DevExtreme chart theme
			// to the scheme without .compact.
			resourceManager.RegisterScriptBlock(page, "DashboardColorScheme", string.Format("DevExpress.viz.currentTheme('generic', '{0}');", colorScheme.Replace(".compact", string.Empty)));
		}
		/// <summary>
		/// Returns the dashboard HTML template followed by the SVG images, each on its own line.
		/// </summary>
		public string GetHtmlResources() {
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(GetHtmlResource("DevExpress.DashboardWeb.Html.dx-dashboard.html"));
			builder.AppendLine(GetSvgResourceString());
			return builder.ToString();
		}
		public string GetSvgResourceString() {
			// Wraps the SVG resource in a hidden div so it is present in the page without being
			// shown.
			return string.Format("<div style=\"display: none\">{0}</div>", GetHtmlResource("DevExpress.DashboardWeb.Images.dx-dashboard.svg"));
		}
		protected void RegisterThirdPartyFrameworksScripts(T page) {
			thirdPartyRegistrationUtils.RegisterJQueryScript(page);
			thirdPartyRegistrationUtils.RegisterJQueryUIScript(page);
			thirdPartyRegistrationUtils.RegisterKnockoutScript(page);
			registrationUtils.RegisterGlobalizeScript(page);
			registrationUtils.RegisterAceEditorScript(page);
			RegisterScriptsCheckerResource(page);
		}
		protected void RegisterDevExtremeScripts(T page) {
			// GetType() passes the runtime, derived type, unlike the embedded resources, which are
			// located through the open generic base type.
			registrationUtils.RegisterDevExtremeBaseScript(page, GetType());
			registrationUtils.RegisterDevExtremeWebWidgetsScript(page, GetType());
			registrationUtils.RegisterDevExtremeVizWidgetsScript(page, GetType());
			registrationUtils.RegisterDxDesignerScripts(page);
			registrationUtils.RegisterDxQueryBuilderScripts(page);
		}
		protected void RegisterDevExtremeCss(T page, string colorScheme) {
			registrationUtils.RegisterDevExtremeCss(page, GetType(), colorScheme);
			registrationUtils.RegisterDxDesignerCss(page, colorScheme);
			registrationUtils.RegisterDxQueryBuilderCss(page, colorScheme);
		}
		string GetHtmlResource(string resourceName) {
			return registrationUtils.GetHtmlResource(typeof(ResourcesRegistratorBase<>), resourceName);
		}
	}
}
