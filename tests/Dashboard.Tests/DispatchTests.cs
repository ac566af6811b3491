/*
 * Tests the dashboard request path. ActionExecutor maps an action name and an HTTP method onto the
 * storage and connection services of a DashboardConfigurator, and RequestManager writes the result
 * into an HttpContext response. ConfiguratorWith builds a configurator over an in-memory storage
 * preloaded with two dashboards and returns the storage, so tests can read saved dashboards back.
 * Further tests cover restricted trust, ASPxDashboard working modes over a folder storage, and
 * runtime connection strings.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardWeb;
using DevExpress.DashboardWeb.Native;
using DevExpress.DataAccess.ConnectionParameters;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dashboard.Tests {
	public class DispatchTests {
		/// <summary>
		/// d1 and d2 are registered in that order, which the expected JSON of the list test depends
		/// on.
		/// </summary>
		static DashboardConfigurator ConfiguratorWith(out DashboardInMemoryStorage storage) {
			storage = new DashboardInMemoryStorage();
			storage.RegisterDashboard("d1", StorageTests.DashboardXml("Sales"));
			storage.RegisterDashboard("d2", StorageTests.DashboardXml("Costs"));
			DashboardConfigurator configurator = new DashboardConfigurator();
			configurator.SetDashboardStorage(storage);
			return configurator;
		}

		[Fact]
		public void ActionExecutorListsLoadsAndSavesDashboards() {
			DashboardInMemoryStorage storage;
			ActionExecutor executor = new ActionExecutor(ConfiguratorWith(out storage));
			// Actions receive the request body as a delegate; GET calls pass one that returns
			// null.
			JArray list = JArray.Parse(executor.Execute("GetDashboardsAction", "GET", new NameValueCollection(), () => null));
			// The list gives each dashboard's id and title, in registration order.
			Assert.Equal("[{\"id\":\"d1\",\"name\":\"Sales\"},{\"id\":\"d2\",\"name\":\"Costs\"}]", list.ToString(Newtonsoft.Json.Formatting.None));
			JObject content = JObject.Parse(executor.Execute("DashboardAction/d2", "GET", new NameValueCollection(), () => null));
			// Dashboard XML comes back as JSON with attributes as keys prefixed by @, so the Title
			// element's Text attribute is @Text.
			Assert.Equal("Costs", (string)content["Dashboard"]["Title"]["@Text"]);
			content["Dashboard"]["Title"]["@Text"] = "Costs 2026";
			// A POST to DashboardAction stores the JSON body back as XML, which is read below as
			// the Title's Text attribute.
			executor.Execute("DashboardAction/d2", "POST", new NameValueCollection(), () => content["Dashboard"].ToString());
			Assert.Equal("Costs 2026", (string)((IDashboardStorage)storage).LoadDashboard("d2").Root.Element("Title").Attribute("Text"));
			// An unknown action name raises NotSupportedException.
			Assert.Throws<System.NotSupportedException>(() => executor.Execute("NoSuchAction", "GET", new NameValueCollection(), () => null));
		}

		[Fact]
		public void RequestManagerAnswersTheHandlerRequest() {
			DashboardInMemoryStorage storage;
			RequestManager manager = new RequestManager(new ActionExecutor(ConfiguratorWith(out storage)));
			StringWriter output = new StringWriter();
			// The action comes from the query string, and the response body is written into the
			// StringWriter.
			HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/DXDD.axd", "action=DashboardAction/d1"), new HttpResponse(output));
			manager.ProcessRequest(context);
			Assert.Equal("application/json", context.Response.ContentType);
			Assert.Equal("Sales", (string)JObject.Parse(output.ToString())["Dashboard"]["Title"]["@Text"]);
		}

		[Fact]
		public void RestrictedClientCannotSave() {
			DashboardInMemoryStorage storage;
			DashboardConfigurator configurator = ConfiguratorWith(out storage);
			// Setting the trust level to Restricted in VerifyClientTrustLevel makes any save throw
			// DashboardRestrictedModeException.
			configurator.VerifyClientTrustLevel += (s, e) => e.ClientTrustLevel = ClientTrustLevel.Restricted;
			ActionExecutor executor = new ActionExecutor(configurator);
			Assert.Throws<DashboardRestrictedModeException>(() => executor.Execute("DashboardAction/d1", "POST", new NameValueCollection(), () => "{}"));
		}

		/// <summary>
		/// Board exposes the control's protected OnLoad and ActionExecutor, so a control can be
		/// tested without a page. The executor is read only after OnLoad has run.
		/// </summary>
		class Board : ASPxDashboard {
			public ActionExecutor Loaded() { OnLoad(System.EventArgs.Empty); return ActionExecutor; }
		}

		[Fact]
		public void DesignerControlSavesAndViewerOnlyControlCannot() {
			string folder = Path.Combine(Path.GetTempPath(), "dashboards-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try {
				StorageTests.DashboardXml("Sales").Save(Path.Combine(folder, "d1.xml"));
				// With a storage folder and the default working mode, the control saves into
				// d1.xml in that folder.
				ActionExecutor designer = new Board { DashboardStorageFolder = folder }.Loaded();
				JObject content = JObject.Parse(designer.Execute("DashboardAction/d1", "GET", new NameValueCollection(), () => null));
				content["Dashboard"]["Title"]["@Text"] = "Sales 2026";
				designer.Execute("DashboardAction/d1", "POST", new NameValueCollection(), () => content["Dashboard"].ToString());
				Assert.Equal("Sales 2026", (string)XDocument.Load(Path.Combine(folder, "d1.xml")).Root.Element("Title").Attribute("Text"));
				// The same folder under ViewerOnly refuses the save.
				ActionExecutor viewer = new Board { DashboardStorageFolder = folder, WorkingMode = WorkingMode.ViewerOnly }.Loaded();
				Assert.Throws<DashboardRestrictedModeException>(() => viewer.Execute("DashboardAction/d1", "POST", new NameValueCollection(), () => content["Dashboard"].ToString()));
			} finally {
				// The temporary folder is removed even when an assertion fails.
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void RuntimeConnectionStringsReachTheWizardAndTheDataConnection() {
			DashboardInMemoryStorage storage;
			DashboardConfigurator configurator = ConfiguratorWith(out storage);
			CustomStringConnectionParameters sales = new CustomStringConnectionParameters("Data Source=sales.db");
			// Connection parameters are keyed by name. The wizard list shows the key as both name
			// and description, with type Sql for a custom connection string.
			configurator.SetConnectionStringsProvider(new RuntimeConnectionStringProvider(new Dictionary<string, DataConnectionParametersBase> { { "salesConnection", sales } }));
			string json = new ActionExecutor(configurator).Execute("GetConnectionStringsAction", "GET", new NameValueCollection(), () => null);
			Assert.Equal("[{\"name\":\"salesConnection\",\"description\":\"salesConnection\",\"type\":\"Sql\"}]", JArray.Parse(json).ToString(Newtonsoft.Json.Formatting.None));
			// The configurator is also the data-connection provider. It returns the same
			// parameters object for a registered name and null for any other name.
			IServiceDataConnectionParametersProvider provider = configurator;
			Assert.Same(sales, provider.RaiseConfigureDataConnection("d1", "salesConnection", "Sales data", null));
			Assert.Null(provider.RaiseConfigureDataConnection("d1", "other", "Sales data", null));
		}
	}
}
