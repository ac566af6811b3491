using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb.Native;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// Represents the options applied to the PivotGrid export operation.
    /// </summary>
    [Obsolete("The PivotExportOptions class is obsolete now. Use properties with the 'Pivot' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764")]
    public class PivotExportOptions : OptionsBase {
        /// <summary>
        /// The default is true, so a PivotGrid spanning several pages repeats its headers unless
        /// this is turned off.
        /// </summary>
        const bool DefaultPrintHeadersOnEveryPage = true;

        bool printHeadersOnEveryPage = DefaultPrintHeadersOnEveryPage;

        internal DashboardPdfExportOptions PdfExportOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to print headers on every page if a PivotGrid spans across multiple pages.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.PivotPrintHeadersOnEveryPage property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("PivotExportOptionsPrintHeadersOnEveryPage"),
        DefaultValue(DefaultPrintHeadersOnEveryPage),
        NotifyParentProperty(true)
        ]
        public bool PrintHeadersOnEveryPage {
            get { return printHeadersOnEveryPage; }
            set {
                printHeadersOnEveryPage = value;
                // This is forwarded to PivotPrintHeadersOnEveryPage only while PDF options are
                // attached; otherwise it is only stored.
                if (PdfExportOptions != null)
                    PdfExportOptions.PivotPrintHeadersOnEveryPage = value;
            }
        }

        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            // The value is serialized from the local field, so the client sees it even when no PDF
            // options are attached.
            jSonPropertyInfo.Add(new JSONPropertyInfo("printHeadersOnEveryPage", () => PrintHeadersOnEveryPage));
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">PivotExportOptions</see> object's properties values to the current <see cref="OptionsBase">PivotExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">PivotExportOptions</see> object whose properties' values are assigned to the current PivotExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            PivotExportOptions pivotExportOptions = options as PivotExportOptions;
            if(pivotExportOptions != null) {
                // Assign goes through the setter so that attached PDF options follow. Any other
                // option type is ignored.
                PrintHeadersOnEveryPage = pivotExportOptions.PrintHeadersOnEveryPage;
            }
        }
    }
}
