/*
 * Resource localizer for DashboardWebStringId strings that tells the ASPxResLocalizerBase base
 * class which assembly and resx name to read. It wraps a DashboardWebLocalizer, and the
 * parameterless constructor creates a new one.
 */
using DevExpress.Web.Localization;

namespace DevExpress.DashboardWeb.Localization {
	public class DashboardWebResLocalizer : ASPxResLocalizerBase<DashboardWebStringId> {
		protected override string GlobalResourceAssemblyName { get { return "DevExpress.Dashboard.v18.2.Web"; } }
		protected override string ResxName { get { return "DevExpress.DashboardWeb.LocalizationRes"; } }
		public DashboardWebResLocalizer(DashboardWebLocalizer localizer)
			: base(localizer) {
		}
		public DashboardWebResLocalizer()
			: this(new DashboardWebLocalizer()) {
		}
	}
}
