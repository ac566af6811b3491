/*
 * Serves one dashboard request. The action name from the query string selects either an export, or
 * an ActionExecutor call whose string result is written as a JSON response. Errors are written as
 * JSON through DashboardExceptionHelper unless ASPxDashboard.HandleServerErrors is set, in which
 * case they are rethrown.
 */
using System;
using System.IO;
using System.Web;
using System.Collections.Specialized;
using DevExpress.Utils;
using DevExpress.DashboardWeb;
using System.Threading;
using DevExpress.Web.Internal;
using DevExpress.Web;
namespace DevExpress.DashboardWeb.Native {
    public class RequestManager {
        readonly ActionExecutor actionExecutor;
        public RequestManager(ActionExecutor actionExecutor) {
            Guard.ArgumentNotNull(actionExecutor, "actionExecutor");
            this.actionExecutor = actionExecutor;
        }
        public void ProcessRequest(HttpContext context) {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            try {
                NameValueCollection queryString = request.QueryString;
                string actionName = queryString["action"];
                if(ActionExecutor.IsExportOperation(actionName)) {
                    // The export payload arrives URL-escaped in the dx-db-export form field and is
                    // unescaped before being passed on.
                    this.actionExecutor.PerformExport(Uri.UnescapeDataString(request.Form["dx-db-export"]));
                } else {
                    response.ContentType = "application/json";
                    response.StatusCode = 200;
                    // The body is passed as a delegate, so the input stream is read only if the
                    // action asks for it.
                    response.Write(this.actionExecutor.Execute(actionName, request.HttpMethod, queryString, () => GetRequestBody(request)));
                }
                HttpUtils.EndResponse();
            } catch(ThreadAbortException) {
                /* HttpResponse.End was called - do not handle exception */
            } catch(Exception ex) {
                if(!DevExpress.DashboardWeb.ASPxDashboard.HandleServerErrors) {
                    DashboardExceptionHelper.HandleException(ex, new HttpResponseWrapper(response));
                    HttpUtils.EndResponse();
                }
                else
                    throw ex;
            }
        }
        string GetRequestBody(HttpRequest request) {
            // Position is reset to 0 so that the full body is read even if the stream was consumed
            // earlier. Disposing the reader also closes the input stream.
            string retrVal = "";
            request.InputStream.Position = 0;
            using(StreamReader reader = new StreamReader(request.InputStream))
                retrVal = reader.ReadToEnd();
            return retrVal;
        }
    }
}
