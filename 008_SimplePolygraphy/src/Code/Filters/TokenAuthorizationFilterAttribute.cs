/*
 * Decides per request whether it passes or gets a 403. It resolves SpConfiguration and
 * ITokenService from the request's dependency scope, and an API key header equal to the configured
 * ApiSecurityKey passes at once. Otherwise it takes the user id from the route values, or else
 * from the query string, and the token header must validate for that user.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using CustomersCanvas.Core;
using SimplePolygraphy.Code.Controllers;

namespace SimplePolygraphy.Code.Filters
{
    /// <summary>
    /// Lets a request on a user's data through when it carries a valid token of that user (route value "userId"),
    /// or the API key that ApiKeyAuthorizationFilterAttribute checks. Otherwise answers 403.
    /// </summary>
    public class TokenAuthorizationFilterAttribute : AuthorizationFilterAttribute
    {
        public const string HeaderName = "X-CustomersCanvasToken";

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var request = actionContext.Request;
            var scope = request.GetDependencyScope();
            var configuration = (SpConfiguration) scope.GetService(typeof(SpConfiguration));
            var tokenService = (ITokenService) scope.GetService(typeof(ITokenService));

            var apiKey = GetHeader(request, ApiKeyAuthorizationFilterAttribute.HeaderName);
            // A blank configured key never matches, so without a key only the token path remains.
            if (!string.IsNullOrWhiteSpace(configuration?.ApiSecurityKey) && apiKey == configuration.ApiSecurityKey)
                return;

            // The query string is read only when the route has no userId entry; a non-string route
            // value becomes null and is denied.
            var userId = actionContext.ControllerContext.RouteData.Values.TryGetValue("userId", out var value)
                ? value as string
                : request.GetQueryNameValuePairs().FirstOrDefault(p => p.Key == "userId").Value;
            var token = GetHeader(request, HeaderName);

            // A missing user id or token, or an unresolved token service, also denies; setting
            // Response keeps the action from running.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || tokenService == null || !tokenService.ValidateToken(token, userId))
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = "Invalid Token",
                    Content = new StringContent("Invalid Token")
                };
            }
        }

        private static string GetHeader(HttpRequestMessage request, string name)
        {
            // Only the first value of a repeated header is used.
            return request.Headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;
        }
    }
}
