// Stand-in for the dashboard model: a dashboard keeps its XML (title, data sources, connections) and raises its data events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.DataAccess;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Sql;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;

namespace DevExpress.DashboardCommon.Native {
	/// <summary>Reads and writes the data sources of a data-source file.</summary>
	public static class XmlRepository {
		public static DataSourceRepositoryCore DataSourceRepository { get; } = new DataSourceRepositoryCore();
		public class DataSourceRepositoryCore {
			public Utils.XmlSerializer<IDashboardDataSource> GetSerializer(string elementName) { return new DataSourceSerializer(); }
		}
		class DataSourceSerializer : Utils.XmlSerializer<IDashboardDataSource> {
			public override IDashboardDataSource LoadFromXml(XElement element) { return new DashboardDataSource(element); }
			public override XElement SaveToXml(IDashboardDataSource dataSource) { return new XElement(((DashboardDataSource)dataSource).Element); }
		}
	}
	public class UrlResolver {
		public static UrlResolver Instance { get; } = new UrlResolver();
		/// <summary>
		/// Ignores baseUri and resolver in this stub, so a relative string gives null; DevExpress
		/// resolves such a string against the base.
		/// </summary>
		public static Uri CreateUri(string uriString, string baseUri, UrlResolver resolver) {
			Uri uri;
			return Uri.TryCreate(uriString, UriKind.Absolute, out uri) ? uri : null;
		}
	}
}
namespace DevExpress.DashboardCommon {
	public class DashboardTitle {
		readonly XElement element;
		internal DashboardTitle(XElement element) { this.element = element; }
		public string Text {
			get { return (string)element.Attribute("Text"); }
			set { element.SetAttributeValue("Text", value); }
		}
	}
	public interface IDashboardComponent { string Name { get; } }
	public interface IDashboardDataSource : IDashboardComponent, IDisposable { string ComponentName { get; } }
	public class DashboardDataSource : IDashboardDataSource, DevExpress.DataAccess.Native.ISensitiveInfoContainer {
		internal DashboardDataSource(XElement element) {
			Element = new XElement(element);
			ComponentName = (string)element.Attribute("ComponentName");
			Name = (string)element.Attribute("Name") ?? ComponentName;
		}
		internal XElement Element { get; private set; }
		public string ComponentName { get; private set; }
		public string Name { get; private set; }
		/// <summary>A data source holds sensitive data when its connection carries parameters or a connection string.</summary>
		public bool HasSensitiveInfo { get { return Element.Descendants("Connection").Any(c => c.HasElements || c.Attribute("ConnectionString") != null); } }
		public XElement SaveToXml() { return new XElement(Element); }
		public void Dispose() { }
	}
	public class DashboardDataConnection {
		internal DashboardDataConnection(XElement element) {
			Name = (string)element.Attribute("Name");
			StoreConnectionNameOnly = !element.HasElements && element.Attribute("ConnectionString") == null;
		}
		public string Name { get; private set; }
		public bool StoreConnectionNameOnly { get; private set; }
	}

	/// <summary>A dashboard: its XML document, with the title, data sources and data connections read from it.</summary>
	public class Dashboard : IDisposable {
		XElement root = new XElement("Dashboard");
		/// <summary>
		/// In DevExpress, Title is one stored object. Here each read builds a new wrapper over the
		/// Title element and first adds an empty Title element to the root when there is none.
		/// </summary>
		public DashboardTitle Title { get { return new DashboardTitle(Element(root, "Title")); } }
		public IEnumerable<IDashboardDataSource> DataSources {
			// DevExpress returns a live collection. This stub builds a new list on each read, so
			// adding to or removing from it does not change the dashboard's XML.
			get { return Children("DataSources").Select(e => (IDashboardDataSource)new DashboardDataSource(e)).ToList(); }
		}
		public IEnumerable<DashboardDataConnection> DataConnections {
			get { return Children("DataConnections").Select(e => new DashboardDataConnection(e)).ToList(); }
		}
		IEnumerable<XElement> Children(string name) {
			XElement element = root.Element(name);
			return element != null ? element.Elements() : Enumerable.Empty<XElement>();
		}
		static XElement Element(XElement parent, string name) {
			XElement element = parent.Element(name);
			if(element == null) parent.AddFirst(element = new XElement(name));
			return element;
		}
		public void LoadFromXDocument(XDocument document) {
			if(document == null || document.Root == null || document.Root.Name.LocalName != "Dashboard")
				throw new ArgumentException("The document is not a dashboard.");
			root = new XElement(document.Root);
		}
		public XDocument SaveToXDocument() { return new XDocument(new XElement(root)); }
		/// <summary>
		/// The empty body disposes nothing in this stub, whereas the DevExpress dashboard disposes
		/// its components.
		/// </summary>
		public void Dispose() { }

