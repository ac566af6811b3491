/*
 * Routes dashboard requests from the DevExpress HTTP pipeline to a RequestManager, which does the
 * actual work. The shared base decides whether a request is a dashboard request and forwards the
 * HttpContext. The module subscriber adds a pipeline-stage check, and the handler subscriber
 * reports the session-state behaviour configured on DashboardBootstrapper.
 */
using System.Web;
using DevExpress.Web;
namespace DevExpress.DashboardWeb.Native {
    public class DashboardControlSubscriberBase {
        readonly RequestManager requestManager;

        public DashboardControlSubscriberBase(RequestManager requestManager) {
            this.requestManager = requestManager;
        }

		public void ProcessRequest(HttpContext context) {
            this.requestManager.ProcessRequest(context);
        }

        public bool RequestRecipient(HttpRequest request) {
            // Only GET and POST are accepted, and the path suffix match ignores case. A path such
            // as /app/dxdd.AXD qualifies, while a PUT to DXDD.axd, or a path ending in DXDD.axd/x,
            // does not.
            return (request.HttpMethod == "GET" || request.HttpMethod == "POST") && request.Path.EndsWith("DXDD.axd", System.StringComparison.OrdinalIgnoreCase);
        }
    }
    public class DashboardControlModuleSubscriber : DashboardControlSubscriberBase, IHttpModuleSubscriber {
        public DashboardControlModuleSubscriber(RequestManager requestManager) : base(requestManager) {
        }
        public void ProcessRequest() {
            HttpContext context = HttpContext.Current;
            this.ProcessRequest(context);
        }
		public bool RequestRecipient(HttpRequest request, RequestEvent requestEvent) {
            // Because only PostAcquireRequestState is accepted, the request is processed after
            // ASP.NET has loaded session state.
            return requestEvent == RequestEvent.PostAcquireRequestState && this.RequestRecipient(request);
        }
    }

    public class DashboardControlHandlerSubscriber : DashboardControlSubscriberBase, IHttpHandlerSubscriber {
        public System.Web.SessionState.SessionStateBehavior SessionStateBehavior {
            get { return DevExpress.DashboardWeb.DashboardBootstrapper.SessionState; }
        }
        public DashboardControlHandlerSubscriber(RequestManager requestManager) : base(requestManager) {
        }
    }
}
