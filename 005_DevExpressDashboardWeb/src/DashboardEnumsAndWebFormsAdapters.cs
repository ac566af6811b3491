/*
 * Adapts the DevExpress Web Forms infrastructure to the dashboard's platform-neutral interfaces,
 * and declares the public dashboard enumerations. DashboardExceptionHelper turns an exception into
 * a JSON error body: WebFormsJsonSerializer writes the body, and the ASPxWebControl callback-error
 * hooks compute the message. WebFormsResourcesRegistrator hands its base class three adapters.
 * Each adapter forwards interface calls for a Page to the static DevExpress registration helpers,
 * so the base works through IResourceManager, IRegistrationUtils and IThirdPartyRegistrationUtils.
 * WebFormsDataProtectionService forwards protect and unprotect requests on XML elements to a
 * protector built once per instance.
 */
using System;
using System.Web.UI;
using System.Collections;
using System.Web;
using System.Web.UI.HtmlControls;
using System.IO.Compression;
using System.Xml.Linq;
using System.Linq;
using DevExpress.Utils;
using DevExpress.Web;
using DevExpress.Data.Browsing;
using DevExpress.Web.Internal;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb.Native;
using DevExpress.DataAccess.Native.Sql;
using System.Reflection.Emit;
using DevExpress.DashboardCommon.Native;
using System.Xml.Serialization;
namespace DevExpress.DashboardWeb {
	/// <summary>
	/// Values are pinned explicitly, so Light is 0 and Dark is 1 whenever the theme is stored or
	/// passed as a number.
	/// </summary>
	public enum DashboardTheme {
		Light = 0,
		Dark = 1
	}
	#region enums
	#region Obsolete
	/// <summary>
	/// Each enumeration in this region carries an Obsolete attribute that points callers to the
	/// same-named type in DevExpress.DashboardCommon, or, for the filter state, to the
	/// ExportFilters property. Uses of these types therefore compile with a warning.
	/// </summary>
	[Obsolete("The DashboardExportImageFormat enumeration is obsolete now. Use the DashboardExportImageFormat enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum DashboardExportImageFormat { Png, Gif, Jpg }
	[Obsolete("The DashboardExportScaleMode enumeration is obsolete now. Use the DashboardExportScaleMode enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum DashboardExportScaleMode { None, UseScaleFactor, AutoFitToPageWidth, AutoFitWithinOnePage }
	[Obsolete("The ChartExportSizeMode enumeration is obsolete now. Use the ChartExportSizeMode enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum ChartExportSizeMode { None, Stretch, Zoom }
	[Obsolete("The RangeFilterExportSizeMode enumeration is obsolete now. Use the RangeFilterExportSizeMode enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum RangeFilterExportSizeMode { None, Stretch, Zoom }
	/// <summary>
	/// Zoom is set to 2, so the members are None = 0 and Zoom = 2 and no member has the value 1.
	/// The map enumeration below uses the same numbering.
	/// </summary>
	[Obsolete("The TreemapExportSizeMode enumeration is obsolete now. Use the TreemapExportSizeMode enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum TreemapExportSizeMode { None, Zoom = 2 }
	[Obsolete("The MapExportSizeMode enumeration is obsolete now. Use the MapExportSizeMode enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum MapExportSizeMode { None, Zoom = 2 }
	[Obsolete("The DashboardExportPageLayout enumeration is obsolete now. Use the DashboardExportPageLayout enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum DashboardExportPageLayout { Portrait, Landscape }
	[Obsolete("The DashboardExportFilterState enumeration is obsolete now. Use the ExportFilters property and DashboardStateExcelExportPosition enumeration instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum DashboardExportFilterState { None, Below, SeparatePage }
	[Obsolete("The DashboardExportExcelFormat enumeration is obsolete now. Use the ExcelFormat enumeration from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/Support/Center/Question/Details/T488764")]
	public enum DashboardExportExcelFormat { Csv, Xls, Xlsx }
	#endregion
	#endregion
}
namespace DevExpress.DashboardWeb.Native {
	public static class DashboardExceptionHelper {
		/// <summary>
		/// Builds a one-entry Hashtable keyed "Message" and serializes it, so a message such as
		/// Timeout yields {"Message":"Timeout"}, with double quotes per the serializer options.
		/// </summary>
		static string GetJson(string message) {
			Hashtable exceptionHashtable = new Hashtable();
			exceptionHashtable.Add("Message", message);
			WebFormsJsonSerializer serializer = new WebFormsJsonSerializer();
			return serializer.ObjectToJson(exceptionHashtable);
		}
		/// <summary>
		/// Runs the Web Forms callback-error steps before writing: the error is registered for the
		/// handler, the callback message is computed from the exception, the error event is raised,
		/// and the handler error is cleared. The message is then read back from
		/// CallbackErrorMessageInternal and written as JSON, with a status code that
		/// DashboardExceptionHelperCore picks for this exception.
		/// </summary>
		public static void HandleException(Exception exception, HttpResponseBase response) {
			ASPxWebControl.AddErrorForHandler(exception);
			ASPxWebControl.CallbackErrorMessageInternal = ASPxWebControl.OnCallbackExceptionInternal(exception);
			ASPxWebControl.RaiseCallbackErrorInternal(null);
			ASPxWebControl.ClearErrorForHandler();
			response.ContentType = "application/json";
			response.StatusCode = DashboardExceptionHelperCore.GetHttpStatusCode(exception);
			response.Write(GetJson(ASPxWebControl.CallbackErrorMessageInternal));
		}
	}
	#region WebForms Infrastructure
	public class WebFormsDataProtectionService : IDataProtectionService {
		/// <summary>
		/// Built once in the constructor and reused for every Protect and Unprotect call on this
		/// instance.
		/// </summary>
		readonly DataSourceProtectorFactory dataSourceProtector;

		public WebFormsDataProtectionService() {
			this.dataSourceProtector = new DataSourceProtectorFactory(new SecureDataConverterBase());
		}
		public void Protect(XElement element) {
			this.dataSourceProtector.Protect(element);
		}
		public void Unprotect(XElement element) {
			this.dataSourceProtector.Unprotect(element);
		}
	}
	public class WebFormsJsonSerializer : IJsonSerializer {
		public WebFormsJsonSerializer() {
		}
		/// <summary>
		/// The cast throws InvalidCastException when the parsed value is a non-null object of some
		/// other type.
		/// </summary>
		public Hashtable JsonToHashtable(string json) {
			return (Hashtable)HtmlConvertor.FromJSON(json);
		}
		public object JsonToObject(string json) {
			return HtmlConvertor.FromJSON(json);
		}
		/// <summary>
		/// The options fix the output shape: double-quoted strings, structs serialized, dates in
		/// ISO 8601, byte arrays as Base64 strings, no surrounding round brackets, and recursive
		/// object references not processed.
		/// </summary>
		public string ObjectToJson(object value) {
			var options = new JSONOptions(true, false, false) {
				UseDoubleQuotesMark = true,
				ProcessStructs = true,
				DateFormat = JSONDateFormat.ISO8601,
				AddRoundBrackets = false,
				ConvertBytesToBase64 = true,
				ProcessRecursiveObjects = false,
				EnableTruncatedUnicodeNumbers = false
			};

			return HtmlConvertor.ToJSON(value, options);
		}
	}
	/// <summary>
	/// Supplies the base class with the three adapters below, so the base class's registrations
	/// reach the static DevExpress helpers through them.
	/// </summary>
	public class WebFormsResourcesRegistrator : ResourcesRegistratorBase<Page> {
		public WebFormsResourcesRegistrator() : base(new ResourceManagerAdapter(), new RegistrationUtilsAdapter(), new ThirdPartyRegistrationUtilsAdapter()) {
		}
		/// <summary>
		/// GetType() returns the runtime type, so in a subclass the scripts checker resource is
		/// registered against the subclass type rather than this class.
		/// </summary>
		protected override void RegisterScriptsCheckerResource(Page page) {
			ResourceManager.RegisterScriptResource(page, GetType(), "DevExpress.DashboardWeb.Scripts.scriptschecker.js");
		}
	}
	/// <summary>
	/// Each member forwards unchanged to the static ResourceManager, or to ScriptBlocksManager for
	/// script blocks, so Page-based registration can be called through the generic interface.
	/// </summary>
	public class ResourceManagerAdapter : IResourceManager<Page> {
		public void RegisterScriptResource(Page page, Type type, string resourceName) {
			ResourceManager.RegisterScriptResource(page, type, resourceName);
		}
		public void RegisterScriptResource(Page page, Type type, string resourceName, bool useStandardRegistration) {
			ResourceManager.RegisterScriptResource(page, type, resourceName, useStandardRegistration);
		}
		public void RegisterCssResource(Page page, Type type, string resourceName) {
			ResourceManager.RegisterCssResource(page, type, resourceName);
		}
		public void RegisterCssResource(Page page, Type type, string resourceName, bool useStandardRegistration) {
			ResourceManager.RegisterCssResource(page, type, resourceName, useStandardRegistration);
		}
		public void RegisterScriptBlock(Page page, string name, string script) {
			ScriptBlocksManager.RegisterScriptBlock(page, name, script);
		}
	}
	/// <summary>
	/// Each member forwards to the matching static method of Web.Resources.RegistrationUtils.
	/// </summary>
	public class RegistrationUtilsAdapter : IRegistrationUtils<Page> {
		public void RegisterGlobalizeScript(Page page) {
			Web.Resources.RegistrationUtils.RegisterGlobalizeScript(page);
		}
		public void RegisterAceEditorScript(Page page) {
			Web.Resources.RegistrationUtils.RegisterAceEditorScript(page);
		}
		public void RegisterAceEditorTheme(Page page, bool isLight) {
			Web.Resources.RegistrationUtils.RegisterAceEditorTheme(page, isLight);
		}
		public void RegisterDevExtremeBaseScript(Page page, Type type) {
			Web.Resources.RegistrationUtils.RegisterDevExtremeBaseScript(page, type);
		}
		public void RegisterDevExtremeWebWidgetsScript(Page page, Type type) {
			Web.Resources.RegistrationUtils.RegisterDevExtremeWebWidgetsScript(page, type);
		}
		public void RegisterDevExtremeVizWidgetsScript(Page page, Type type) {
			Web.Resources.RegistrationUtils.RegisterDevExtremeVizWidgetsScript(page, type);
		}
		public void RegisterDevExtremeCss(Page page, Type type, string colorScheme) {
			Web.Resources.RegistrationUtils.RegisterDevExtremeCss(page, type, colorScheme);
		}
		public void RegisterDxDesignerScripts(Page page) {
			Web.Resources.RegistrationUtils.RegisterDxDesignerScripts(page);
		}
		public void RegisterDxDesignerCss(Page page, string colorScheme) {
			Web.Resources.RegistrationUtils.RegisterDxDesignerCss(page, colorScheme);
		}
		public void RegisterDxQueryBuilderScripts(Page page) {
			Web.Resources.RegistrationUtils.RegisterDxQueryBuilderScripts(page);
		}
		public void RegisterDxQueryBuilderCss(Page page, string colorScheme) {
			Web.Resources.RegistrationUtils.RegisterDxQueryBuilderCss(page);
		}
		public string GetHtmlResource(Type type, string resourceName) {
			return Web.Resources.RegistrationUtils.GetHtmlResource(type, resourceName);
		}
	}
	/// <summary>
	/// Inherits the jQuery, jQuery UI and Knockout registration from ThirdPartyRegistrationUtils
	/// and exposes it through explicit interface implementations. These Page-typed members are
	/// therefore reachable only through an IThirdPartyRegistrationUtils&lt;Page&gt; reference.
	/// </summary>
	public class ThirdPartyRegistrationUtilsAdapter : ThirdPartyRegistrationUtils, IThirdPartyRegistrationUtils<Page> {
		void IThirdPartyRegistrationUtils<Page>.RegisterJQueryScript(Page page) {
			RegisterJQueryScript(page);
		}
		void IThirdPartyRegistrationUtils<Page>.RegisterJQueryUIScript(Page page) {
			RegisterJQueryUIScript(page);
		}
		void IThirdPartyRegistrationUtils<Page>.RegisterKnockoutScript(Page page) {
			RegisterKnockoutScript(page);
		}
		void IThirdPartyRegistrationUtils<Page>.RegisterJQueryUICss(Page page) {
			RegisterJQueryUICss(page);
		}
	}
	#endregion
}
