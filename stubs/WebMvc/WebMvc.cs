// Stand-in for the MVC extensions library: extension registrators, the viewer extension and URL generation (called members only).
using System;
using System.Web;
using System.Web.Routing;
using System.Web.UI;
using DevExpress.DashboardWeb;

namespace DevExpress.Web.Mvc {
	public static class DevExpressHelper { }
}
namespace DevExpress.Web.Mvc.Internal {
	/// <summary>Describes an MVC extension: its class, its settings class and the controls it renders.</summary>
	public abstract class ExtensionRegistrator {
		public abstract Type ExtensionClass { get; }
		public abstract Type SettingsClass { get; }
		protected abstract ASPxWebControl[] GetControls();
		protected virtual void ApplyThemeRecurcive(Control control, string theme, string skinID, bool isThemeSpecified) { }
		protected virtual string GetControlsSetKey(string theme, string skinID) { return theme + "|" + skinID; }
	}
	public static class Utils {
		/// <summary>The URL of a controller action through the application's routes.</summary>
		public static string GetUrl(object routeValues) {
			HttpContextBase context = new HttpContextWrapper(HttpContext.Current);
			RequestContext requestContext = new RequestContext(context, RouteTable.Routes.GetRouteData(context) ?? new RouteData());
			VirtualPathData path = RouteTable.Routes.GetVirtualPath(requestContext, new RouteValueDictionary(routeValues));
			return path != null ? path.VirtualPath : null;
		}
	}
	public class MVCxDashboardViewer(bool isCallback) : ASPxDashboardViewer { }
	public class DashboardViewerSettings { }
	public class DashboardViewerExtension { }
	public class DashboardExtensionSettings { }
	public class DashboardExtension { }
}
