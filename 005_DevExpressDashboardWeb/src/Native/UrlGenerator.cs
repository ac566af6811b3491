/*
 * Builds query-string URLs for dashboard actions, targeting the DXDD.axd handler unless a custom
 * handler URI is given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb;
namespace DevExpress.DashboardWeb.Native {
    public static class UrlGenerator {
        static string CreateUrl(string relativeUrl) {
            if(HttpContext.Current != null && HttpContext.Current.Request != null) {
                // With session state enabled, the URL is absolute: scheme, host and port, then the
                // application root resolved from ~/, then DXDD.axd and the query. With session
                // state disabled, or no current request, the URL stays relative.
                if (DashboardBootstrapper.SessionState != System.Web.SessionState.SessionStateBehavior.Disabled)
                    return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + System.Web.VirtualPathUtility.ToAbsolute("~/") + relativeUrl;
                else
                    return relativeUrl;
            }
            return relativeUrl;
        }
        public static string Generate(string action) {
            return Generate(action, (IDictionary<string, object>)null);
        }
        public static string Generate(string actionName, IDictionary<string, object> routeValues) {
            return Generate(actionName, string.Empty, routeValues);
        }
        public static string Generate(string actionName, string customHandlerUri, IDictionary<string, object> routeValues) {
            StringBuilder actionUrl = new StringBuilder();
            actionUrl.Append("?");
            // Keys and values are URL-encoded. For action Load with id = "my dash", the query is
            // ?action=Load&id=my+dash. A null value becomes an empty string through
            // Convert.ToString.
            actionUrl.Append(string.Format("action={0}", HttpUtility.UrlEncode(actionName)));
            if(routeValues != null) {
                foreach(KeyValuePair<string, object> item in routeValues)
                    actionUrl.Append(string.Format("&{0}={1}", HttpUtility.UrlEncode(item.Key), HttpUtility.UrlEncode(Convert.ToString(item.Value))));
            }
            var relativeUrl = actionUrl.ToString();
            if(string.IsNullOrEmpty(customHandlerUri)) {
                return CreateUrl("DXDD.axd" + relativeUrl);
			} else {
                // A custom handler URI is prepended as given and skips the absolute-URL step.
                return customHandlerUri + relativeUrl;
            }
        }
    }
}
