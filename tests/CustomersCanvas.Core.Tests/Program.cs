/*
 * Builds one Autofac container for the whole test assembly and registers serializers, colour
 * management, template conversion, fonts, tokens, image loading and barcodes in it. Tests resolve
 * their subjects from Program.Container. Build also sets Injector.CurrentFactory, so code that
 * resolves through Injector uses this same container once any test has touched Program. Test
 * parallelization is turned off for the assembly, so tests that share this container, the file
 * cache and AppDomain data run one at a time.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Autofac;
using CustomersCanvas.Core;
using CustomersCanvas.Core.ItemHandlers;
using CustomersCanvas.Core.Serialization.Json;
using CustomersCanvas.Core.Services;
using Xunit;
using ColorConverter = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomersCanvas.Core.Tests
{
    /// <summary>
    /// The container as the web program (008 Global.asax.cs) registers the core's classes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Initialized once, when Program is first used; every test shares this container and its
        /// single instances.
        /// </summary>
        private static readonly IContainer _container = Build();

        public static IContainer Container => _container;

        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<ProductJsonConverter>().AsSelf();
            builder.RegisterType<StateSerializer>().AsSelf();
            builder.RegisterType<ColorManagement>().AsSelf().SingleInstance();
            // ColorConverter is built by hand from the shared ColorManagement, with its other two
            // arguments passed as null. Being SingleInstance, every resolve returns this one
            // converter.
            builder.Register(ctx => new ColorConverter(ctx.Resolve<ColorManagement>(), null, null)).AsSelf().SingleInstance();
            // template conversion (008 registers SpConfiguration and TemplateConfigShortcutsService)
            builder.RegisterInstance(new TestConfiguration()).As<ICcConfiguration>();
            builder.RegisterType<TestShortcutsService>().As<ITemplateConfigShortcutsService>().SingleInstance();
            builder.RegisterType<CcFontService>().As<ICcFontService>().SingleInstance();
            builder.RegisterType<FontSubstitutionService.FontSubstitutionService>().As<FontSubstitutionService.IFontSubstitutionService>();
            builder.RegisterType<Convert.FrameConfigHandler>().AsSelf();
            builder.RegisterType<Convert.TemplateConverter>().AsSelf();
            builder.RegisterType<TokenService>().As<ITokenService>().SingleInstance();
            builder.RegisterType<RemoteImageLoader>().AsSelf();
            // Item data and barcodes (ItemDataHandler and the validators resolve BarcodeService)
            builder.RegisterType<BarcodeService>().AsSelf();
            var container = builder.Build();
            // Injector's factory points at this container before the container is returned, so
            // services that look up dependencies through Injector during tests see these
            // registrations.
            Injector.CurrentFactory = () => container;
            return container;
        }
    }
}
