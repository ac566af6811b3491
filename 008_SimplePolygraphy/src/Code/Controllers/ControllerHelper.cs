/*
 * Builds the HttpResponseMessage values that Web API controllers return: files read from the
 * library's FileCache, arbitrary streams, JSON or text bodies, and plain error messages.
 * ErrorMessageToResponse feeds CreateHttpResponseException, whose CcHttpResponseException carries
 * the failing response together with the exception behind it. The only shared state is the static
 * _tasks map, which lets concurrent requests for the same data reuse one running task instead of
 * starting another.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace SimplePolygraphy.Code.Controllers
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    public class ControllerHelper
    {
        /// <summary>
        /// Lets callers throw a ready HTTP response while keeping the underlying exception for
        /// logging or inspection; OriginalException is null when none was given.
        /// </summary>
        public class CcHttpResponseException : HttpResponseException
        {
            public readonly Exception OriginalException;
            public CcHttpResponseException(HttpResponseMessage response, Exception originalException = null) : base(response)
            {
                OriginalException = originalException;
            }
        }

        /// <summary>
        /// Keyed by the Utils.GetMd5 value of the request data; finished tasks stay here until the
        /// same key is requested again and overwritten.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Task<HttpResponseMessage>> _tasks =
            new ConcurrentDictionary<string, Task<HttpResponseMessage>>();

        public static Task<HttpResponseMessage> GetOrAddLongRunningTask(object data,
            Func<HttpResponseMessage> function, TaskFactory factory = null)
        {
            // Equal data yields the same key, so a second identical request made while the first
            // is still running gets back that same task rather than new work.
            var key = Utils.GetMd5(data);
            if (_tasks.TryGetValue(key, out Task<HttpResponseMessage> task))
            {
                if (!task.IsCompleted)
                {
                    return task;
                }
            }

            // Reached when there is no entry or the stored task is completed, faulted or
            // cancelled, so a finished result is never reused and the work runs again.
            task = factory == null ? Task.Factory.StartNew(function) : factory.StartNew(function);
            _tasks[key] = task;
            return task;
        }

        public static HttpResponseMessage CacheFileToResponse(string id,
            bool isAttachment = false, string fileName = null)
        {
            if (!FileCache.FileExists(id))
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = string.Format("File {0} not found in cache", id)
                };
            }
            var stream = FileCache.GetReadStream(id, false);
            // The download name takes its extension from the cache id, e.g. id "a1b2.pdf" with no
            // fileName gives "result.pdf"; inline responses get no name and so no
            // Content-Disposition header.
            string oDownloadName = isAttachment ? String.Format("{0}{1}", fileName ?? "result", Path.GetExtension(id)) : null;
            return StreamToResponse(stream, MimeMapping.GetMimeMapping(id), oDownloadName);
        }

        public static HttpResponseMessage StreamToResponse(Stream stream, string mimeType,
            string attachmentFileName = null, Action onResponseDispose = null)
        {
            // A missing stream becomes a bare 404 instead of an empty 200.
            if (stream == null)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ObservableStreamContent(stream, onResponseDispose)
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            // Any cache may keep the response, for 12 hours.
            result.Headers.CacheControl = new CacheControlHeaderValue
            {
                Public = true,
                MaxAge = TimeSpan.FromHours(12)
            };
            if (attachmentFileName != null)
            {
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = attachmentFileName
                };
            }
            return result;
        }

        public static HttpResponseMessage ObjectToTextResponse(object obj)
        {
            return ObjectToResponse(obj, "text/html");
        }

        [Obsolete("Use ToJsonResponse.")]
        public static HttpResponseMessage ObjectToJsonResponse(object obj)
        {
            return ObjectToResponse(obj, "application/json");
        }

        [Obsolete("Use ToJsonResponse.")]
        private static HttpResponseMessage ObjectToResponse(object obj, string mimeType)
        {
            // Uses JavaScriptSerializer, so property names keep their .NET casing, unlike
            // ToJsonResponse.
            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(new JavaScriptSerializer().Serialize(obj))
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            return result;
        }

        public static HttpResponseMessage ToJsonResponse(object obj,
            HttpStatusCode? statusCode = null,
            IContractResolver resolver = null)
        {
            // Defaults to status 200 and camelCase property names; a custom resolver replaces the
            // camelCase one entirely.
            var result = new HttpResponseMessage(statusCode ?? HttpStatusCode.OK)
            {
                Content = new StringContent(JsonConvert.SerializeObject(obj, new JsonSerializerSettings
                {
                    ContractResolver = resolver ?? new CamelCasePropertyNamesContractResolver()
                }))
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return result;
        }

        public static HttpResponseMessage ErrorMessageToResponse(string message, HttpStatusCode statusCode)
        {
            // HTTP reason phrases cannot contain line breaks, so only the text before the first CR
            // or LF is used there, while the full message goes in the body; "Failed\r\nat X" gives
            // the reason "Failed".
            return new HttpResponseMessage(statusCode)
            {
                ReasonPhrase = message.Split('\r', '\n')[0],
                Content = new StringContent(message)
            };
        }

        public static CcHttpResponseException CreateHttpResponseException(string message, HttpStatusCode? statusCode = null, Exception originalException = null)
        {
            // Status defaults to 500; the exception is returned, not thrown, so callers write
            // "throw CreateHttpResponseException(...)".
            return new CcHttpResponseException(ErrorMessageToResponse(message, statusCode ?? HttpStatusCode.InternalServerError), originalException);
        }
    }
}
