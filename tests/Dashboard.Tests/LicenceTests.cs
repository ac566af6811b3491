/*
 * With no licence installed, checks that the viewer licence provider reports a trial licence, and
 * that the rendered dashboard control shows a not-licensed notice while still writing its
 * client-side constructor for the given ID.
 */
using System.IO;
using System.Web.UI;
using DevExpress.DashboardWeb;
using DevExpress.DashboardWeb.Mvc;
using DevExpress.Utils.About;
using Xunit;

namespace Dashboard.Tests {
	public class LicenceTests {
		[Fact]
		public void NoLicenceIsSeenByTheViewerProviderOrTheControl() {
			DXLicense license = (DXLicense)new DashboardViewerExtensionLicenseProvider().GetLicense(null, typeof(ASPxDashboard), null, false);
			Assert.Equal(DXLicenseType.Trial, license.LicenseType);
			StringWriter html = new StringWriter();
			new ASPxDashboard { ID = "board", UseDashboardConfigurator = true }.RenderControl(new HtmlTextWriter(html));
			Assert.Contains("This control is not licensed.", html.ToString());
			Assert.Contains("new ASPxClientDashboard('board'", html.ToString());
		}
	}
}
