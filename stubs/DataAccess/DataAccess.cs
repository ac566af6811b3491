// Stand-in for the data access library: connection parameters, wizard services and data-source events (called members only).
using System;
using System.Collections.Generic;
using System.IO;

namespace DevExpress.DataAccess {
	public class CustomFilterExpressionEventArgs : EventArgs {
		public CustomFilterExpressionEventArgs(string dataSourceComponentName, string dataSourceName, string tableName) {
			DataSourceComponentName = dataSourceComponentName;
			DataSourceName = dataSourceName;
			TableName = tableName;
		}
		public string DataSourceComponentName { get; private set; }
		public string DataSourceName { get; private set; }
		public string TableName { get; private set; }
		public Data.Filtering.CriteriaOperator FilterExpression { get; set; }
	}
}
namespace DevExpress.DataAccess.ConnectionParameters {
	public abstract class DataConnectionParametersBase { }
}
namespace DevExpress.DataAccess.Sql {
	using DevExpress.DataAccess.ConnectionParameters;
	public class ConnectionErrorEventArgs : EventArgs {
		public ConnectionErrorEventArgs(string connectionName, DataConnectionParametersBase connectionParameters, Exception exception) {
			ConnectionName = connectionName;
			ConnectionParameters = connectionParameters;
			Exception = exception;
		}
		public string ConnectionName { get; private set; }
		public DataConnectionParametersBase ConnectionParameters { get; set; }
		public Exception Exception { get; private set; }
		public bool Handled { get; set; }
		public bool Cancel { get; set; }
	}
	public interface IDBSchemaProvider { }
	public interface IDBSchemaProviderEx : IDBSchemaProvider { }
	public class DBSchemaProviderEx : IDBSchemaProviderEx { }
	public static class DBSchemaProviderExFactory {
		public static IDBSchemaProviderEx GetIDBSchemaProviderEx(IDBSchemaProvider provider, object factory) {
			return provider as IDBSchemaProviderEx ?? new DBSchemaProviderEx();
		}
	}
	public interface ICustomQueryValidator { bool Validate(DataConnectionParametersBase connectionParameters, string sql, ref string message); }
	/// <summary>Accepts a single SELECT statement.</summary>
	public class CustomQueryValidator : ICustomQueryValidator {
		public virtual bool Validate(DataConnectionParametersBase connectionParameters, string sql, ref string message) {
			string text = (sql ?? string.Empty).Trim().TrimEnd(';');
			bool valid = text.StartsWith("select ", StringComparison.OrdinalIgnoreCase) && !text.Contains(";");
			if(!valid) message = "A custom SQL query should contain only SELECT statements.";
			return valid;
		}
	}
	public interface ISqlDataSourceLogger { void LogException(Exception exception); }
	public class CustomSqlQuery {
		public CustomSqlQuery(string name, string sql) { Name = name; Sql = sql; }
		public string Name { get; set; }
		public string Sql { get; set; }
	}
	public class ValidateCustomSqlQueryEventArgs : EventArgs {
		public ValidateCustomSqlQueryEventArgs(CustomSqlQuery customSqlQuery, bool valid) { CustomSqlQuery = customSqlQuery; Valid = valid; }
		public CustomSqlQuery CustomSqlQuery { get; private set; }
		public bool Valid { get; set; }
	}
}
namespace DevExpress.DataAccess.Excel {
	public enum ExcelDocumentFormat { Xlsx, Xls, Xlsm, Csv }
	public abstract class ExcelSourceOptionsBase { }
	public class BeforeFillEventArgs : EventArgs {
		public string FileName { get; set; }
		public Stream Stream { get; set; }
		public ExcelDocumentFormat StreamDocumentFormat { get; set; }
		public ExcelSourceOptionsBase SourceOptions { get; set; }
	}
}
namespace DevExpress.DataAccess.EntityFramework {
	public class BeforeLoadCustomAssemblyEventArgs : EventArgs {
		public string ContextName { get; set; }
		public string AssemblyPath { get; set; }
		public bool AllowLoading { get; set; }
	}
}
namespace DevExpress.DataAccess.Web {
	using DevExpress.DataAccess.ConnectionParameters;
	public interface IDataSourceWizardConnectionStringsProvider {
		Dictionary<string, string> GetConnectionDescriptions();
		DataConnectionParametersBase GetDataConnectionParameters(string name);
	}
	/// <summary>The connection strings of the application's config file.</summary>
	public class ConfigFileConnectionStringsProvider : IDataSourceWizardConnectionStringsProvider {
		public Dictionary<string, string> GetConnectionDescriptions() {
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach(System.Configuration.ConnectionStringSettings settings in System.Configuration.ConfigurationManager.ConnectionStrings)
				result[settings.Name] = settings.Name;
			return result;
		}
		public DataConnectionParametersBase GetDataConnectionParameters(string name) {
			System.Configuration.ConnectionStringSettings settings = System.Configuration.ConfigurationManager.ConnectionStrings[name];
			return settings == null ? null : new CustomStringConnectionParameters(settings.ConnectionString);
		}
	}
	public interface IObjectDataSourceCustomFillService { }
	public interface IDataConnectionParametersService {
		DataConnectionParametersBase RaiseConfigureDataConnection(string connectionName, DataConnectionParametersBase connectionParameters);
		DataConnectionParametersBase RaiseHandleConnectionError(Sql.ConnectionErrorEventArgs args);
	}
	public interface IDataSourceWizardDBSchemaProviderExFactory { Sql.IDBSchemaProviderEx Create(); }
}
namespace DevExpress.DataAccess.ConnectionParameters {
	public class CustomStringConnectionParameters : DataConnectionParametersBase {
		public CustomStringConnectionParameters(string connectionString) { ConnectionString = connectionString; }
		public string ConnectionString { get; set; }
	}
}
namespace DevExpress.DataAccess.Wizard.Services {
	public interface ISqlDataSourceWizardCustomizationService {
		bool IsCustomSqlDisabled { get; }
		Sql.ICustomQueryValidator CustomQueryValidator { get; }
	}
}
namespace DevExpress.DataAccess.Native.Web {
	public class ArrayElementInfo { }
	public class SqlDataSourceWizardServiceContext {
		public DataSourceSerializationService DataSourceSerializer { get; set; }
		public DevExpress.DataAccess.Web.IDataSourceWizardDBSchemaProviderExFactory DBSchemaProviderFactory { get; set; }
		public DevExpress.DataAccess.Web.IDataConnectionParametersService DataConnectionService { get; set; }
		public Wizard.Services.ISqlDataSourceWizardCustomizationService DataSourceWizardCustomizationService { get; set; }
		public DevExpress.DataAccess.Sql.ISqlDataSourceLogger Logger { get; set; }
	}
	public class DataSourceSerializationService {
		public DataSourceSerializationService(object extensionProvider) { }
	}
	/// <summary>The SQL data source wizard's service: a plain stand-in, no database schema is read.</summary>
	public class SqlDataSourceWizardService {
		public SqlDataSourceWizardService(SqlDataSourceWizardServiceContext context) { }
		/// <summary>
		/// The context given to the constructor is ignored, and every call returns the fixed text
		/// {} without reading its arguments or any database, whereas the library's service answers
		/// the data source wizard's requests.
		/// </summary>
		public virtual string Execute(System.Collections.Specialized.NameValueCollection args) { return "{}"; }
	}
	public abstract class XmlToJsonAdapter {
		protected XmlToJsonAdapter(string[] collectionNames, IEnumerable<ArrayElementInfo> arrayElementNames) { }
		/// <summary>Drops the skipped elements and patches the rest, depth first.</summary>
		public virtual void Patch(System.Xml.Linq.XElement element) {
			foreach(System.Xml.Linq.XElement child in System.Linq.Enumerable.ToList(element.Elements())) {
				if(SkipElement(child)) child.Remove();
				else Patch(child);
			}
		}
		public virtual void UnPatch(System.Xml.Linq.XElement element) {
			foreach(System.Xml.Linq.XElement child in System.Linq.Enumerable.ToList(element.Elements())) UnPatch(child);
		}
		protected virtual bool SkipElement(System.Xml.Linq.XElement element) { return false; }
	}
}
namespace DevExpress.DataAccess.Native {
	public interface ISensitiveInfoContainer { bool HasSensitiveInfo { get; } }
}
namespace DevExpress.DataAccess.Native.Sql {
	/// <summary>Encodes secret values so that the client sees no plain connection data.</summary>
	public class SecureDataConverterBase {
		const string Prefix = "protected:";
		public virtual string Protect(string value) { return Prefix + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value)); }
		public virtual string Unprotect(string value) {
			return value.StartsWith(Prefix) ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(Prefix.Length))) : value;
		}
	}
	/// <summary>Protects the connection strings and passwords of connection elements.</summary>
	public class DataSourceProtectorFactory(SecureDataConverterBase converter) {
		static readonly string[] SecretNames = { "ConnectionString", "Password", "password", "connectionString" };
		System.Collections.Generic.IEnumerable<System.Xml.Linq.XAttribute> Secrets(System.Xml.Linq.XElement element) {
			return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.Linq.Enumerable.SelectMany(element.DescendantsAndSelf(), e => e.Attributes()), a => System.Array.IndexOf(SecretNames, a.Name.LocalName) >= 0));
		}
		public void Protect(System.Xml.Linq.XElement element) { foreach(var a in Secrets(element)) a.Value = converter.Protect(a.Value); }
		public void Unprotect(System.Xml.Linq.XElement element) { foreach(var a in Secrets(element)) a.Value = converter.Unprotect(a.Value); }
	}
	public static class DataSourceHelper {
		public static bool IsOlapConnection(ConnectionParameters.DataConnectionParametersBase parameters) {
			ConnectionParameters.CustomStringConnectionParameters custom = parameters as ConnectionParameters.CustomStringConnectionParameters;
			return custom != null && custom.ConnectionString != null && custom.ConnectionString.IndexOf("XpoProvider=Olap", StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
namespace DevExpress.DataAccess { public class ResFinder { } }
