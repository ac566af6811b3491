// Stand-in for the MVC dashboard library's controller, which 007 names and the repo lacks; compiled into 007's assembly.
namespace DevExpress.DashboardWeb.Mvc {
	/// <summary>The controller that the dashboard routes point at by default.</summary>
	public class DashboardController : System.Web.Mvc.Controller {
		public const string DefaultControllerName = "DefaultDashboard";
	}
}
