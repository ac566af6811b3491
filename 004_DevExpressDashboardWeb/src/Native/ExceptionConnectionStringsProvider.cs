/*
 * Provides a connection-strings provider for the data source wizard whose
 * GetConnectionDescriptions always throws to say none is configured, while
 * GetDataConnectionParameters returns null for every name.
 */
using System;
using System.Collections.Generic;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Web;
namespace DevExpress.DashboardWeb.Native {
	public class ExceptionConnectionStringsProvider : IDataSourceWizardConnectionStringsProvider {
		public Dictionary<string, string> GetConnectionDescriptions() {
			throw new Exception("A connection string provider is not configured. See https://docs.example/Dashboard/118651 to allow end users use predefined connection strings.");
		}
		public DataConnectionParametersBase GetDataConnectionParameters(string name) {
			return null;
		}
	}
}
