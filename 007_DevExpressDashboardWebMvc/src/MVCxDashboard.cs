/*
 * Adapts the ASP.NET dashboard control to MVC. Its callback URLs go through a configurable
 * controller, and it adds the MVC utility script to its includes.
 */
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardWeb;
using DevExpress.Web.Mvc;
namespace DevExpress.DashboardWeb.Mvc {
    public class MVCxDashboard: ASPxDashboard {
        static MVCxDashboard() {
            ExtractCacheOptionsInitializer.InitializePersistenceCache();
        }

        public string ControllerName { get; set; }
        protected override string GetUrl(string actionName) {
            // The empty Area builds the URL outside any area. ControllerName comes from the
            // constructor default unless it is reassigned.
            return DevExpress.Web.Mvc.Internal.Utils.GetUrl(new { Controller = ControllerName, Action = actionName, Area = "" });
        }
        protected override void RegisterIncludeScripts() {
            base.RegisterIncludeScripts();
            RegisterIncludeScript(typeof(DevExpressHelper), "DevExpress.Web.Mvc.Scripts.Utils.js");
        }
        public MVCxDashboard() {
            ControllerName = DashboardController.DefaultControllerName;
        }
    }
}
