/*
 * Exports a stored dashboard, or one named item of it, to PDF, image or Excel. Each public
 * overload fills in defaults (1920×1080 viewer size, zero item padding, null state, the instance's
 * default options) and funnels into ExportCore, which builds a fresh data service per call, gets
 * parameters from MakeParams and lets the data service write into the caller's stream. MakeParams
 * loads the dashboard XML, falls back to the configured state service when no state is given, and
 * assembles the export info. GetPrintableComponent reuses MakeParams but returns a printable
 * object instead of writing a stream.
 */
namespace DevExpress.DashboardWeb {
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Xml.Linq;
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardCommon.Native;
    using DevExpress.DashboardCommon.Native.DashboardRestfulService;
    using DevExpress.DashboardCommon.Service;
    using DevExpress.DashboardExport;
    using DevExpress.DashboardWeb.Native;
    using DevExpress.Utils;
    using DevExpress.XtraPrinting;

    public class WebDashboardExporter {
        /// <summary>
        /// Provides the storage, state service, data events and data service configuration that
        /// each export reads.
        /// </summary>
        readonly IDashboardServiceProvider dashboardConfigurator;
        /// <summary>
        /// Null unless the protected constructor supplied them; overloads without an options
        /// argument pass these fields along, so with the public constructor they pass null.
        /// </summary>
        readonly DashboardPdfExportOptions defaultPdfExportOptions;
        readonly DashboardImageExportOptions defaultImageExportOptions;
        readonly DashboardExcelExportOptions defaultExcelExportOptions;
        /// <summary>
        /// Each call gets a new data service over the shared DataServer instance, wired to this
        /// provider's event provider and configurator.
        /// </summary>
        static DataService CreateDataService(IDashboardServiceProvider serviceProvider) {
            return new DataService(DataServer.Instance, serviceProvider.DataEventsProvider, serviceProvider.DataServiceConfigurator);
        }
        /// <summary>
        /// Viewer size used whenever a caller gives none; both Excel paths use it in every case,
        /// since their overloads take no size.
        /// </summary>
        static Size DefaultViewerSize = new Size(1920, 1080);
        /// <summary>
        /// Zero padding on every side, used by overloads that take no itemsPadding argument.
        /// </summary>
        static Padding DefaultDashboardItemsPadding = new Padding(0);
        /// <summary>
        /// Guard rejects a null configurator; on this path all three default option fields stay
        /// null.
        /// </summary>
        public WebDashboardExporter(DashboardConfigurator dashboardConfigurator) {
            Guard.ArgumentNotNull(dashboardConfigurator, "dashboardConfigurator");
            this.dashboardConfigurator = dashboardConfigurator;
        }
        /// <summary>
        /// Chains to the public constructor for the null check, then stores per-format defaults for
        /// overloads without an options argument.
        /// </summary>
        protected WebDashboardExporter(DashboardConfigurator dashboardConfigurator, DashboardPdfExportOptions defaultPdfExportOptions, DashboardImageExportOptions defaultImageExportOptions, DashboardExcelExportOptions defaultExcelExportOptions) : this(dashboardConfigurator) {
            this.defaultPdfExportOptions = defaultPdfExportOptions;
            this.defaultImageExportOptions = defaultImageExportOptions;
            this.defaultExcelExportOptions = defaultExcelExportOptions;
        }
        public void ExportToPdf(string dashboardId, Stream stream) {
            this.ExportToPdf(dashboardId, stream, DefaultViewerSize);
        }
        public void ExportToPdf(string dashboardId, Stream stream, Size dashboardSize) {
            // A null state here lets MakeParams ask the state service for one.
            this.ExportToPdf(dashboardId, stream, dashboardSize, (DashboardState)null, defaultPdfExportOptions);
        }
        public void ExportToPdf(string dashboardId, Stream stream, Size dashboardSize, Padding itemsPadding) {
            // Keeps the caller's padding and goes straight to the six-argument overload with null
            // state.
            this.ExportToPdf(dashboardId, stream, dashboardSize, itemsPadding, null, defaultPdfExportOptions);
        }
        public void ExportToPdf(string dashboardId, Stream stream, Size dashboardSize, DashboardState state) {
            this.ExportToPdf(dashboardId, stream, dashboardSize, state, defaultPdfExportOptions);
        }
        public void ExportToPdf(string dashboardId, Stream stream, Size dashboardSize, DashboardState state, DashboardPdfExportOptions options) {
            // Adds the zero default padding before reaching the full overload.
            this.ExportToPdf(dashboardId, stream, dashboardSize, DefaultDashboardItemsPadding, state, options);
        }
        /// <summary>
        /// Entire-dashboard mode with no item name, so the whole layout is rendered at
        /// dashboardSize.
        /// </summary>
        public void ExportToPdf(string dashboardId, Stream stream, Size dashboardSize, Padding itemsPadding, DashboardState state, DashboardPdfExportOptions options) {
            this.ExportCore(stream, dashboardId, null, ExtendedExportFormat.Pdf, DashboardExportMode.EntireDashboard, dashboardSize, state, options, itemsPadding);
        }
        public void ExportToImage(string dashboardId, Stream stream) {
            this.ExportToImage(dashboardId, stream, DefaultViewerSize);
        }
        public void ExportToImage(string dashboardId, Stream stream, Size dashboardSize) {
            this.ExportToImage(dashboardId, stream, dashboardSize, (DashboardState)null, defaultImageExportOptions);
        }
        public void ExportToImage(string dashboardId, Stream stream, Size dashboardSize, Padding itemsPadding) {
            this.ExportToImage(dashboardId, stream, dashboardSize, itemsPadding, null, defaultImageExportOptions);
        }
        public void ExportToImage(string dashboardId, Stream stream, Size dashboardSize, DashboardState state) {
            this.ExportToImage(dashboardId, stream, dashboardSize, DefaultDashboardItemsPadding, state, defaultImageExportOptions);
        }
        public void ExportToImage(string dashboardId, Stream stream, Size dashboardSize, DashboardState state, DashboardImageExportOptions options) {
            this.ExportToImage(dashboardId, stream, dashboardSize, DefaultDashboardItemsPadding, state, options);
        }
        public void ExportToImage(string dashboardId, Stream stream, Size dashboardSize, Padding itemsPadding, DashboardState state, DashboardImageExportOptions options) {
            this.ExportCore(stream, dashboardId, null, ExtendedExportFormat.Image, DashboardExportMode.EntireDashboard, dashboardSize, state, options, itemsPadding);
        }
        public void ExportToExcel(string dashboardId, Stream stream) {
            this.ExportToExcel(dashboardId, stream, null);
        }
        public void ExportToExcel(string dashboardId, Stream stream, DashboardState state) {
            this.ExportToExcel(dashboardId, stream, state, defaultExcelExportOptions);
        }
        public void ExportToExcel(string dashboardId, Stream stream, DashboardState state, DashboardExcelExportOptions options) {
            // Excel takes no size or padding from the caller: the default viewer size and zero
            // padding are always used.
            this.ExportCore(stream, dashboardId, null, ExtendedExportFormat.Excel, DashboardExportMode.EntireDashboard, DefaultViewerSize, state, options, DefaultDashboardItemsPadding);
        }
        public void ExportDashboardItemToPdf(string dashboardId, string dashboardItemName, Stream stream) {
            this.ExportDashboardItemToPdf(dashboardId, dashboardItemName, stream, DefaultViewerSize);
        }
        public void ExportDashboardItemToPdf(string dashboardId, string dashboardItemName, Stream stream, Size dashboardItemSize) {
            this.ExportDashboardItemToPdf(dashboardId, dashboardItemName, stream, dashboardItemSize, null);
        }
        public void ExportDashboardItemToPdf(string dashboardId, string dashboardItemName, Stream stream, Size dashboardItemSize, DashboardState state) {
            this.ExportDashboardItemToPdf(dashboardId, dashboardItemName, stream, dashboardItemSize, state, defaultPdfExportOptions);
        }
        public void ExportDashboardItemToPdf(string dashboardId, string dashboardItemName, Stream stream, Size dashboardItemSize, DashboardState state, DashboardPdfExportOptions options) {
            // SingleItem mode with dashboardItemName selects one item, and dashboardItemSize is
            // passed where the viewer size goes.
            this.ExportCore(stream, dashboardId, dashboardItemName, ExtendedExportFormat.Pdf, DashboardExportMode.SingleItem, dashboardItemSize, state, options, DefaultDashboardItemsPadding);
        }
        public void ExportDashboardItemToImage(string dashboardId, string dashboardItemName, Stream stream) {
            this.ExportDashboardItemToImage(dashboardId, dashboardItemName, stream, DefaultViewerSize);
        }
        public void ExportDashboardItemToImage(string dashboardId, string dashboardItemName, Stream stream, Size dashboardItemSize) {
            this.ExportDashboardItemToImage(dashboardId, dashboardItemName, stream, dashboardItemSize, null);
        }
        public void ExportDashboardItemToImage(string dashboardId, string dashboardItemName, Stream stream, Size dashboardItemSize, DashboardState state) {
            this.ExportDashboardItemToImage(dashboardId, dashboardItemName, stream, dashboardItemSize, state, defaultImageExportOptions);
        }
        public void ExportDashboardItemToImage(string dashboardId, string dashboardItemName, Stream stream, Size dashboardItemSize, DashboardState state, DashboardImageExportOptions options) {
            this.ExportCore(stream, dashboardId, dashboardItemName, ExtendedExportFormat.Image, DashboardExportMode.SingleItem, dashboardItemSize, state, options, DefaultDashboardItemsPadding);
        }
        public void ExportDashboardItemToExcel(string dashboardId, string dashboardItemName, Stream stream) {
            this.ExportDashboardItemToExcel(dashboardId, dashboardItemName, stream, null);
        }
        public void ExportDashboardItemToExcel(string dashboardId, string dashboardItemName, Stream stream, DashboardState state) {
            this.ExportDashboardItemToExcel(dashboardId, dashboardItemName, stream, state, defaultExcelExportOptions);
        }
        public void ExportDashboardItemToExcel(string dashboardId, string dashboardItemName, Stream stream, DashboardState state, DashboardExcelExportOptions options) {
            // As with whole-dashboard Excel, size and padding are fixed to the defaults.
            this.ExportCore(stream, dashboardId, dashboardItemName, ExtendedExportFormat.Excel, DashboardExportMode.SingleItem, DefaultViewerSize, state, options, DefaultDashboardItemsPadding);
        }
        /// <summary>
        /// Builds the same parameters as a single-item image export at 1920×1080 with null state
        /// and null options, so the state service fallback still applies, then returns the
        /// printable component instead of writing to a stream.
        /// </summary>
        public IPrintable GetPrintableComponent(string dashboardId, string dashboardItemName) {
            DataService dataService = CreateDataService(dashboardConfigurator);
            var exportParams = MakeParams(dataService, dashboardId, dashboardItemName, ExtendedExportFormat.Image, DashboardExportMode.SingleItem, new Size(1920, 1080), null, null, DefaultDashboardItemsPadding);
            return dataService.GetPrintableComponent(exportParams.Document, dashboardId, exportParams.ExportModels, exportParams.ExportArgs);
        }
        /// <summary>
        /// Every public export overload ends here; the stream is attached after MakeParams because
        /// MakeParams is shared with GetPrintableComponent, which has no stream.
        /// </summary>
        void ExportCore(Stream stream, string dashboardId, string dashboardItemName, ExtendedExportFormat format, DashboardExportMode mode, Size viewerSize, DashboardState state, IDashboardExportOptions options, Padding itemsPadding) {
            DataService dataService = CreateDataService(dashboardConfigurator);
            var exportParams = MakeParams(dataService, dashboardId, dashboardItemName, format, mode, viewerSize, state, options, itemsPadding);
            exportParams.ExportArgs.Stream = stream;
            // The data service writes the result into the caller's stream; this method neither
            // closes nor rewinds it.
            dataService.GetExportData(exportParams.Document, dashboardId, exportParams.ExportModels, exportParams.ExportArgs);
        }
        ExportParams MakeParams(DataService dataService, string dashboardId, string dashboardItemName, ExtendedExportFormat format, DashboardExportMode mode, Size viewerSize, DashboardState state, IDashboardExportOptions options, Padding itemsPadding) {
            // Loads the dashboard XML by id through the configurator's storage accessor; the
            // loaded document also feeds state lookup and export info.
            var dashboardDocument = dashboardConfigurator.DashboardStorageServiceSkipCredentialsValidation.LoadDashboard(dashboardId);
            // One dictionary instance goes both into CreateExportInfo and into ExportParams, so
            // whatever the export info stores in it is what the data service later receives.
            Dictionary<string, ExportModel> exportModels = new Dictionary<string, ExportModel>();
            // An explicit state always wins; a null state is replaced only when a state service is
            // configured, otherwise null flows on into the export info.
            if(state == null && dashboardConfigurator.DashboardStateService != null) {
                state = dashboardConfigurator.DashboardStateService.GetState(dashboardId, dashboardDocument);
            }
            ExportParams exportParams = new ExportParams();
            exportParams.Document = dashboardDocument;
            exportParams.ExportModels = exportModels;
            // Export info gets no print-preview options and the padding converted to its internal
            // type; every export uses the shared exporter instance and a new URI resolver.
            exportParams.ExportArgs = new ExportArgs() {
                ExportInfo = DashboardExportModelConfigurator.CreateExportInfo(dataService, dashboardDocument, dashboardId, dashboardItemName, format, mode, viewerSize, state, options, (DashboardPrintPreviewOptions)null, exportModels, itemsPadding.ToInternalPadding()),
                Exporter = DashboardExporter.Instance,
                UriResolver = new ExportUriResolver()
            };
            return exportParams;
        }
        /// <summary>
        /// Carries the loaded document, the shared export model dictionary and the export args from
        /// MakeParams to the data service call.
        /// </summary>
        class ExportParams {
            public XDocument Document { get; set; }
            public IDictionary<string, ExportModel> ExportModels { get; set; }
            public ExportArgs ExportArgs { get; set; }
        }
    }
}
