/*
 * Hands the parameter sequence to the common base unchanged and adds a dashboard identifier, set
 * only by the internal constructor.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.Data;

namespace DevExpress.DashboardWeb {
    public class CustomParametersWebEventArgs : CustomParametersEventArgs {
        public string DashboardId { get; private set; }

        internal CustomParametersWebEventArgs(string dashboardId, IEnumerable<IParameter> parameters)
            : base(parameters) {
            DashboardId = dashboardId;
        }
    }
}
