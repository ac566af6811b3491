// Stand-in for the web control framework: the control and client-UI control bases, the HTTP module, JSON and resource helpers.
// Client scripts and resources are not part of the stand-in: the control renders its container, its client object's options and,
// when no licence is held, a notice.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DevExpress.Web {
	public delegate void CustomJSPropertiesEventHandler(object sender, CustomJSPropertiesEventArgs e);
	public class CustomJSPropertiesEventArgs(Dictionary<string, object> properties) : EventArgs {
		public Dictionary<string, object> Properties { get; } = properties;
	}
	public delegate void CustomDataCallbackEventHandler(object sender, CustomDataCallbackEventArgs e);
	public class CustomDataCallbackEventArgs(string parameter) : EventArgs {
		public string Parameter { get; } = parameter;
		public object Result { get; set; }
	}

	public abstract class ClientSideEventsBase : PropertiesBase {
		protected string GetEventHandler(string name) { return GetStringProperty(name, string.Empty); }
		protected void SetEventHandler(string name, string value) { SetStringProperty(name, string.Empty, value); }
		protected virtual void AddEventNames(List<string> names) { names.Add("Init"); }
	}
	public abstract class CallbackClientSideEventsBase : ClientSideEventsBase {
		public string CustomDataCallback { get { return GetEventHandler("CustomDataCallback"); } set { SetEventHandler("CustomDataCallback", value); } }
		protected override void AddEventNames(List<string> names) {
			base.AddEventNames(names);
			names.Add("CustomDataCallback");
		}
	}

	/// <summary>The control base: a property bag in view state, callbacks, and a root tag with the client object's startup script.</summary>
	public abstract class ASPxWebControl : WebControl, IWebControlObject, IPostBackEventHandler, ICallbackEventHandler {
		public static readonly object EventCustomDataCallback = new object();
		protected static readonly object EventCustomJsProperties = new object();
		[ThreadStatic] static List<Exception> handlerErrors;
		public static string CallbackErrorMessageInternal { get; set; }
		public static void AddErrorForHandler(Exception e) { (handlerErrors ?? (handlerErrors = new List<Exception>())).Add(e); }
		public static void ClearErrorForHandler() { handlerErrors = null; }
		public static string OnCallbackExceptionInternal(Exception e) { return e.Message; }
		public static void RaiseCallbackErrorInternal(object sender) { }

		ClientSideEventsBase clientSideEvents;
		readonly Dictionary<string, object> jsProperties = new Dictionary<string, object>();
		protected virtual Type GetLicenseType() { return GetType(); }

		protected bool GetBoolProperty(string name, bool defaultValue) { return (bool)ViewStateUtils.GetProperty(ViewState, name, defaultValue); }
		protected void SetBoolProperty(string name, bool defaultValue, bool value) { ViewStateUtils.SetProperty(ViewState, name, defaultValue, value); }
		protected string GetStringProperty(string name, string defaultValue) { return ViewStateUtils.GetStringProperty(ViewState, name, defaultValue); }
		protected void SetStringProperty(string name, string defaultValue, string value) { ViewStateUtils.SetStringProperty(ViewState, name, defaultValue, value); }
		protected object GetEnumProperty(string name, object defaultValue) { return ViewStateUtils.GetEnumProperty(ViewState, name, defaultValue); }
		protected void SetEnumProperty(string name, object defaultValue, object value) { ViewStateUtils.SetEnumProperty(ViewState, name, defaultValue, value); }

		protected HttpRequest Request { get { return Page != null ? Page.Request : HttpContext.Current.Request; } }
		public bool EncodeHtml { get { return GetBoolProperty("EncodeHtml", true); } set { SetBoolProperty("EncodeHtml", true, value); } }
		protected string ClientInstanceNameInternal { get { return GetStringProperty("ClientInstanceName", string.Empty); } set { SetStringProperty("ClientInstanceName", string.Empty, value); } }
		protected Dictionary<string, object> JSPropertiesInternal { get { return jsProperties; } }
		protected ClientSideEventsBase ClientSideEventsInternal { get { return clientSideEvents ?? (clientSideEvents = CreateClientSideEvents()); } }
		protected virtual ClientSideEventsBase CreateClientSideEvents() { return null; }
		public virtual string ColorScheme { get { return GetStringProperty("ColorScheme", "light"); } set { SetStringProperty("ColorScheme", "light", value); } }
		protected string UsefulColorScheme { get { return string.IsNullOrEmpty(ColorScheme) ? "light" : ColorScheme; } }
		protected internal bool IsMvcRender() { return false; }

		protected virtual bool HasRootTag() { return true; }
		protected virtual bool HasFunctionalityScripts() { return false; }
		protected virtual string GetClientObjectClassName() { return "ASPxClientControl"; }
		protected virtual void GetCreateClientObjectProperties(IDictionary properties) {
			foreach(KeyValuePair<string, object> pair in JSPropertiesInternal) properties["cp" + pair.Key] = pair.Value;
		}
		protected virtual void CreateControlHierarchy() { }
		protected virtual void RegisterIncludeScripts() { }
		protected void RegisterIncludeScript(Type type, string resourceName) { ResourceManager.RegisterScriptResource(Page, type, resourceName); }
		protected virtual void RegisterScriptBlocks() { }
		protected virtual void RegisterDefaultRenderCssFile() { }
		protected virtual void RaisePostBackEvent(string eventArgument) { }
		protected virtual void RaiseCallbackEvent(string eventArgument) { }
		protected virtual object GetCallbackResult() { return null; }
		protected internal virtual bool IsCallBacksEnabled() { return false; }
		protected virtual string GetStartupScript() {
			Hashtable properties = new Hashtable();
			GetCreateClientObjectProperties(properties);
			CustomJSPropertiesEventHandler handler = (CustomJSPropertiesEventHandler)Events[EventCustomJsProperties];
			if(handler != null) handler(this, new CustomJSPropertiesEventArgs(JSPropertiesInternal));
			string name = ClientInstanceNameInternal.Length > 0 ? ClientInstanceNameInternal : ClientID;
			return string.Format("var {0} = new {1}('{2}', {3});\n", name, GetClientObjectClassName(), ClientID, HtmlConvertor.ToJSON(properties));
		}
		protected override void CreateChildControls() {
			base.CreateChildControls();
			CreateControlHierarchy();
		}
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			RegisterIncludeScripts();
			RegisterDefaultRenderCssFile();
			RegisterScriptBlocks();
		}
		protected override void Render(HtmlTextWriter writer) {
			EnsureChildControls();
			if(HasRootTag()) RenderBeginTag(writer);
			if(!LicenseUtils.IsLicensed(GetLicenseType()))
				writer.Write("<div class=\"dxLicenseNotice\">This control is not licensed.</div>");
			RenderContents(writer);
			writer.Write("<script type=\"text/javascript\">\n" + GetStartupScript() + "</script>");
			if(HasRootTag()) RenderEndTag(writer);
		}
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument) { RaisePostBackEvent(eventArgument); }
		void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument) { RaiseCallbackEvent(eventArgument); }
		string ICallbackEventHandler.GetCallbackResult() { return Convert.ToString(GetCallbackResult()); }
	}

	/// <summary>Base of the controls with a client UI served by an HTTP handler.</summary>
	public abstract class ASPxWebClientUIControl : ASPxWebControl {
		public static bool UseDevExtremeFontHandler { get; set; }
		public static void StaticInitialize() { }
		protected abstract string DefaultHandlerPath { get; }
		protected abstract bool IsHttpHandlerSectionVerified { get; set; }
		protected virtual string DisableHttpValidationPropertyDescription { get { return string.Empty; } }
		protected virtual bool ShouldValidateHttpHandlerSection() { return !IsHttpHandlerSectionVerified; }
	}

	public enum RequestEvent { BeginRequest, PostAcquireRequestState, EndRequest }
	public interface IHttpHandlerSubscriber {
		bool RequestRecipient(HttpRequest request);
		void ProcessRequest(HttpContext context);
		System.Web.SessionState.SessionStateBehavior SessionStateBehavior { get; }
	}
	public interface IHttpModuleSubscriber {
		bool RequestRecipient(HttpRequest request, RequestEvent requestEvent);
		void ProcessRequest();
	}
	/// <summary>The HTTP module that hands requests to the subscribed handlers (register it in Web.config).</summary>
	public class ASPxHttpHandlerModule : IHttpModule {
		static readonly List<IHttpHandlerSubscriber> handlers = new List<IHttpHandlerSubscriber>();
		public static void Subscribe(IHttpHandlerSubscriber subscriber) { Subscribe(subscriber, false); }
		public static void Subscribe(IHttpHandlerSubscriber subscriber, bool ignoreSessionState) { lock(handlers) handlers.Add(subscriber); }
		public void Init(HttpApplication application) {
			application.PostResolveRequestCache += (s, e) => {
				HttpContext context = ((HttpApplication)s).Context;
				IHttpHandlerSubscriber subscriber;
				lock(handlers) subscriber = handlers.FirstOrDefault(h => h.RequestRecipient(context.Request));
				if(subscriber != null) context.RemapHandler(new SubscriberHandler(subscriber));
			};
		}
		public void Dispose() { }
		class SubscriberHandler(IHttpHandlerSubscriber subscriber) : IHttpHandler {
			public bool IsReusable { get { return false; } }
			public void ProcessRequest(HttpContext context) { subscriber.ProcessRequest(context); }
		}
	}
	public class DevExtremeFontProviderSubscriber(Func<bool> enabled) : IHttpHandlerSubscriber {
		public bool RequestRecipient(HttpRequest request) { return enabled() && request.Path.EndsWith("DXFONT.axd", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// Every matching request gets a 404 status in this stub, so no font is returned; the
		/// library serves the requested font file from this handler.
		/// </summary>
		public void ProcessRequest(HttpContext context) { context.Response.StatusCode = 404; }
		public System.Web.SessionState.SessionStateBehavior SessionStateBehavior { get { return System.Web.SessionState.SessionStateBehavior.Disabled; } }
	}
	public static class ControlConstants {
		public const string CommonDesignerEditorTypeName = "DevExpress.Web.Design.CommonDesignerEditor";
	}
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class AutoFormatUrlPropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ToolboxTabNameAttribute(string name) : Attribute { public string Name { get; } = name; }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DXWebToolboxItemAttribute(bool visible) : Attribute { public bool Visible { get; } = visible; }
}
namespace DevExpress.Web.Internal {
	public interface IJSONCustomObject {
		int PropertiesCount { get; }
		string GetPropertyName(int index);
		object GetPropertyValue(int index);
	}
	public enum JSONDateFormat { Default, ISO8601 }
	public class JSONOptions(bool encodeHtml, bool useSingleQuotes, bool processEnums) {
		public bool UseDoubleQuotesMark { get; set; }
		public bool ProcessStructs { get; set; }
		public JSONDateFormat DateFormat { get; set; }
		public bool AddRoundBrackets { get; set; }
		public bool ConvertBytesToBase64 { get; set; }
		public bool ProcessRecursiveObjects { get; set; }
		public bool EnableTruncatedUnicodeNumbers { get; set; }
	}
	/// <summary>JSON reading (objects as Hashtable, arrays as ArrayList) and writing (with custom JSON objects).</summary>
	public static class HtmlConvertor {
		public static object FromJSON(string json) { return FromToken(JToken.Parse(json)); }
		static object FromToken(JToken token) {
			switch(token.Type) {
				case JTokenType.Object:
					Hashtable table = new Hashtable();
					foreach(JProperty property in ((JObject)token).Properties()) table[property.Name] = FromToken(property.Value);
					return table;
				case JTokenType.Array: return new ArrayList(token.Select(FromToken).ToList());
				case JTokenType.Integer:
					long value = (long)token;
					return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
				case JTokenType.Null: case JTokenType.Undefined: return null;
				default: return ((JValue)token).Value;
			}
		}
		public static string ToJSON(object value) { return ToJSON(value, new JSONOptions(true, false, false)); }
		public static string ToJSON(object value, JSONOptions options) {
			JsonSerializerSettings settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat, Converters = { new CustomObjectConverter() } };
			if(!options.ProcessRecursiveObjects) settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
			return JsonConvert.SerializeObject(value, settings);
		}
		class CustomObjectConverter : Newtonsoft.Json.JsonConverter {
			public override bool CanConvert(Type objectType) { return typeof(IJSONCustomObject).IsAssignableFrom(objectType); }
			public override bool CanRead { get { return false; } }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) { throw new NotSupportedException(); }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				IJSONCustomObject obj = (IJSONCustomObject)value;
				writer.WriteStartObject();
				for(int i = 0; i < obj.PropertiesCount; i++) {
					writer.WritePropertyName(obj.GetPropertyName(i));
					serializer.Serialize(writer, obj.GetPropertyValue(i));
				}
				writer.WriteEndObject();
			}
		}
	}
	public static class HttpUtils {
		public static void EndResponse() {
			HttpContext context = HttpContext.Current;
			if(context != null) context.ApplicationInstance.CompleteRequest();
		}
		public static void WriteFileToResponse(Page page, Stream stream, string fileName, bool saveAsFile, string fileFormat, string contentType, bool endResponse) {
			HttpResponse response = HttpContext.Current.Response;
			response.ContentType = contentType;
			if(saveAsFile) response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlPathEncode(fileName + "." + fileFormat));
			stream.CopyTo(response.OutputStream);
			if(endResponse) EndResponse();
		}
	}
	public static class UrlUtils {
		public static string ResolvePhysicalPath(string url) { return HttpContext.Current.Server.MapPath(url); }
	}
	/// <summary>Registers the control's client resources: their files are not part of the stand-in, so nothing is emitted.</summary>
	public static class ResourceManager {
		public static void RegisterScriptResource(Page page, Type type, string resourceName) { }
		public static void RegisterScriptResource(Page page, Type type, string resourceName, bool useStandardRegistration) { }
		public static void RegisterCssResource(Page page, Type type, string resourceName) { }
		public static void RegisterCssResource(Page page, Type type, string resourceName, bool useStandardRegistration) { }
	}
	public static class ScriptBlocksManager {
		public static void RegisterScriptBlock(Page page, string name, string script) {
			if(page != null) page.ClientScript.RegisterStartupScript(typeof(ScriptBlocksManager), name, script, true);
		}
	}
	public static class CldrDataUtils {
		/// <summary>
		/// Both methods return an empty JSON object in this stub, whatever culture or language is
		/// asked for; the library returns the CLDR globalization data.
		/// </summary>
		public static string GetSupplementalJson() { return "{}"; }
		public static string GetCldrDataJson(string cultureName, string languageName) { return "{}"; }
	}
	public class ThirdPartyRegistrationUtils {
		/// <summary>
		/// All four methods have empty bodies in this stub, so no script or style file reaches the
		/// page; the library registers the jQuery, jQuery UI and Knockout files.
		/// </summary>
		public void RegisterJQueryScript(Page page) { }
		public void RegisterJQueryUIScript(Page page) { }
		public void RegisterKnockoutScript(Page page) { }
		public void RegisterJQueryUICss(Page page) { }
	}
}
namespace DevExpress.Web.Resources {
	public static class RegistrationUtils {
		/// <summary>
		/// Every registration method here has an empty body, so no script or style is added to the
		/// page, and GetHtmlResource always returns an empty string; the library registers these
		/// resources and reads the named HTML resource.
		/// </summary>
		public static void RegisterGlobalizeScript(Page page) { }
		public static void RegisterAceEditorScript(Page page) { }
		public static void RegisterAceEditorTheme(Page page, bool isLight) { }
		public static void RegisterDevExtremeBaseScript(Page page, Type type) { }
		public static void RegisterDevExtremeWebWidgetsScript(Page page, Type type) { }
		public static void RegisterDevExtremeVizWidgetsScript(Page page, Type type) { }
		public static void RegisterDevExtremeCss(Page page, Type type, string colorScheme) { }
		public static void RegisterDxDesignerScripts(Page page) { }
		public static void RegisterDxDesignerCss(Page page, string colorScheme) { }
		public static void RegisterDxQueryBuilderScripts(Page page) { }
		public static void RegisterDxQueryBuilderCss(Page page) { }
		public static string GetHtmlResource(Type type, string resourceName) { return string.Empty; }
	}
}
namespace DevExpress.Web.Internal {
	/// <summary>Asks the licence provider named on a control type for its licence; a control without a full licence renders a notice.</summary>
	public static class LicenseUtils {
		static readonly Dictionary<Type, Utils.About.DXLicenseType> licenses = new Dictionary<Type, Utils.About.DXLicenseType>();
		public static void ValidateLicense(Type type) {
			LicenseProviderAttribute attribute = (LicenseProviderAttribute)Attribute.GetCustomAttribute(type, typeof(LicenseProviderAttribute));
			LicenseProvider provider = attribute != null && attribute.LicenseProvider != null ? (LicenseProvider)Activator.CreateInstance(attribute.LicenseProvider) : null;
			Utils.About.DXLicense license = provider != null ? provider.GetLicense(LicenseManager.CurrentContext, type, null, false) as Utils.About.DXLicense : null;
			lock(licenses) licenses[type] = license != null ? license.LicenseType : Utils.About.DXLicenseType.Unknown;
		}
		public static bool IsLicensed(Type type) {
			Utils.About.DXLicenseType licenseType;
			lock(licenses) return licenses.TryGetValue(type, out licenseType) && licenseType == Utils.About.DXLicenseType.Full;
		}
	}
}
namespace DevExpress.Web.WebClientUIControl.Internal {
	/// <summary>Design-time icons of client-UI controls, read from the control assembly's resources.</summary>
	public abstract class ClientControlsDesignModeImages {
		protected abstract string IconName { get; }
		protected abstract Type GetResourceType();
		protected abstract string GetResourceImagePath();
	}
}
namespace DevExpress.Web.Resources.Native {
	public class ResourceFileInfo(string baseName, System.Reflection.Assembly assembly) {
		public string BaseName { get; } = baseName;
		public System.Reflection.Assembly Assembly { get; } = assembly;
	}
	/// <summary>The web library's own localization files; the stand-in ships none.</summary>
	public class LocalizationFilesSet : List<ResourceFileInfo> { }
	public static class LocalizationGenerator {
		/// <summary>All strings of the given resources for a culture; resources that are missing are skipped.</summary>
		public static Dictionary<string, string> CreateLocalizationSet(IEnumerable<ResourceFileInfo> resources, System.Globalization.CultureInfo culture, object filter) {
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach(ResourceFileInfo info in resources) {
				try {
					System.Resources.ResourceSet set = new System.Resources.ResourceManager(info.BaseName, info.Assembly).GetResourceSet(culture, true, true);
					if(set != null) foreach(DictionaryEntry entry in set) if(entry.Value is string) result[(string)entry.Key] = (string)entry.Value;
				} catch(System.Resources.MissingManifestResourceException) { }
			}
			return result;
		}
	}
}
