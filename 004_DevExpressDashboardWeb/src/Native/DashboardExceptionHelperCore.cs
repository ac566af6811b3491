/*
 * Maps an exception to an HTTP status: an HttpException's own code, otherwise 500 Internal Server
 * Error.
 */
using System;
using System.Web;
namespace DevExpress.DashboardWeb.Native {
	public static class DashboardExceptionHelperCore {
		public static int GetHttpStatusCode(Exception exception) {
			HttpException httpException = exception as HttpException;
			if (httpException != null) {
				return httpException.GetHttpCode();
			}
			return (int)System.Net.HttpStatusCode.InternalServerError;
		}
	}
}
