/*
 * Checks the licence check in two settings. Outside a web request it passes; in a request that
 * carries a referrer it throws LicenseException with a fixed message. RequestWithReferrer builds a
 * minimal worker request with a given referrer. The static HttpContext.Current is cleared
 * afterwards so it does not reach other tests.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Aurigma.GraphicsMill.Licensing;
using Xunit;

namespace Licensing.Tests
{
    public class LicenseCheckTests
    {
        [Fact]
        public void CheckPassesOutsideWebRequest()
        {
            HttpContext.Current = null;

            CustomersCanvas.Licensing.License.Check();
        }

        [Fact]
        public void CheckRefusesWebRequestWithReferrer()
        {
            HttpContext.Current = new HttpContext(new RequestWithReferrer("http://www.example.com/editor"));
            try
            {
                var ex = Assert.Throws<LicenseException>(() => CustomersCanvas.Licensing.License.Check());
                Assert.Equal("Invalid license key.", ex.Message);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        private sealed class RequestWithReferrer : SimpleWorkerRequest
        {
            private readonly string _referrer;

            public RequestWithReferrer(string referrer)
                : base("/", Path.GetTempPath(), "default.aspx", "", new StringWriter())
            {
                _referrer = referrer;
            }

            /// <summary>
            /// Only the Referer header is replaced, and every other known header comes from the
            /// base request.
            /// </summary>
            public override string GetKnownRequestHeader(int index) =>
                index == HeaderReferer ? _referrer : base.GetKnownRequestHeader(index);
        }
    }
}
