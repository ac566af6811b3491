<%@ Application Language="C#" %>
<script runat="server">
	void Application_Start(object sender, EventArgs e) {
		// The dashboards of App_Data/Dashboards, served to the dashboard client through DXDD.axd.
		DevExpress.DashboardWeb.DashboardConfigurator.Default.SetDashboardStorage(new DevExpress.DashboardWeb.DashboardFileStorage("~/App_Data/Dashboards"));
		DevExpress.DashboardWeb.ASPxDashboard.StaticInitialize();
	}
</script>
