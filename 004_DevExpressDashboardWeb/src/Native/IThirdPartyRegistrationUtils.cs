/*
 * Registers jQuery, jQuery UI and Knockout scripts and jQuery UI styles on pages.
 */
namespace DevExpress.DashboardWeb.Native {
	public interface IThirdPartyRegistrationUtils<T> {
		void RegisterJQueryScript(T page);
		void RegisterJQueryUIScript(T page);
		void RegisterKnockoutScript(T page);
		void RegisterJQueryUICss(T page);
	}
}
