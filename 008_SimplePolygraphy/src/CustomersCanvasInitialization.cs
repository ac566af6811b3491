using System.Web.Http;
using System.Web.Optimization;
using System.Web.Routing;
using Autofac;
using Autofac.Integration.WebApi;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Data;
using NLog;
using SimplePolygraphy.Code;

namespace SimplePolygraphy
{
    /// <summary>
    /// Start of the application (Global.Application_Start): container, routes, bundles, resources path, token database, background services.
    /// The vector-object library configures itself from appSettings (FileCacheFolder, FontsFolder) and logs through NLog.
    /// </summary>
    public static class CustomersCanvasInitialization
    {
        public static void Load()
        {
            var builder = new ContainerBuilder();
            foreach (var registration in Global.DefaultDependencies.Values)
                registration(builder);

            // Resolved from the request scope by ApiKeyAuthorizationFilterAttribute.
            builder.Register(ctx => LogManager.GetLogger("WebApi")).As<ILogger>().SingleInstance();
            // Controllers are components too: some take others in their constructors (HiRes, Preview, PrivateGallery).
            builder.RegisterApiControllers(typeof(Global).Assembly);
            builder.RegisterWebApiFilterProvider(GlobalConfiguration.Configuration);

            var container = builder.Build();
            Injector.CurrentFactory = () => container;

            GlobalConfiguration.Configure(config =>
            {
                config.DependencyResolver = new AutofacWebApiDependencyResolver(container);
                config.EnableCors();
                // Colours in request bodies (iframe API product definitions, rendering configs) as web colour strings or colour objects.
                config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(
                    container.Resolve<Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter>());
                config.MapHttpAttributeRoutes();
                config.Routes.MapHttpRoute("PrivateGallery", "api/Gallery/Private/{userId}/{action}/{*itemPath}",
                    new { controller = "PrivateGallery", itemPath = RouteParameter.Optional });
                config.Routes.MapHttpRoute("PublicGallery", "api/Gallery/Public/{action}/{*filePath}",
                    new { controller = "PublicGallery", filePath = RouteParameter.Optional });
                config.Routes.MapHttpRoute("ProductTemplates", "api/ProductTemplates/{action}/{*id}",
                    new { controller = "ProductTemplates", id = RouteParameter.Optional });
                config.Routes.MapHttpRoute("States", "api/users/{userId}/states/{stateId}",
                    new { controller = "States", stateId = RouteParameter.Optional });
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}",
                    new { action = "Default", id = RouteParameter.Optional });
            });

            RouteTable.Routes.MapPageRoute("EditorPage", "Editor/{pageName}", "~/EditorPage.aspx");
            RouteTable.Routes.MapPageRoute("EditorExample", "Examples/{exampleName}", "~/EditorPage.aspx");
            BundleConfig.RegisterBundles(BundleTable.Bundles);

            SpConfiguration.Instance.Init("~/Resources/");
            CcDbContext.Initialize();
            container.Resolve<CleanUpLogsService>().Init();
            container.Resolve<IStatesService>().QueueDelayedSaveStateTasks();
        }
    }
}
