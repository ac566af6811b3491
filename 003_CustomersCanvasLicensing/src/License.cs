/*
 * Validates the application's license in two stages. First it creates a bitmap so the imaging
 * library checks its own key. Then, only when an HTTP request with a referrer is present, it
 * requires the current license to report product id 1. It also requires the referrer host to match
 * an accepted domain hash. Accepted hashes come from the license's custom data, read through
 * reflection and cut into 16-byte blocks, plus a fixed list. Each candidate name derived from the
 * referrer is uppercased, MD5-hashed and formatted the same way; a match passes, and otherwise the
 * error is logged and a LicenseException is thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Aurigma.GraphicsMill;
using NLog;

namespace CustomersCanvas.Licensing
{
    public class License
    {
        /// <summary>
        /// Extra accepted hash strings appended to those from the license data; matching is exact
        /// string comparison, so they must be in the format ByteArrayToString produces.
        /// </summary>
        private static readonly string[] _domainWhiteList =
        {
            "1352" + "1711" + "1942" + "0912" + "7193" + "1232" + "2516" + "3130" + "4211" + "1187" + "2482" + "04",
            "2313" + "6108" + "1581" + "3923" + "6138" + "2004" + "5229" + "9964" + "1052" + "2588"
        };

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #region Public methods

        /// <summary>
        /// Checks both GMExt and CC licenses.
        /// </summary>
        public static void Check()
        {
            // Runs before any context check, so the library key check happens even outside web
            // requests.
            CheckLicenseKey();

            Uri referrerUri = null;

            // Reading the current request can throw HttpException when none is available; that
            // case is treated like a missing referrer.
            try
            {
                referrerUri = HttpContext.Current?.Request?.UrlReferrer;
            }
            catch (HttpException)
            {
                // No HTTP request context
            }

            // Do not check license key outside of web context
            if (referrerUri == null)
            {
                // Calls outside a web request, and requests without a Referer header, skip the
                // product and domain checks entirely.
                return;
            }

            // Check if it's Customer's Canvas license
            if (!IsCcKey(Aurigma.GraphicsMill.Licensing.License.Current))
            {
                throw new Aurigma.GraphicsMill.Licensing.LicenseException("Invalid license key.");
            }

            var prefix = GetKeyPrefix(((System.ComponentModel.License)Aurigma.GraphicsMill.Licensing.License.Current).LicenseKey);
            _logger?.Info(string.Concat(
                $"Check license key {prefix ?? ""}",
                $"    Request url: {HttpContext.Current?.Request.Url.AbsoluteUri}",
                $"    Referer url: {referrerUri.AbsoluteUri}"));

            // Validate applied domains using CustomerData from licenses
            var customData = (byte[])typeof(Aurigma.GraphicsMill.Licensing.License)
                .GetMethod("GetCustomData", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
            // A license with no custom data places no domain restriction.
            if (customData == null || customData.Length == 0)
            {
                return;
            }

            var domains = new List<string>();

            // Each 16-byte block becomes one accepted hash string; a final block shorter than 16
            // bytes makes Array.Copy throw ArgumentException.
            for (int offset = 0; offset < customData.Length; offset += 16)
            {
                var bytes = new byte[16];
                Array.Copy(customData, offset, bytes, 0, 16);
                domains.Add(ByteArrayToString(bytes));
            }

            domains.AddRange(_domainWhiteList);

            var matches = false;
            var domainForLogging = referrerUri.Host;

            // Distinct drops repeats, since the generator can yield the same name more than once.
            var testDomains = GetDomainsFromUri(referrerUri).Distinct();
            using (var md5 = MD5.Create())
            {
                foreach (var domain in testDomains)
                {
                    // Trimming and uppercasing make the check case-insensitive, so
                    // "Shop.Example.com" and "shop.example.com" both hash "SHOP.EXAMPLE.COM".
                    var domainHash = ByteArrayToString(md5.ComputeHash(Encoding.UTF8.GetBytes(domain.Trim().ToUpperInvariant())));
                    if (domains.Contains(domainHash))
                    {
                        matches = true;
                        break;
                    }
                }
            }
            if (!matches)
            {
                string errorMessage = string.Format("Current domain ({0}) doesn't match the applied license key.", domainForLogging);
                _logger?.Error(errorMessage);
                throw new Aurigma.GraphicsMill.Licensing.LicenseException(errorMessage);
            }
        }

        #endregion

        #region Private methods

        private static void CheckLicenseKey()
        {
            using (new Bitmap())
            {
                /* Check license key on Bitmap creation */
            }
        }

        /// <summary>
        /// Reads the library's non-public ProductId through reflection; if the property is absent,
        /// the result is null, which is not 1, so the key is rejected.
        /// </summary>
        private static bool IsCcKey(Aurigma.GraphicsMill.Licensing.License license) =>
            (int?)typeof(Aurigma.GraphicsMill.Licensing.License)
                .GetProperty("ProductId", BindingFlags.Instance | BindingFlags.NonPublic)?
                .GetValue(license) == 1;

        private static string GetKeyPrefix(string key)
        {
            var index = key.IndexOf("_", StringComparison.InvariantCultureIgnoreCase);
            if (index < 0)
            {
                // A key without an underscore has no prefix, and the log shows an empty one.
                return null;
            }

            return key.Substring(0, index);
        }

        /// <summary>
        /// Writes each byte as unpadded decimal with no separator, so {1, 23, 200} becomes
        /// "123200".
        /// </summary>
        private static string ByteArrayToString(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                sb.Append(b);
            }
            return sb.ToString();
        }

        private static IEnumerable<string> GetDomainsFromUri(Uri uri)
        {
            var domains = new[] { uri.Host, uri.DnsSafeHost, uri.IdnHost, new IdnMapping().GetUnicode(uri.Host) }.Distinct().ToArray();
            foreach (var domain in domains)
            {
                yield return domain;
            }
            foreach (var domain in domains)
            {
                var testDomain = domain;

                if (testDomain.StartsWith("www."))
                {
                    testDomain = domain.Substring("www.".Length);
                    yield return testDomain;
                }
                else
                {
                    yield return $"www.{testDomain}";
                }

                foreach (var wildcardDomain in GetWildcardDomains(testDomain))
                {
                    yield return wildcardDomain;
                }
            }
        }

        private static IEnumerable<string> GetWildcardDomains(string domain)
        {
            var wildcardDomains = new List<string>();

            // Recursion stops once only one dot remains, so "a.b.c" gives "*.a.b.c" and "*.b.c"
            // but never "*.c"; a name with no dot gives only its own wildcard.
            var dot = domain.IndexOf(".", StringComparison.InvariantCulture);
            var lastDot = domain.LastIndexOf(".", StringComparison.InvariantCulture);

            wildcardDomains.Add($"*.{domain}");

            if (dot != lastDot)
            {
                var parentDomain = domain.Substring(dot + 1);
                wildcardDomains.AddRange(GetWildcardDomains(parentDomain));
            }

            return wildcardDomains;
        }

        #endregion
    }
}
