using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb.Native;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// Represents the options applied to the Pie export operation.
    /// </summary>
    [Obsolete("The PieExportOptions class is obsolete now. Use properties with the 'Pie' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764")]
    public class PieExportOptions : OptionsBase {
        /// <summary>
        /// The default is true, so the Pie is resized when the whole carousel does not fit on one
        /// page.
        /// </summary>
        const bool DefaultAutoArrangeContent = true;

        bool autoArrangeContent = DefaultAutoArrangeContent;

        internal DashboardPdfExportOptions PdfExportOptions { get; set; }

        /// <summary>
        /// Gets or sets a value that specifies whether or not to automatically resize the Pie if the entire Pie Carousel doesn't fit on one page.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.PieAutoArrangeContent property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("PieExportOptionsAutoArrangeContent"),
        DefaultValue(DefaultAutoArrangeContent),
        NotifyParentProperty(true)
        ]
        public bool AutoArrangeContent {
            get { return autoArrangeContent; }
            set {
                autoArrangeContent = value;
                // This is forwarded to PieAutoArrangeContent only while PDF options are attached.
                if (PdfExportOptions != null)
                    PdfExportOptions.PieAutoArrangeContent = value;
            }
        }
        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            // The value is serialized from the local field, so the client sees it even without
            // attached PDF options.
            jSonPropertyInfo.Add(new JSONPropertyInfo("autoArrangeContent", () => AutoArrangeContent));
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">PieExportOptions</see> object's properties values to the current <see cref="OptionsBase">PieExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">PieExportOptions</see> object whose properties' values are assigned to the current PieExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            PieExportOptions pieExportOptions = options as PieExportOptions;
            if (pieExportOptions != null) {
                // Assign uses the setter so that attached PDF options follow. Other option types
                // are ignored.
                AutoArrangeContent = pieExportOptions.AutoArrangeContent;
            }
        }
    }
}
