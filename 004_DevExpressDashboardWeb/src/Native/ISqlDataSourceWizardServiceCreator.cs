/*
 * Builds a SQL data source wizard service from a given context object.
 */
using DevExpress.DataAccess.Native.Web;

namespace DevExpress.DashboardWeb.Native {
	public interface ISqlDataSourceWizardServiceCreator {
		SqlDataSourceWizardService CreateSqlDataSourceWizardService(SqlDataSourceWizardServiceContext context);
	}
}
