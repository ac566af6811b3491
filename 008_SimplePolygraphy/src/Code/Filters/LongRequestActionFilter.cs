/*
 * Times each Web API action and logs a warning for those slower than a threshold.
 * OnActionExecuting starts a stopwatch and stores it in the request's Properties under a fixed
 * key. OnActionExecuted reads it back, stops it and compares it with the threshold, which is read
 * from appSettings on every call.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Autofac.Integration.WebApi;
using NLog;

namespace SimplePolygraphy.Code.Filters
{
    /// <summary>
    /// Logs the Web API actions that take longer than LongRequestThreshold seconds (appSettings, default 30).
    /// </summary>
    public class LongRequestActionFilter : IAutofacActionFilter
    {
        private const string StopwatchKey = "LongRequestActionFilter.Stopwatch";
        private const int DefaultThresholdSeconds = 30;

        private static readonly Logger _logger = LogManager.GetLogger("LongRequests");

        public void OnActionExecuting(HttpActionContext actionContext)
        {
            actionContext.Request.Properties[StopwatchKey] = Stopwatch.StartNew();
        }

        public void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var request = actionExecutedContext.Request;
            // Returns quietly when the key is missing or holds something other than a Stopwatch.
            if (!request.Properties.TryGetValue(StopwatchKey, out var value) || !(value is Stopwatch stopwatch))
                return;

            stopwatch.Stop();
            // A missing, non-numeric, zero or negative setting falls back to 30 seconds; for
            // example "45" gives 45 s and "0" gives 30 s.
            var threshold = TimeSpan.FromSeconds(
                int.TryParse(ConfigurationManager.AppSettings["LongRequestThreshold"], out var seconds) && seconds > 0 ? seconds : DefaultThresholdSeconds);
            if (stopwatch.Elapsed > threshold)
                _logger.Warn("Long request: {0} {1} took {2:0.0} s", request.Method, request.RequestUri, stopwatch.Elapsed.TotalSeconds);
        }
    }
}
