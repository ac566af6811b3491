/*
 * Registers the dashboard designer extension with the MVC extension framework by pairing
 * DashboardExtension with DashboardExtensionSettings and supplying one MVCxDashboard as its
 * control.
 */
using DevExpress.Web;
using DevExpress.Web.Mvc.Internal;
using System;
namespace DevExpress.DashboardWeb.Mvc.Internal {
    public class DashboardExtensionRegistrator : ExtensionRegistrator {
        public override Type ExtensionClass { get { return typeof(DashboardExtension); } }
        public override Type SettingsClass { get { return typeof(DashboardExtensionSettings); } }
        protected override ASPxWebControl[] GetControls() {
            return new ASPxWebControl[] { new MVCxDashboard() };
        }
    }
}
