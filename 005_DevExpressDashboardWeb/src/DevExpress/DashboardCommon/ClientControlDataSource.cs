/*
 * Declares the handler signatures for the dashboard service events. Each takes the sender and an
 * argument object for custom parameters, data loading, connection errors, data connection
 * configuration, custom SQL query validation or custom assembly loading.
 */
namespace DevExpress.DashboardCommon {
    public delegate void ServiceCustomParametersEventHandler(object sender, ServiceCustomParametersEventArgs e);
    public delegate void ServiceDataLoadingEventHandler(object sender, ServiceDataLoadingEventArgs e);
	public delegate void ServiceConnectionErrorEventHandler(object sender, ServiceConnectionErrorEventArgs e);
    public delegate void ServiceConfigureDataConnectionEventHandler(object sender, ServiceConfigureDataConnectionEventArgs e);
    public delegate void ServiceValidateDashboardCustomSqlQueryEventHandler(object sender, ServiceValidateDashboardCustomSqlQueryEventArgs e);
    public delegate void ServiceCustomAssemblyLoadingEventHandler(object sender, ServiceCustomAssemblyLoadingEventArgs e);
}