		public event EventHandler<DashboardConfigureDataConnectionEventArgs> ConfigureDataConnection;
		public event EventHandler<DashboardCustomAssemblyLoadingEventArgs> CustomAssemblyLoading;
		public event EventHandler<DataLoadingEventArgs> DataLoading;
		public event EventHandler<DashboardConnectionErrorEventArgs> ConnectionError;
		public event EventHandler<ValidateDashboardCustomSqlQueryEventArgs> ValidateCustomSqlQuery;
		public event EventHandler<CustomParametersEventArgs> CustomParameters;
		public event EventHandler<CustomFilterExpressionEventArgs> CustomFilterExpression;
		public event EventHandler<DataLoadingErrorEventArgs> DataLoadingError;
		public void RaiseConfigureDataConnection(DashboardConfigureDataConnectionEventArgs e) { ConfigureDataConnection?.Invoke(this, e); }
		public void RaiseCustomAssemblyLoading(DashboardCustomAssemblyLoadingEventArgs e) { CustomAssemblyLoading?.Invoke(this, e); }
		public object RaiseDataLoading(IDashboardDataSource dataSource, IEnumerable<IParameter> parameters) {
			if(dataSource == null) return null;
			DataLoadingEventArgs e = new DataLoadingEventArgs(dataSource.ComponentName, dataSource.Name, parameters);
			DataLoading?.Invoke(this, e);
			return e.Data;
		}
		public void RaiseConnectionError(DashboardConnectionErrorEventArgs e) { ConnectionError?.Invoke(this, e); }
		public void RaiseValidateCustomSqlQuery(ValidateDashboardCustomSqlQueryEventArgs e) { ValidateCustomSqlQuery?.Invoke(this, e); }
		public void RaiseCustomParameters(CustomParametersEventArgs e) { CustomParameters?.Invoke(this, e); }
		public void RaiseCustomFilterExpression(CustomFilterExpressionEventArgs e) { CustomFilterExpression?.Invoke(this, e); }
		public void RaiseDataLoadingError(DataLoadingErrorEventArgs e) { DataLoadingError?.Invoke(this, e); }
	}

	public class DashboardConfigureDataConnectionEventArgs : EventArgs {
		public DashboardConfigureDataConnectionEventArgs(string connectionName, string dataSourceName, DataConnectionParametersBase connectionParameters) {
			ConnectionName = connectionName;
			DataSourceName = dataSourceName;
			ConnectionParameters = connectionParameters;
		}
		public string ConnectionName { get; private set; }
		public string DataSourceName { get; private set; }
		public DataConnectionParametersBase ConnectionParameters { get; set; }
	}
	public class DashboardCustomAssemblyLoadingEventArgs : EventArgs {
		public DashboardCustomAssemblyLoadingEventArgs(string dataSourceName, string dataSourceComponentName, string contextName, string assemblyPath, bool allowLoading) {
			DataSourceName = dataSourceName;
			DataSourceComponentName = dataSourceComponentName;
			ContextName = contextName;
			AssemblyPath = assemblyPath;
			AllowLoading = allowLoading;
		}
		public string DataSourceName { get; private set; }
		public string DataSourceComponentName { get; private set; }
		public string ContextName { get; private set; }
		public string AssemblyPath { get; private set; }
		public bool AllowLoading { get; set; }
	}
	public class DataLoadingEventArgs : EventArgs {
		public DataLoadingEventArgs(string dataSourceComponentName, string dataSourceName, IEnumerable<IParameter> parameters) {
			DataSourceComponentName = dataSourceComponentName;
			DataSourceName = dataSourceName;
			Parameters = parameters;
		}
		public string DataSourceComponentName { get; private set; }
		public string DataSourceName { get; private set; }
		public IEnumerable<IParameter> Parameters { get; private set; }
		public object Data { get; set; }
	}
	public class DashboardConnectionErrorEventArgs : ConnectionErrorEventArgs {
		public DashboardConnectionErrorEventArgs(string connectionName, string dataSourceName, DataConnectionParametersBase connectionParameters, Exception exception)
			: base(connectionName, connectionParameters, exception) { DataSourceName = dataSourceName; }
		public string DataSourceName { get; private set; }
	}
	public class CustomParametersEventArgs : EventArgs {
		public CustomParametersEventArgs(IEnumerable<IParameter> parameters) { Parameters = parameters.ToList(); }
		public List<IParameter> Parameters { get; set; }
	}
	public class DataLoadingErrorEventArgs : EventArgs { }
	public class CustomizeDashboardItemEventArgs : EventArgs { }
	public class CustomizeDataSourceEventArgs : EventArgs { }
	public class CustomizeFieldListEventArgs : EventArgs { }
}
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
	using DevExpress.DataAccess.ConnectionParameters;
	using DevExpress.DataAccess.Sql;
	public class ValidateDashboardCustomSqlQueryEventArgs : EventArgs {
		protected ValidateDashboardCustomSqlQueryEventArgs() { }
		public ValidateDashboardCustomSqlQueryEventArgs(DataConnectionParametersBase connectionParameters, ValidateCustomSqlQueryEventArgs args) {
			ConnectionParameters = connectionParameters;
			CustomSqlQuery = args.CustomSqlQuery;
			Valid = args.Valid;
		}
		public string DashboardId { get; set; }
		public string DataSourceName { get; set; }
		public string DataSourceComponentName { get; set; }
		public CustomSqlQuery CustomSqlQuery { get; set; }
		public DataConnectionParametersBase ConnectionParameters { get; set; }
		public bool Valid { get; set; } = true;
	}
}
namespace DevExpress.DashboardCommon {
	/// <summary>The licence provider of the dashboard controls.</summary>
	public class DXDashboardLicenseProvider : Utils.About.DXLicenseProvider {
		protected override Utils.About.ProductKind Kind { get { return Utils.About.ProductKind.AspxDashboard; } }
	}
}
