/*
 * Builds a WebDashboardExporter from a configurator alone, or from a dashboard control's actual
 * configurator together with its PDF, image and Excel export options.
 */
namespace DevExpress.DashboardWeb {
    public class ASPxDashboardExporter : WebDashboardExporter {
        public ASPxDashboardExporter(DashboardConfigurator dashboardConfigurator) : base(dashboardConfigurator) { }
        public ASPxDashboardExporter(ASPxDashboard dashboard) : base(dashboard.ActualDashboardConfigurator, dashboard.PdfExportOptions, dashboard.ImageExportOptions, dashboard.ExcelExportOptions) { }
    }
}
