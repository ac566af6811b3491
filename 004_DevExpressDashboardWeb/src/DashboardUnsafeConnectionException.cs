/*
 * Defines four exception types whose messages are fixed text; three of them insert a data source
 * name with string.Format. Two report data sources whose connection parameters would reach the
 * client as plain text, and point to the DashboardConfigurator.PassCredentials setting that allows
 * it. One reports an operation attempted in restricted mode. The last reports data sources with
 * custom SQL queries and points to AllowExecutingCustomSql.
 */
using System;
namespace DevExpress.DashboardWeb {
	/// <exclude/>
    public class DataSourceUnsafeConnectionException : Exception {
        /// <summary>
        /// The name is inserted as given; a null name leaves an empty gap in the message.
        /// </summary>
        public DataSourceUnsafeConnectionException(string dataSourceName) : 
            base(string.Format("The {0} data source has connection parameters that are passed to the client side as plain text. To allow passing connection parameters (for instance, user credentials), set the DashboardConfigurator.PassCredentials property to true. To learn how to protect confidential information, see https://docs.example/protect-connection-parameters.", dataSourceName)) { }
    }
	/// <exclude/>
	public class DashboardUnsafeConnectionException : Exception {
		/// <summary>
		/// Same text as the data source variant, except that it says "dashboard data source".
		/// </summary>
		public DashboardUnsafeConnectionException(string dataSourceName) :
			base(string.Format("The {0} dashboard data source has connection parameters that are passed to the client side as plain text. To allow passing connection parameters (for instance, user credentials), set the DashboardConfigurator.PassCredentials property to true. To learn how to protect confidential information, see https://docs.example/protect-connection-parameters.", dataSourceName)) { }
	}
	/// <exclude/>
    public class DashboardRestrictedModeException : Exception {
        public DashboardRestrictedModeException() : base("Cannot perform this operation in the Restricted mode.") { }
    }
	/// <exclude/>
    public class DashboardCustomSqlExecutingException : Exception {
        public DashboardCustomSqlExecutingException(string dataSourceName) :
            base(string.Format("The {0} data source has custom SQL queries that may lead to inadvertent or unauthorized modifications to your data/database structure. Set the DashboardConfigurator.AllowExecutingCustomSql property to true to allow executing custom SQL.", dataSourceName)) { }
    }
}
