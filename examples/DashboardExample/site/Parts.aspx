<%@ Page Language="C#" ContentType="text/plain" %>
<%@ Import Namespace="System.Web.Routing" %>
<%@ Import Namespace="DevExpress.DashboardWeb.Mvc" %>
<%@ Import Namespace="DevExpress.Web.ASPxTreeList" %>
<script runat="server">
	// The MVC routes that MapDashboardRoute adds, and a tree list's columns looked up by key.
	protected override void Render(HtmlTextWriter writer) {
		RouteCollection routes = new RouteCollection();
		routes.MapDashboardRoute("api");
		foreach(Route route in routes)
			writer.WriteLine("route {0} -> {1}.{2}", route.Url, route.Defaults["controller"], route.Defaults["action"]);
		TreeListColumnCollection columns = new ASPxTreeList().Columns;
		columns.Add(new TreeListTextColumn { Name = "colName", FieldName = "Name", Caption = "Department" });
		columns.Add(new TreeListDateTimeColumn { FieldName = "Updated", Caption = "Last change" });
		foreach(string key in new[] { "colName", "Updated", "Department", "Last change", "Budget" }) {
			TreeListColumn column = columns[key];
			writer.WriteLine("column[{0}] -> {1}", key, column == null ? "(none)" : column.GetType().Name + " #" + columns.IndexOf(column));
		}
	}
</script>
