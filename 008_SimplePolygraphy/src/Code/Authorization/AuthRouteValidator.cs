/*
 * Finds the auth route config that applies to the current Web API request and resolves its auth
 * and unsafe-HTTP settings. GetRouteConfig walks the configured routes in order and returns the
 * first one whose path matches the request URI segment by segment and whose methods include the
 * request's HTTP method. Route paths are split on '/': a '{name}' segment matches any URI segment,
 * and a '{*}' segment matches the rest of the URI. The static helpers take the route that was
 * found, or null when none matched, so an unmatched request requires auth and uses the given
 * unsafe-HTTP default.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Http.Controllers;

namespace SimplePolygraphy.Code.Authorization
{
    public class AuthRouteValidator
    {
        private readonly HttpActionContext _actionContext;
        private readonly AuthConfig _authConfig;
        private readonly ILogger _logger;
        /// <summary>
        /// Matches a route variable such as '{id}'. It does not match '{*}', because '*' is not a
        /// word character.
        /// </summary>
        public static readonly Regex RouteVariableRegex = new Regex(@"\{\w{1,}\}", RegexOptions.Compiled);
        private static readonly char _uriSeparator = '/';
        private static readonly char _whiteSpace = ' ';

        public AuthRouteValidator(HttpActionContext actionContext, AuthConfig authConfig, ILogger logger)
        {
            _actionContext = actionContext;
            _authConfig = authConfig;
            _logger = logger;
        }

        /// <summary>
        /// The first match wins, so route order in the config sets priority. Returns null when
        /// there is no config or no route matches.
        /// </summary>
        public AuthRouteConfig GetRouteConfig()
        {
            if (_authConfig == null)
            {
                return null;
            }

            foreach (AuthRouteConfig route in _authConfig.Routes)
            {
                if (IsUriMatchToPath(route) && IsContainsMethod(route))
                {
                    return route;
                }
            }

            return null;
        }

        private bool IsContainsMethod(AuthRouteConfig route)
        {
            // '*' counts only as the first entry. Other entries are compared case-insensitively
            // with the request method, and an empty list matches nothing.
            return route.Methods.FirstOrDefault() == "*"
                || route.Methods.FirstOrDefault(m => m.Equals(_actionContext.Request.Method.Method, StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        private bool IsUriMatchToPath(AuthRouteConfig routeConfig)
        {
            // Example: ' /api/orders/{id}/ ' becomes ['api', 'orders', '{id}'].
            var authRouteSegments = routeConfig.Path.Trim(_whiteSpace, _uriSeparator).Split(_uriSeparator);
            var firstSegment = authRouteSegments.FirstOrDefault();

            if (string.IsNullOrEmpty(firstSegment))
            {
                _logger.Error(string.Format("The route '{0}' path cannot contains an empty segment. Please, check your AuthSetting.config.", routeConfig.Name));
                return false;
            }

            if (RouteVariableRegex.IsMatch(firstSegment))
            {
                _logger.Error(string.Format("The route '{0}' path cannot begin with route variable '{1}'. Please, check your AuthSetting.config.", routeConfig.Name, firstSegment));
                return false;
            }

            // A path whose first segment is '{*}' matches every URI.
            if (IgnoreOtherSegments(authRouteSegments.FirstOrDefault()))
            {
                return true;
            }

            // Anchors the URI at its first segment that contains the route's first segment. For
            // request /api/orders/5 and route api/orders/{id}, this yields ['api', 'orders', '5'].
            var uriSegments = GetUriSegmentsStartWith(firstSegment).ToArray();
            if (uriSegments.Length == 0 || !IsValidSegmentsLength(authRouteSegments, uriSegments))
            {
                return false;
            }

            return CompareBySegment(authRouteSegments, uriSegments);
        }

        private bool IsValidSegmentsLength(string[] authRouteSegments, string[] uriSegments)
        {
            // With '{*}' at index k, the URI needs at least k segments, so 'api/files/{*}' accepts
            // ['api', 'files'] and anything longer. Without '{*}' the counts must be equal. Either
            // way, CompareBySegment's indexing stays in range.
            var ignoreIndex = GetIgnoreOtherSegmentIndex(authRouteSegments);

            if (ignoreIndex >= 0 && uriSegments.Length >= ignoreIndex)
            {
                return true;
            }

            if (ignoreIndex < 0 && authRouteSegments.Length == uriSegments.Length)
            {
                return true;
            }

            return false;
        }

        private bool CompareBySegment(string[] authRouteSegments, string[] uriSegments)
        {
            // Literal segments must be equal, ignoring case, and variables match anything.
            // Reaching '{*}' ends the comparison with success before uriSegments can run out.
            for (var i = 0; i < authRouteSegments.Length; i++)
            {
                if (IgnoreOtherSegments(authRouteSegments[i]))
                {
                    return true;
                }

                if (!RouteVariableRegex.IsMatch(authRouteSegments[i])
                    && !authRouteSegments[i].Equals(uriSegments[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private int GetIgnoreOtherSegmentIndex(string[] routeSegments)
        {
            for (var i = 0; i < routeSegments.Length; i++)
            {
                if (IgnoreOtherSegments(routeSegments[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        private static bool IgnoreOtherSegments(string segment)
        {
            // Only the exact text '{*}' counts; null or empty never does.
            return !string.IsNullOrEmpty(segment) && segment.Equals("{*}");
        }

        private IEnumerable<string> GetUriSegmentsStartWith(string start)
        {
            var uri = _actionContext.Request.RequestUri;

            for (var i = 0; i < uri.Segments.Length; i++)
            {
                // A segment qualifies if it contains start anywhere, compared case-insensitively,
                // not only as a prefix.
                if (uri.Segments[i].IndexOf(start, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // Uri.Segments keep their trailing '/', as in 'orders/', so each is trimmed.
                    // The matched segment and every one after it are returned.
                    return uri.Segments.Skip(i).Select(segment => segment.Trim(_uriSeparator));
                }
            }

            return Enumerable.Empty<string>();
        }

        public static bool UnsafeHttpEnabled(AuthRouteConfig route, bool defaultUnsafeHttpEnabled)
        {
            if (route == null)
            {
                return defaultUnsafeHttpEnabled;
            }

            // Default defers to the caller's fallback value. Values outside the three members
            // throw NotSupportedException.
            switch (route.UnsafeHttpMode)
            {
                case UnsafeHttpMode.Default:
                    return defaultUnsafeHttpEnabled;
                case UnsafeHttpMode.Enabled:
                    return true;
                case UnsafeHttpMode.Disabled:
                    return false;
                default:
                    throw new NotSupportedException(string.Format("Not supported unsafeMode '{0}'.", route.UnsafeHttpMode));
            }
        }

        public static bool IsAuthRequired(AuthRouteConfig route)
        {
            // When no route matched, auth is required.
            return route?.IsAuthRequired ?? true;
        }
    }
}
