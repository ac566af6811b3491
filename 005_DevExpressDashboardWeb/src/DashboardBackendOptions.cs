/*
 * Holds a dashboard backend's address and the HTTP headers sent with its requests; Assign copies
 * both from another instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon.Native;
using DevExpress.Utils.Serializing;

namespace DevExpress.DashboardWeb {
    public class DashboardBackendOptions {
        public DashboardBackendOptions() {
            // A fresh instance starts with an empty header map, so RequestHttpHeaders is null only
            // after Assign copies a null map in.
            RequestHttpHeaders = new Dictionary<string, string>();
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardBackendOptionsUri"),
        DefaultValue(""),
        NotifyParentProperty(true)
        ]
        public string Uri {
            get;
            set;
        }


        /// <summary>
        /// Specifies the HTTP headers to include to the server requests.
        /// </summary>
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardBackendOptionsRequestHttpHeaders"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public Dictionary<string, string> RequestHttpHeaders {
            get;
            protected set;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]

        public void Assign(DashboardBackendOptions backendOptions) {
            // A null argument leaves both properties unchanged.
            if(backendOptions != null) {
                Uri = backendOptions.Uri;
                // Builds a new dictionary with the source's comparer, so later edits to either
                // instance stay separate and key matching (for example case-insensitive) is kept;
                // a null source map makes this map null.
                RequestHttpHeaders = backendOptions.RequestHttpHeaders != null ? new Dictionary<string, string>(backendOptions.RequestHttpHeaders, backendOptions.RequestHttpHeaders.Comparer) : null;
            }
        }
    }
}
