/*
 * Accepts a creator object that builds SQL data source wizard services.
 */
namespace DevExpress.DashboardWeb.Native {
	public interface IDataSourceWizardCustomizationProvider {
		void SetSqlDataSourceWizardServiceCreator(ISqlDataSourceWizardServiceCreator creator);
	}
}
