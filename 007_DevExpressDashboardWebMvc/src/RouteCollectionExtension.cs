/*
 * Adds the dashboard HTTP endpoints to an MVC route table. Each overload fills in a default and
 * delegates to the four-argument RouteCollection version, which builds four routes under one
 * prefix, all aimed at one controller. The area overload passes the area's name.
 */
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
namespace DevExpress.DashboardWeb.Mvc {
    public static class RouteCollectionExtension {
        const string DefaultRoutePrefix = "dashboardDesigner/";
        public static void MapDashboardRoute(this RouteCollection routes) {
            routes.MapDashboardRoute(DefaultRoutePrefix);
        }
        public static void MapDashboardRoute(this RouteCollection routes, string routePrefix) {
            routes.MapDashboardRoute(routePrefix, DashboardController.DefaultControllerName, new string[] { "DevExpress.DashboardWeb.Mvc" });
        }
        public static void MapDashboardRoute(this RouteCollection routes, string routePrefix, string controllerName, string[] namespaces) {
            routes.MapDashboardRoute(routePrefix, controllerName, namespaces, string.Empty);
        }
        public static void MapDashboardRoute(this RouteCollection routes, string routePrefix, string controllerName, string[] namespaces, string areaName) {
            // Ensures a trailing slash, so "designer" becomes "designer/". A null or empty prefix
            // is left alone and yields root URLs such as "dashboards".
            if(!string.IsNullOrEmpty(routePrefix) && routePrefix.Last() != '/')
                routePrefix += "/";
            // Passed as each Route's DataTokens, where MVC reads namespaces and area. The area key
            // is added only for a non-empty name.
            var routeValues = new RouteValueDictionary() { { "namespaces", namespaces } };
            if(!string.IsNullOrEmpty(areaName))
                routeValues.Add("area", areaName);
            // Passed in the constraints slot, so a route matches only a controller value equal to
            // controllerName.
            var dataTokens = new RouteValueDictionary(new { controller = controllerName });
            // Each route is inserted at index 0, so the last one inserted comes first. The final
            // order is dashboards, dashboards/{dashboardId}, dataSources, then data/{action}, all
            // ahead of earlier routes.
            routes.Insert(0, new Route(routePrefix + "data/{action}/{dashboardId}/{itemId}",
                new RouteValueDictionary{
                    { "controller", controllerName },
                    { "action", "DashboardItemPostAction" },
                    { "dashboardId", UrlParameter.Optional },
                    { "itemId", UrlParameter.Optional }
                }, dataTokens, routeValues, new MvcRouteHandler()));
            routes.Insert(0, new Route(routePrefix + "dataSources",
                new RouteValueDictionary {
                    { "controller", controllerName },
                    { "action", "GetDataSourcesAction" }
                }, dataTokens, routeValues, new MvcRouteHandler()));
            routes.Insert(0, new Route(routePrefix + "dashboards/{dashboardId}",
                new RouteValueDictionary {
                    { "controller", controllerName },
                    { "action", "DashboardAction" },
                    { "dashboardId", UrlParameter.Optional }
                }, dataTokens, routeValues, new MvcRouteHandler()));
            routes.Insert(0, new Route(routePrefix + "dashboards",
                new RouteValueDictionary {
                    { "controller", controllerName },
                    { "action", "GetDashboardsAction" }
                }, dataTokens, routeValues, new MvcRouteHandler()));
        }
        public static void MapDashboardRoute(this AreaRegistrationContext context, string routePrefix, string controllerName, string[] namespaces) {
            context.Routes.MapDashboardRoute(routePrefix, controllerName, namespaces, context.AreaName);
        }
    }
}
