using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb.Native;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// These are the legacy Card export options. The single setting is forwarded to
    /// DashboardPdfExportOptions.CardAutoArrangeContent when PDF options are attached.
    /// </summary>
    [Obsolete("The CardExportOptions class is obsolete now. Use properties with the 'Card' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764")]
    public class CardExportOptions : OptionsBase {
        /// <summary>
        /// The default is true, so the Card is resized when the whole carousel does not fit on one
        /// page.
        /// </summary>
        const bool DefaultAutoArrangeContent = true;

        bool autoArrangeContent = DefaultAutoArrangeContent;

        internal DashboardPdfExportOptions PdfExportOptions { get; set; }

        /// <summary>
        /// Obsolete. Use the <see cref="DashboardPdfExportOptions" /> class instead. 
        /// Gets or sets a value that specifies whether or not to automatically resize the Card if the entire Card Carousel doesn't fit on one page.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.CardAutoArrangeContent property instead. To learn more, see the following KB article: https://www.devexpress.com/Support/Center/Question/Details/T488764"),
        DevExpressDashboardWebWebFormsLocalizedDescription("CardExportOptionsAutoArrangeContent"),
        DefaultValue(DefaultAutoArrangeContent),
        NotifyParentProperty(true)
        ]
        public bool AutoArrangeContent {
            get { return autoArrangeContent; }
            set {
                autoArrangeContent = value;
                // Without attached PDF options the value is only stored and is not pushed later.
                if (PdfExportOptions != null)
                    PdfExportOptions.CardAutoArrangeContent = value;
            }
        }
        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            // The value is serialized from the local field, so the client sees it even without
            // attached PDF options.
            jSonPropertyInfo.Add(new JSONPropertyInfo("autoArrangeContent", () => AutoArrangeContent));
        }

        /// <summary>
        /// Assigns a <see cref="OptionsBase">CardExportOptions</see> object's properties values to the current <see cref="OptionsBase">CardExportOptions</see> object.
        /// </summary>
        /// <param name="options">A <see cref="OptionsBase">CardExportOptions</see> object whose properties' values are assigned to the current CardExportOptions object.</param>
        public override void Assign(OptionsBase options) {
            CardExportOptions cardExportOptions = options as CardExportOptions;
            if (cardExportOptions != null) {
                // Assign uses the setter so that attached PDF options follow. Other option types
                // are ignored.
                AutoArrangeContent = cardExportOptions.AutoArrangeContent;
            }
        }
    }
}
