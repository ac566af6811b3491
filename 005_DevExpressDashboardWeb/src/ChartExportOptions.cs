using System;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using System.Collections.Generic;
using DevExpress.DashboardWeb.Native;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// Represents the options applied to the Chart export operation.
    /// </summary>
    [Obsolete("The ChartExportOptions class is obsolete now. Use properties with the 'Chart' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764")]
    public class ChartExportOptions : OptionsBase {
        /// <summary>
        /// Zoom is both the property default and the fallback in ConvertExportSizeMode.
        /// </summary>
        const ChartExportSizeMode DefaultSizeMode = ChartExportSizeMode.Zoom;
        const bool DefaultAutomaticPageLayout = true;

        ChartExportSizeMode sizeMode = DefaultSizeMode;
        bool automaticPageLayout = DefaultAutomaticPageLayout;

        internal DashboardPdfExportOptions PdfExportOptions { get; set; }

        /// <summary>
        /// This maps the web enum to the DashboardCommon enum by name. Inside this namespace the
        /// unqualified ChartExportSizeMode is the web one, so the target type needs its full name.
        /// </summary>
        DevExpress.DashboardCommon.ChartExportSizeMode ConvertExportSizeMode(ChartExportSizeMode webChartSizeMode) {
            switch (webChartSizeMode) {
                case ChartExportSizeMode.None:
                    return DevExpress.DashboardCommon.ChartExportSizeMode.None;
                case ChartExportSizeMode.Stretch:
                    return DevExpress.DashboardCommon.ChartExportSizeMode.Stretch;
                case ChartExportSizeMode.Zoom:
                    return DevExpress.DashboardCommon.ChartExportSizeMode.Zoom;
                // Any other value, such as an integer cast to the enum, becomes Zoom instead of
                // throwing.
                default:
                    return DevExpress.DashboardCommon.ChartExportSizeMode.Zoom;
            }
        }
        /// <summary>
        /// Obsolete. Use the <see cref="DashboardPdfExportOptions" /> class instead. 
        /// Gets or sets a value that specifies the sizing mode used when exporting fit-to-window Charts.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.ChartSizeMode property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("ChartExportOptionsSizeMode"),
        DefaultValue(DefaultSizeMode),
        NotifyParentProperty(true)
        ]
        public ChartExportSizeMode SizeMode {
            get { return sizeMode; }
            set {
                sizeMode = value;
                // Without attached PDF options the value is only stored and is not pushed later.
                if (PdfExportOptions != null)
                    PdfExportOptions.ChartSizeMode = ConvertExportSizeMode(value);
            }
        }
        /// <summary>
        /// Obsolete. Use the <see cref="DashboardPdfExportOptions" /> class instead. 
        /// Gets or sets a value indicating whether to automatically manage Chart layout to fit exported Charts to their respective printing pages.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.ChartAutomaticPageLayout property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("ChartExportOptionsAutomaticPageLayout"),
        DefaultValue(DefaultAutomaticPageLayout),
        NotifyParentProperty(true)
        ]
        public bool AutomaticPageLayout {
            get { return automaticPageLayout; }
            set {
                automaticPageLayout = value;
                if (PdfExportOptions != null)
                    PdfExportOptions.ChartAutomaticPageLayout = value;
            }
        }

        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            // The client gets the web enum value as set, not the converted DashboardCommon value.
            jSonPropertyInfo.Add(new JSONPropertyInfo("sizeMode", () => SizeMode));
            jSonPropertyInfo.Add(new JSONPropertyInfo("automaticPageLayout", () => AutomaticPageLayout));
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">ChartExportOptions</see> object's properties values to the current <see cref="ChartExportOptions">ChartExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">ChartExportOptions</see> object whose properties' values are assigned to the current ChartExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            ChartExportOptions chartExportOptions = options as ChartExportOptions;
            if (chartExportOptions != null) {
                // Both setters forward to the attached PDF options. An argument of another type is
                // ignored.
                SizeMode = chartExportOptions.SizeMode;
                AutomaticPageLayout = chartExportOptions.AutomaticPageLayout;
            }
        }
    }
}
