/*
 * Exercises three dashboard storages: a folder storage that numbers new dashboards and writes them
 * as XML files, an in-memory storage that raises DashboardSave, and a type storage that serves
 * dashboards compiled as classes. DashboardXml builds the minimal dashboard XML every test uses,
 * with only the title varying. The file test works in a fresh temporary folder that it deletes in
 * finally. The last test sends the custom assembly loading decision from a configurator, through
 * the type storage, to the dashboard's own handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardWeb;
using DevExpress.DataAccess.EntityFramework;
using Xunit;

namespace Dashboard.Tests {
	public class StorageTests {
		internal static XDocument DashboardXml(string title) {
			// The title is concatenated without escaping, so callers pass plain text only.
			return XDocument.Parse("<Dashboard><Title Text=\"" + title + "\" /><Items /></Dashboard>");
		}

		[Fact]
		public void FileStorageAddsSavesListsAndLoadsDashboardFiles() {
			string folder = Path.Combine(Path.GetTempPath(), "dashboards-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try {
				IEditableDashboardStorage storage = new DashboardFileStorage(folder);
				// The name passed here replaces the "Draft" title in the written file, as the next
				// assertion reads from dashboard1.xml.
				string id = storage.AddDashboard(DashboardXml("Draft"), "Sales");
				Assert.Equal("dashboard1", id);
				Assert.Equal("Sales", (string)XDocument.Load(Path.Combine(folder, "dashboard1.xml")).Root.Element("Title").Attribute("Text"));
				storage.SaveDashboard(id, DashboardXml("Sales 2026"));
				Assert.Equal("dashboard2", storage.AddDashboard(DashboardXml("Costs"), "Costs"));
				// Saving under an unknown id writes no file.
				storage.SaveDashboard("missing", DashboardXml("Ghost"));
				Assert.False(File.Exists(Path.Combine(folder, "missing.xml")));
				// A non-XML file in the folder is not listed. The list holds just the two
				// dashboards, with dashboard1 under its saved title.
				File.WriteAllText(Path.Combine(folder, "readme.txt"), "Dashboards of the sales team");
				var infos = storage.GetAvailableDashboardsInfo().OrderBy(i => i.ID).ToList();
				Assert.Equal(new[] { "dashboard1:Sales 2026", "dashboard2:Costs" }, infos.Select(i => i.ID + ":" + i.Name));
				Assert.Null(storage.LoadDashboard("missing"));
			} finally {
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void InMemoryStorageRaisesSaveOnlyForKnownOrNewDashboards() {
			DashboardInMemoryStorage storage = new DashboardInMemoryStorage();
			var saved = new System.Collections.Generic.List<string>();
			storage.DashboardSave += (s, e) => saved.Add(e.DashboardId);
			storage.RegisterDashboard("d1", DashboardXml("One"));
			IDashboardStorage asStorage = storage;
			asStorage.SaveDashboard("d1", DashboardXml("One again"));
			asStorage.SaveDashboard("unknown", DashboardXml("Lost"));
			// The two d1 events come from the first registration and the save of d1. Neither the
			// unknown id nor this duplicate registration raises one, and the duplicate leaves the
			// name "One again".
			storage.RegisterDashboard("d1", DashboardXml("Duplicate"));
			Assert.Equal(new[] { "d1", "d1" }, saved);
			Assert.Equal("One again", asStorage.GetAvailableDashboardsInfo().Single().Name);
			Assert.Null(asStorage.LoadDashboard("unknown"));
		}

		public class CompiledDashboard : DevExpress.DashboardCommon.Dashboard {
			public CompiledDashboard() { LoadFromXDocument(DashboardXml("Compiled")); }
		}

		[Fact]
		public void TypeStorageServesCompiledDashboardsReadOnly() {
			DashboardTypeStorage storage = new DashboardTypeStorage();
			storage.RegisterDashboard(typeof(CompiledDashboard), "Compiled one");
			IDashboardStorage asStorage = storage;
			DashboardInfo info = asStorage.GetAvailableDashboardsInfo().Single();
			// The ID is the type's full name with dots turned into dashes, and the nested class's
			// '+' kept.
			Assert.Equal("Dashboard-Tests-StorageTests+CompiledDashboard", info.ID);
			Assert.Equal("Compiled one", info.Name);
			Assert.Equal("Compiled", (string)asStorage.LoadDashboard(info.ID).Root.Element("Title").Attribute("Text"));
			// Assert.Throws needs exactly Exception, not a subclass, when a compiled dashboard is
			// saved.
			Assert.Throws<Exception>(() => asStorage.SaveDashboard(info.ID, DashboardXml("Changed")));
		}

		public class GuardedDashboard : DevExpress.DashboardCommon.Dashboard {
			public GuardedDashboard() {
				LoadFromXDocument(DashboardXml("Guarded"));
				// Loading is allowed only for this one data source and component pair.
				CustomAssemblyLoading += (s, e) => e.AllowLoading = e.DataSourceName == "Sales data" && e.DataSourceComponentName == "efDataSource1";
			}
		}

		[Fact]
		public void TypeStorageDecidesAssemblyLoadingThroughTheConfigurator() {
			DashboardTypeStorage storage = new DashboardTypeStorage();
			storage.RegisterDashboard(typeof(GuardedDashboard), "Guarded");
			DashboardConfigurator configurator = new DashboardConfigurator();
			configurator.SetDashboardStorage(storage);
			IServiceDataConnectionParametersProvider provider = configurator;
			string id = ((IDashboardStorage)storage).GetAvailableDashboardsInfo().Single().ID;
			// The result follows the dashboard's handler whatever AllowLoading the arguments start
			// with: true for the matching pair, false for any other.
			Assert.True(provider.RaiseCustomAssemblyLoading(id, "Sales data", "efDataSource1", new BeforeLoadCustomAssemblyEventArgs { AllowLoading = false }));
			Assert.False(provider.RaiseCustomAssemblyLoading(id, "Other data", "efDataSource2", new BeforeLoadCustomAssemblyEventArgs { AllowLoading = true }));
		}
	}
}
