<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Dashboards</title></head>
<body>
  <form id="form1" runat="server">
    <dx:ASPxDashboard ID="Dashboard" runat="server" UseDashboardConfigurator="true" WorkingMode="Designer" />
  </form>
</body>
</html>
