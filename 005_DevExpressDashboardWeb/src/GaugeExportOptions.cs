using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb.Native;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// Represents the options applied to the Gauge export operation.
    /// </summary>
    [Obsolete("The GaugeExportOptions class is obsolete now. Use properties with the 'Gauge' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764")]
    public class GaugeExportOptions : OptionsBase {
        /// <summary>
        /// The default is true, so the Gauge is resized when it does not fit on one page.
        /// </summary>
        const bool DefaultAutoArrangeContent = true;

        bool autoArrangeContent = DefaultAutoArrangeContent;

        internal DashboardPdfExportOptions PdfExportOptions { get; set; }

        /// <summary>
        /// Gets or sets a value that specifies whether or not to automatically resize the Gauge if the Gauge doesn't fit on one page.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.GaugeAutoArrangeContent property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("GaugeExportOptionsAutoArrangeContent"),
        DefaultValue(DefaultAutoArrangeContent),
        NotifyParentProperty(true)
        ]
        public bool AutoArrangeContent {
            get { return autoArrangeContent; }
            set {
                autoArrangeContent = value;
                // This is forwarded to GaugeAutoArrangeContent only while PDF options are
                // attached; otherwise it is only stored.
                if (PdfExportOptions != null)
                    PdfExportOptions.GaugeAutoArrangeContent = value;
            }
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">GaugeExportOptions</see> object's properties values to the current <see cref="OptionsBase">GaugeExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">GaugeExportOptions</see> object whose properties' values are assigned to the current GaugeExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            // Assign uses the setter so that attached PDF options follow. Other option types are
            // ignored.
            GaugeExportOptions gaugeExportOptions = options as GaugeExportOptions;
            if (gaugeExportOptions != null) {
                AutoArrangeContent = gaugeExportOptions.AutoArrangeContent;
            }
        }

        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            // The value is serialized from the local field, so the client sees it even when no PDF
            // options are attached.
            jSonPropertyInfo.Add(new JSONPropertyInfo("autoArrangeContent", () => AutoArrangeContent));
        }
    }
}
