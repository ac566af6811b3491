/*
 * Registers the dashboard viewer extension and reduces any theme name to one of two color schemes.
 * Viewer controls are themed by that scheme, and control sets are keyed by it, so only two sets
 * can arise.
 */
using DevExpress.Web.Mvc.Internal;
using System;
using System.Web.UI;
namespace DevExpress.DashboardWeb.Mvc.Internal {
    public class DashboardViewerExtensionRegistrator : ExtensionRegistrator {
        /// <summary>
        /// The comparison ignores case, so "Dark" gives "dark". Null, empty or any other theme,
        /// such as "Moss", gives "light".
        /// </summary>
        static string GetColorScheme(string theme) {
            return !string.IsNullOrEmpty(theme) && theme.ToLower() == "dark" ? "dark" : "light";
        }
        public override Type ExtensionClass { get { return typeof(DashboardViewerExtension); } }
        public override Type SettingsClass { get { return typeof(DashboardViewerSettings); } }
        protected override DevExpress.Web.ASPxWebControl[] GetControls() {
            return new DevExpress.Web.ASPxWebControl[] { new MVCxDashboardViewer(false) };
        }
        /// <summary>
        /// The base theme walk is not called here. Only a viewer control gets its ColorScheme set,
        /// and skinID and isThemeSpecified are not used.
        /// </summary>
        protected override void ApplyThemeRecurcive(Control control, string theme, string skinID, bool isThemeSpecified) {
            MVCxDashboardViewer viewer = control as MVCxDashboardViewer;
            if(viewer != null)
                viewer.ColorScheme = GetColorScheme(theme);
        }
        protected override string GetControlsSetKey(string theme, string skinID) {
            return GetColorScheme(theme);
        }
    }
}
