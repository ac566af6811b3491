using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb.Native;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// Represents the options applied to the Grid export operation.
    /// </summary>
    [Obsolete("The GridExportOptions class is obsolete now. Use properties with the 'Grid' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764")]
    public class GridExportOptions : OptionsBase {
        /// <summary>
        /// Both defaults are true, so a new object fits Grids to the page width and repeats
        /// headers.
        /// </summary>
        const bool DefaultFitToPageWidth = true;
        const bool DefaultPrintHeadersOnEveryPage = true;

        bool fitToPageWidth = DefaultFitToPageWidth;
        bool printHeadersOnEveryPage = DefaultPrintHeadersOnEveryPage;

        internal DashboardPdfExportOptions PdfExportOptions { get; set; }

        /// <summary>
        /// Obsolete. Use the <see cref="DashboardPdfExportOptions" /> class instead. 
        /// Gets or sets a value indicating whether to fit Grids to the page width.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.GridFitToPageWidth property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("GridExportOptionsFitToPageWidth"),
        DefaultValue(DefaultFitToPageWidth),
        NotifyParentProperty(true)
        ]
        public bool FitToPageWidth {
            get { return fitToPageWidth; }
            set {
                fitToPageWidth = value;
                // This is forwarded only while PDF options are attached; values set before
                // attaching stay local.
                if (PdfExportOptions != null)
                    PdfExportOptions.GridFitToPageWidth = value;
            }
        }
        /// <summary>
        /// Obsolete. Use the <see cref="DashboardPdfExportOptions" /> class instead. 
        /// Gets or sets a value indicating whether to print headers on every page if a Grid spans across multiple pages.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.GridPrintHeadersOnEveryPage property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("GridExportOptionsPrintHeadersOnEveryPage"),
        DefaultValue(DefaultPrintHeadersOnEveryPage),
        NotifyParentProperty(true)
        ]
        public bool PrintHeadersOnEveryPage {
            get { return printHeadersOnEveryPage; }
            set {
                printHeadersOnEveryPage = value;
                if (PdfExportOptions != null)
                    PdfExportOptions.GridPrintHeadersOnEveryPage = value;
            }
        }

        /// <summary>
        /// The client receives the legacy values under their own keys, not under the Grid-prefixed
        /// PDF property names. They are read from the local fields, so they are sent even without
        /// attached PDF options.
        /// </summary>
        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            jSonPropertyInfo.Add(new JSONPropertyInfo("fitToPageWidth", () => FitToPageWidth));
            jSonPropertyInfo.Add(new JSONPropertyInfo("printHeadersOnEveryPage", () => PrintHeadersOnEveryPage));
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">GridExportOptions</see> object's properties values to the current <see cref="OptionsBase">GridExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">GridExportOptions</see> object whose properties' values are assigned to the current GridExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            GridExportOptions gridExportOptions = options as GridExportOptions;
            if(gridExportOptions != null) {
                // The two properties are independent, so their order here does not matter. Each
                // setter forwards to the attached PDF options, and an argument of another type is
                // ignored.
                PrintHeadersOnEveryPage = gridExportOptions.PrintHeadersOnEveryPage;
                FitToPageWidth = gridExportOptions.FitToPageWidth;
            }
        }
    }
}
