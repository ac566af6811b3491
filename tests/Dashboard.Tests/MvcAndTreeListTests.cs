/*
 * Tests three behaviours: MapDashboardRoute placing four dashboard API routes ahead of routes
 * already registered, the order in which the tree list column indexer matches a key, and tree list
 * texts falling back to localized defaults. Context and Request supply only the request path that
 * route matching reads, so routes can be resolved without a running web server.
 */
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using DevExpress.DashboardWeb.Mvc;
using DevExpress.Web.ASPxTreeList;
using Xunit;

namespace Dashboard.Tests {
	public class MvcAndTreeListTests {
		[Fact]
		public void MapDashboardRouteInsertsTheFourRoutesFirst() {
			RouteCollection routes = new RouteCollection();
			routes.Add("home", new Route("{controller}", new MvcRouteHandler()));
			routes.MapDashboardRoute("api");
			// Taking the first four shows the dashboard routes went in before "home", which the
			// test then finds at index 4.
			var mapped = routes.Take(4).Cast<Route>().ToList();
			Assert.Equal(new[] { "api/dashboards", "api/dashboards/{dashboardId}", "api/dataSources", "api/data/{action}/{dashboardId}/{itemId}" }, mapped.Select(r => r.Url));
			Assert.Equal(new[] { "GetDashboardsAction", "DashboardAction", "GetDataSourcesAction", "DashboardItemPostAction" }, mapped.Select(r => (string)r.Defaults["action"]));
			Assert.All(mapped, r => Assert.Equal(DashboardController.DefaultControllerName, r.Defaults["controller"]));
			Assert.Equal(new[] { "DevExpress.DashboardWeb.Mvc" }, mapped[0].DataTokens["namespaces"]);
			Assert.Equal("{controller}", ((Route)routes[4]).Url);
			// A path with a trailing segment matches the {dashboardId} route, and the bare list
			// path matches the first route instead.
			RouteData data = routes.GetRouteData(new Context("~/api/dashboards/sales"));
			Assert.Equal("DashboardAction", data.Values["action"]);
			Assert.Equal("sales", data.Values["dashboardId"]);
			Assert.Equal("GetDashboardsAction", routes.GetRouteData(new Context("~/api/dashboards")).Values["action"]);
		}

		class Context(string path) : System.Web.HttpContextBase {
			public override System.Web.HttpRequestBase Request { get { return new Request(path); } }
		}
		class Request(string path) : System.Web.HttpRequestBase {
			public override string AppRelativeCurrentExecutionFilePath { get { return path; } }
			/// <summary>
			/// PathInfo is empty, so the whole path comes from AppRelativeCurrentExecutionFilePath.
			/// </summary>
			public override string PathInfo { get { return string.Empty; } }
		}

		[Fact]
		public void ColumnLookupTriesNameThenFieldNameThenCaption() {
			TreeListColumnCollection columns = new ASPxTreeList().Columns;
			TreeListTextColumn byCaption = new TreeListTextColumn { Caption = "Total" };
			TreeListDateTimeColumn byField = new TreeListDateTimeColumn { FieldName = "Total" };
			TreeListTextColumn byName = new TreeListTextColumn { Name = "Total", FieldName = "Amount" };
			columns.Add(byCaption);
			columns.Add(byField);
			columns.Insert(0, byName);
			// All three columns answer to "Total" through different properties, and each removal
			// exposes the next level of the lookup: Name, then FieldName, then Caption.
			Assert.Same(byName, columns["Total"]);
			columns.Remove(byName);
			Assert.Same(byField, columns["Total"]);
			columns.Remove(byField);
			Assert.Same(byCaption, columns["Total"]);
			// "Amount" was only byName's FieldName, and byName is gone, so nothing matches.
			Assert.Null(columns["Amount"]);
			Assert.Equal(0, columns.IndexOf(byCaption));
		}

		[Fact]
		public void SettingsTextsComeFromTheLocalizerUntilSet() {
			// ConfirmDelete and CommandNew are never set, so they come from the localizer. Only
			// CommandEdit is given its own value.
			TreeListSettingsText texts = new TreeListSettingsText(new ASPxTreeList());
			Assert.Equal("Confirm Delete?", texts.ConfirmDelete);
			texts.CommandEdit = "Change";
			Assert.Equal("Change", texts.CommandEdit);
			Assert.Equal("New", texts.CommandNew);
		}
	}
}
