using System.Web.SessionState;

namespace DevExpress.DashboardWeb {
    public static class DashboardBootstrapper {
        /// <summary>
        /// Specifies the session state behavior used when processing dashboard requests. The default value is <see cref="SessionStateBehavior.Disabled">Disabled</see>.
        /// </summary>
        public static SessionStateBehavior SessionState = SessionStateBehavior.Disabled;
    }
}
