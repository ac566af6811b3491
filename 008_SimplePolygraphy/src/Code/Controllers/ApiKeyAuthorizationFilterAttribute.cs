/*
 * Checks each Web API request before its action runs, and turns a failed check into a response
 * rather than an exception. It reads the app configuration and logger from the request's
 * dependency scope, and AuthRouteValidator supplies the settings for the matched route. The checks
 * run in a fixed order: HTTPS, then the API key, then the licence. Setting actionContext.Response
 * at any step stops the request before the action runs.
 */
using CustomersCanvas.Licensing;
using NLog;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Linq;
using System.Web.Http;
using Aurigma.GraphicsMill.Licensing;
using SimplePolygraphy.Code.Authorization;
using License = CustomersCanvas.Licensing.License;

namespace SimplePolygraphy.Code.Controllers
{
    public class ApiKeyAuthorizationFilterAttribute : AuthorizationFilterAttribute
    {
        /// <summary>
        /// Request header that must carry the server's API key; only its first value is compared.
        /// </summary>
        public const string HeaderName = "X-CustomersCanvasAPIKey";

        /// <summary>
        /// When true, GET requests need the key too; by default only other methods do.
        /// </summary>
        private readonly bool _requireApiKeyOnGetRequest;
        private readonly bool _isAuthorizationRequired;

        /// <param name="isAuthorizationRequired">False: no call needs the API key (the licence is still checked).</param>
        public ApiKeyAuthorizationFilterAttribute(bool requireApiKeyOnGetRequest = false, bool isAuthorizationRequired = true)
        {
            _requireApiKeyOnGetRequest = requireApiKeyOnGetRequest;
            _isAuthorizationRequired = isAuthorizationRequired;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var dependencyScope = actionContext.Request.GetDependencyScope();

            var configuration = (SpConfiguration) dependencyScope.GetService(typeof(SpConfiguration));
            var logger = (ILogger) dependencyScope.GetService(typeof(ILogger));

            var validator = new AuthRouteValidator(actionContext, configuration.AuthConfig, logger);
            var config = validator.GetRouteConfig();
            // The route's own setting and the global unsafe-HTTP flag together decide whether
            // plain HTTP is accepted.
            var allowHttp = AuthRouteValidator.UnsafeHttpEnabled(config, configuration.UnsafeHttpWebApiEnabled);

            if (!allowHttp && actionContext.Request.RequestUri.Scheme != Uri.UriSchemeHttps)
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = "HTTPS Required",
                    Content = new StringContent("HTTPS Required")
                };
            }
            else
            {
                // A route that needs no auth skips both the key and the licence checks and goes
                // straight to the base filter.
                var authRequired = AuthRouteValidator.IsAuthRequired(config);

                if (authRequired)
                {
                    // The key is demanded only for non-GET methods, or for GET when built with
                    // requireApiKeyOnGetRequest; e.g. [ApiKeyAuthorizationFilter(true)] on a GET
                    // action needs the key, the default attribute on a GET does not.
                    if (_isAuthorizationRequired && (actionContext.Request.Method != HttpMethod.Get || _requireApiKeyOnGetRequest))
                    {
                        var serverApiKey = configuration.ApiSecurityKey;

                        // A blank server key rejects every request that reaches this check, since
                        // no header value can match it.
                        if (string.IsNullOrWhiteSpace(serverApiKey) || !actionContext.Request.Headers.TryGetValues(HeaderName, out var headerValues) ||
                            headerValues.First() != serverApiKey)
                        {
                            actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden)
                            {
                                ReasonPhrase = "Invalid Security Key",
                                Content = new StringContent("Invalid Security Key")
                            };
                            return;
                        }
                    }
                    
                    // Check is license valid
                    try
                    {
                        // Runs for every request on a route that needs auth, even when no key was
                        // demanded above; a failure becomes a 500 carrying the exception message.
                        License.Check();
                    }
                    catch (LicenseException ex)
                    {
                        actionContext.Response = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                        {
                            ReasonPhrase = "Licensing error",
                            Content = new StringContent(ex.Message)
                        };
                        return;
                    }

                }

                base.OnAuthorization(actionContext);
            }
        }

    }
}
