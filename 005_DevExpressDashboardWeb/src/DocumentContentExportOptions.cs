using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardWeb.Native;
using DevExpress.Utils;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// Represents the options applied to the document content export operation.
    /// </summary>
    [Obsolete("The DocumentContentExportOptions class is obsolete now. Use the ExportFilters/DashboardStatePosition and ShowTitle properties exposed by the \u00a0DashboardPdfExportOptions, DashboardImageExportOptions and DashboardExcelExportOptions classes. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764")]
    public class DocumentContentExportOptions : OptionsBase {
        /// <summary>
        /// Default means the title setting is unset. DashboardItemExportOptions.IncludeCaption
        /// writes into ShowTitle while it is Default or equals IncludeCaption's previous value, and the
        /// client JSON falls back to IncludeCaption while ShowTitle is Default.
        /// </summary>
        internal const DefaultBoolean DefaultShowTitle = DefaultBoolean.Default;

        const DashboardExportFilterState DefaultFilterState = DashboardExportFilterState.None;

        DashboardExportFilterState filterState;
        DefaultBoolean showTitle = DefaultShowTitle;

        /// <summary>
        /// These are the newer option objects that the legacy setters forward to. Either may be
        /// null, and then a setter only stores its value. Attaching one later does not replay
        /// values that were set before.
        /// </summary>
        internal DashboardPdfExportOptions PdfExportOptions { get; set; }
        internal DashboardImageExportOptions ImageExportOptions { get; set; }

        /// <summary>
        /// Obsolete. Use the <see cref="DashboardPdfExportOptions" /> and <see cref="DashboardImageExportOptions" /> classes instead. 
        /// Gets or sets a value that specifies whether or not to export the document's title.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the ShowTitle property exposed by the DashboardPdfExportOptions/DashboardImageExportOptions classes. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("DocumentContentExportOptionsShowTitle"),
        DefaultValue(DefaultShowTitle),
        NotifyParentProperty(true)
        ]
        public DefaultBoolean ShowTitle {
            get { return showTitle;  }
            set {
                showTitle = value;
                if (PdfExportOptions != null)
                    PdfExportOptions.ShowTitle = value;
                if (ImageExportOptions != null)
                    ImageExportOptions.ShowTitle = value;
            }
        }
        /// <summary>
        /// Obsolete. Use the <see cref="DashboardPdfExportOptions" /> and <see cref="DashboardImageExportOptions" /> classes instead. 
        /// Gets or sets a value that specifies whether the dashboard's filters should be exported, and where to place the filters on the document.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the ExportFilters/DashboardStatePosition properties exposed by the DashboardPdfExportOptions/DashboardImageExportOptions classes. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("DocumentContentExportOptionsFilterState"),
        DefaultValue(DefaultFilterState),
        NotifyParentProperty(true)
        ]
        public DashboardExportFilterState FilterState {
            get { return filterState; }
            set {
                filterState = value;
                // Image export gets no filter position here, only ExportFilters, while PDF also
                // gets DashboardStatePosition. A value outside these three cases is stored but
                // forwards nothing.
                switch (value) {
                    // None turns filter export off for both targets and leaves the PDF position as
                    // it was.
                    case DashboardExportFilterState.None:
                        if (PdfExportOptions != null)
                            PdfExportOptions.ExportFilters = false;
                        if (ImageExportOptions != null)
                            ImageExportOptions.ExportFilters = false;
                        break;
                    case DashboardExportFilterState.Below:
                        if (PdfExportOptions != null) {
                            PdfExportOptions.ExportFilters = true;
                            PdfExportOptions.DashboardStatePosition = DashboardStateExportPosition.Below;
                        }
                        if (ImageExportOptions != null)
                            ImageExportOptions.ExportFilters = true;
                        break;
                    case DashboardExportFilterState.SeparatePage: {
                        if (PdfExportOptions != null) {
                            PdfExportOptions.ExportFilters = true;
                            PdfExportOptions.DashboardStatePosition = DashboardStateExportPosition.SeparatePage;
                        }
                        if (ImageExportOptions != null)
                            ImageExportOptions.ExportFilters = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">DocumentContentExportOptions</see> object's properties values to the current <see cref="OptionsBase">DocumentContentExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">DocumentContentExportOptions</see> object whose properties' values are assigned to the current DocumentContentExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            DocumentContentExportOptions documentContentExportOptions = options as DocumentContentExportOptions;
            if (documentContentExportOptions != null) {
                // Each setter forwards to the attached newer options, so assigning here updates
                // them too. A null argument or another OptionsBase type is ignored without error.
                ShowTitle = documentContentExportOptions.ShowTitle;
                FilterState = documentContentExportOptions.FilterState;
            }
        }
    }
    /// <summary>
    /// Represents the options applied to the PDF/Image export operation.
    /// </summary>
    public class DashboardItemExportOptions : OptionsBase {
        const DefaultBoolean DefaultIncludeCaption = DefaultBoolean.Default;

        /// <summary>
        /// These are the shared legacy document options. IncludeCaption writes into them, and the
        /// client JSON reads ShowTitle and FilterState from them.
        /// </summary>
        readonly DocumentContentExportOptions options;
        DefaultBoolean includeCaption = DefaultIncludeCaption;

        internal DashboardPdfExportOptions PdfExportOptions { get; set; }
        internal DashboardImageExportOptions ImageExportOptions { get; set; }

        public DashboardItemExportOptions(DocumentContentExportOptions options) {
            this.options = options;
        }

        /// <summary>
        /// Gets or sets a value specifying whether or not to include the dashboard items' captions in the exported document.
        /// </summary>
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardItemExportOptionsIncludeCaption"),
        DefaultValue(DefaultIncludeCaption),
        NotifyParentProperty(true)
        ]
        public DefaultBoolean IncludeCaption {
            get { return includeCaption; }
            set {
                // ShowTitle follows IncludeCaption while it is Default or equals IncludeCaption's
                // previous value; a ShowTitle set to another value is left as it is.
                if (options != null && (options.ShowTitle == DefaultBoolean.Default || options.ShowTitle == includeCaption))
                    options.ShowTitle = value;
                includeCaption = value;
            }
        }

        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            // An explicit ShowTitle wins; otherwise IncludeCaption decides, and Default counts as
            // true. ShowTitle Default with IncludeCaption Default gives true, and ShowTitle False
            // gives false whatever IncludeCaption is.
            jSonPropertyInfo.Add(new JSONPropertyInfo("includeCaption", () => options.ShowTitle != DefaultBoolean.Default ? options.ShowTitle != DefaultBoolean.False : IncludeCaption != DefaultBoolean.False));
            // The client always receives the fixed caption string "Default".
            jSonPropertyInfo.Add(new JSONPropertyInfo("caption", () => "Default"));
            // FilterState is read once, when this method runs, unlike the includeCaption lambda,
            // which reads at evaluation time. A FilterState change made after this method runs is
            // not reflected.
            FilterStatePresentation filterStatePresentation = options.FilterState;
            jSonPropertyInfo.Add(new JSONPropertyInfo("filterStatePresentation", () => filterStatePresentation));
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">DashboardItemExportOptions</see> object's properties values to the current <see cref="OptionsBase">DashboardItemExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">DashboardItemExportOptions</see> object whose properties' values are assigned to the current DashboardItemExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            DashboardItemExportOptions dashboardItemExportOptions = options as DashboardItemExportOptions;
            if (dashboardItemExportOptions != null) {
                // Only IncludeCaption is copied. The linked document options stay the ones passed
                // to the constructor.
                IncludeCaption = dashboardItemExportOptions.IncludeCaption;
            }
        }
    }
}
