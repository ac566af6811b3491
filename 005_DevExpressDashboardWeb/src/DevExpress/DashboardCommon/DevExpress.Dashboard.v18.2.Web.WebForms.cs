/*
 * Wraps the DashboardWeb event-argument types in DashboardCommon types that derive from
 * System.EventArgs. Each wrapper keeps one inner instance and stores no values of its own. Every
 * getter reads from the inner instance and every setter writes to it, so a handler's changes are
 * seen by whoever holds the inner args. The wrappers differ only in which members they expose and
 * in whether their constructors are internal or public.
 */
using DevExpress.Data;
using System.Web;
using DevExpress.DataAccess.ConnectionParameters;
using System.Collections.Generic;
using System;
namespace DevExpress.DashboardCommon
{
    public class ServiceConfigureDataConnectionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Getters and the setter forward to this object. The constructor does not check it, so if
        /// it is null, any property access throws NullReferenceException.
        /// </summary>
        DevExpress.DashboardWeb.ConfigureDataConnectionWebEventArgs innerArgs;
        public string ConnectionName
        {
            get { return innerArgs.ConnectionName; }
        }
        public string DashboardId
        {
            get { return innerArgs.DashboardId; }
        }
        public string DataSourceName
        {
            get { return innerArgs.DataSourceName; }
        }
        public DevExpress.DataAccess.ConnectionParameters.DataConnectionParametersBase ConnectionParameters
        {
            // Assigning here replaces ConnectionParameters on the wrapped args itself, not on a
            // copy held by this wrapper.
            get { return innerArgs.ConnectionParameters; }
            set { innerArgs.ConnectionParameters = value; }
        }
        /// <summary>
        /// Internal, so only code in this assembly can wrap connection-configuration args.
        /// </summary>
        internal ServiceConfigureDataConnectionEventArgs(DevExpress.DashboardWeb.ConfigureDataConnectionWebEventArgs innerArgs)
        {
            this.innerArgs = innerArgs;
        }
    }
}
namespace DevExpress.DashboardCommon
{
    public class ServiceConnectionErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Of the members below, only ConnectionParameters, Handled and Cancel are writable. The
        /// identifiers and Exception are read-only views of the inner args.
        /// </summary>
        DevExpress.DashboardWeb.ConnectionErrorWebEventArgs innerArgs;
        public string DashboardId
        {
            get { return innerArgs.DashboardId; }
        }
        public string DataSourceName
        {
            get { return innerArgs.DataSourceName; }
        }
        public string ConnectionName
        {
            get { return innerArgs.ConnectionName; }
        }
        public Exception Exception
        {
            get { return innerArgs.Exception; }
        }
        public DevExpress.DataAccess.ConnectionParameters.DataConnectionParametersBase ConnectionParameters
        {
            get { return innerArgs.ConnectionParameters; }
            set { innerArgs.ConnectionParameters = value; }
        }
        public bool Handled
        {
            get { return innerArgs.Handled; }
            // Handled and Cancel only store flags on the inner args. Their effect depends on the
            // code that reads those args after the handler returns.
            set { innerArgs.Handled = value; }
        }
        public bool Cancel
        {
            get { return innerArgs.Cancel; }
            set { innerArgs.Cancel = value; }
        }
        internal ServiceConnectionErrorEventArgs(DevExpress.DashboardWeb.ConnectionErrorWebEventArgs innerArgs)
        {
            this.innerArgs = innerArgs;
        }
    }
}
namespace DevExpress.DashboardCommon
{
    public class ServiceDataLoadingEventArgs : System.EventArgs
    {
        DevExpress.DashboardWeb.DataLoadingWebEventArgs innerArgs;
        public string DashboardId
        {
            get { return innerArgs.DashboardId; }
        }
        public string DataSourceName
        {
            get { return innerArgs.DataSourceName; }
        }
        public string DataSourceComponentName
        {
            get { return innerArgs.DataSourceComponentName; }
        }
        /// <summary>
        /// Typed as object, so the wrapper accepts any value and passes it on unchecked.
        /// </summary>
        public System.Object Data
        {
            get { return innerArgs.Data; }
            set { innerArgs.Data = value; }
        }
        internal ServiceDataLoadingEventArgs(DevExpress.DashboardWeb.DataLoadingWebEventArgs innerArgs)
        {
            this.innerArgs = innerArgs;
        }
    }
}
namespace DevExpress.DashboardCommon
{
    public class ServiceCustomParametersEventArgs : System.EventArgs
    {
        DevExpress.DashboardWeb.CustomParametersWebEventArgs innerArgs;
        public string DashboardId
        {
            get { return innerArgs.DashboardId; }
        }
        /// <summary>
        /// Returns whatever list the inner args hold. Setting it swaps the whole list on the inner
        /// args.
        /// </summary>
        public System.Collections.Generic.List<DevExpress.Data.IParameter> Parameters
        {
            get { return innerArgs.Parameters; }
            set { innerArgs.Parameters = value; }
        }
        /// <summary>
        /// Public, unlike the first three wrappers' constructors, so code outside this assembly can
        /// create these args.
        /// </summary>
        public ServiceCustomParametersEventArgs(DevExpress.DashboardWeb.CustomParametersWebEventArgs e)
        {
            this.innerArgs = e;
        }
    }
}
namespace DevExpress.DashboardCommon
{
    public class ServiceCustomAssemblyLoadingEventArgs : System.EventArgs
    {
        DevExpress.DashboardWeb.CustomAssemblyLoadingWebEventArgs innerArgs;
        public string DashboardId {
            get { return innerArgs.DashboardId; }
        }
        public string DataSourceName
        {
            get { return innerArgs.DataSourceName; }
        }
        public string DataSourceComponentName
        {
            get { return innerArgs.DataSourceComponentName; }
        }
        /// <summary>
        /// AllowLoading is the only writable member of this wrapper. The identifiers and paths can
        /// only be read.
        /// </summary>
        public bool AllowLoading {
            get { return innerArgs.AllowLoading; }
            set { innerArgs.AllowLoading = value; }
        }
        public string ContextName
        {
            get { return innerArgs.ContextName; }
        }
        public string AssemblyPath
        {
            get { return innerArgs.AssemblyPath; }
        }
        /// <summary>
        /// Also public, and it stores the argument without checking it for null.
        /// </summary>
        public ServiceCustomAssemblyLoadingEventArgs(DevExpress.DashboardWeb.CustomAssemblyLoadingWebEventArgs innerArgs)
        {
            this.innerArgs = innerArgs;
        }
    }
}
