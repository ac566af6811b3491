/*
 * Builds absolute application URLs, preferring the configured AppUrl and otherwise deriving the
 * root from the current request.
 */
using NLog;
using System;
using System.Web;

namespace SimplePolygraphy.Code
{
    public class UrlUtil
    {
        /// <summary>
        /// Gets the full application URL.
        /// </summary>
        /// <param name="httpContext">The HTTP context.</param>
        /// <returns></returns>
        public static string GetApplicationUrl(HttpContext httpContext = null)
        {
            var url = SpConfiguration.Instance.AppUrl;
            if (!string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            httpContext = httpContext ?? HttpContext.Current;
            if (httpContext == null)
            {
                return null;
            }
            var req = httpContext.Request;
            var uri = req.Url;
            var baseUrl = uri.GetLeftPart(UriPartial.Authority);
            var scheme = uri.AbsoluteUri.Substring(0, baseUrl.Length);
            var right = uri.AbsoluteUri.Substring(baseUrl.Length);
            var appUrl = scheme +
                         right.Replace(uri.PathAndQuery, HttpRuntime.AppDomainAppVirtualPath)
                             .TrimEnd('/');
            return appUrl;
        }

        /// <summary>
        /// Gets the URL without query.
        /// </summary>
        /// <param name="fullUrl">The full URL.</param>
        /// <returns></returns>
        public static string GetUrlWithoutQuery(Uri fullUrl)
        {
            // Drops the query and the fragment; Authority keeps a non-default port.
            return string.Format("{0}{1}{2}{3}", fullUrl.Scheme, Uri.SchemeDelimiter, fullUrl.Authority, fullUrl.AbsolutePath);
        }

        public static string GetFullUrl(string relativeUrl)
        {
            // If GetApplicationUrl returns null, the format yields only /relative.
            return string.Format("{0}/{1}", GetApplicationUrl(), relativeUrl.TrimStart('/'));
        }
    }
}
