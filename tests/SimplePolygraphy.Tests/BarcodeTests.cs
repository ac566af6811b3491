/*
 * Tests the barcode API on the shared site. The create actions render QR codes and linear barcodes
 * into the file cache and return metadata; Decode reads the cached image back with ZXing to check
 * the encoded content. Validate checks content against the format's rules, and a create request
 * without a format gets a bad request. Create and Validate unwrap the JSON string the actions
 * return before parsing it.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZXing;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class BarcodeTests
    {
        private readonly Site _site;

        public BarcodeTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void QrCodesAndLinearBarcodesAreMadeIntoTheFileCache()
        {
            var card = Create("CreateForVCard?dpi=72&size=200",
                "{FirstName:'Ann',LastName:'Lee',Email:'ann@example.com',BarcodeFormat:'QR_CODE',BarcodeSubType:'VCard'}");
            Assert.Equal("QR code", (string) card["name"]);
            // At 72 dpi one point is one pixel, so size 200 gives 200 pixels.
            Assert.Equal(200, (int) card["size"]["width"]);
            var vCard = Decode(card);
            Assert.StartsWith("BEGIN:VCARD", vCard);
            Assert.Contains("N:Lee;Ann", vCard);
            Assert.Contains("ann@example.com", vCard);
            Assert.Equal("http://example.com/", Decode(Create("CreateForUrl?dpi=72&size=200",
                "{Url:'http://example.com/',BarcodeFormat:'QR_CODE',BarcodeSubType:'Url'}")));
            var phone = Create("CreateForPhone?dpi=144&size=100", "{Phone:'+15550100',BarcodeFormat:'QR_CODE',BarcodeSubType:'Phone'}");
            Assert.Equal(200, (int) phone["size"]["height"]); // 100 pt at 144 dpi
            Assert.Equal("+15550100", Decode(phone));

            var ean = Create("CreateForLinearBarcode?dpi=150&size=480", "{BarcodeValue:'5901234123457',BarcodeFormat:'EAN_13'}");
            Assert.Equal("Barcode", (string) ean["name"]);
            // 480 pt at 150 dpi is 480 × 150 / 72 = 1000 pixels wide.
            Assert.Equal(1000, (int) ean["size"]["width"]);
            Assert.Equal(400, (int) ean["size"]["height"]);
            Assert.Equal("5901234123457", Decode(ean));
            // Without content: a sample with the stub text drawn over it.
            var one = Create("CreateForLinearBarcode?dpi=72&size=300&stubText=One&stubPostScriptName=DejaVuSans", "{BarcodeFormat:'EAN_13'}");
            var two = Create("CreateForLinearBarcode?dpi=72&size=300&stubText=Two&stubPostScriptName=DejaVuSans", "{BarcodeFormat:'EAN_13'}");
            // Only the stub text differs between the two calls, so differing cached bytes show
            // that the text is drawn into the image.
            Assert.NotEqual(File.ReadAllBytes(CachePath(one)), File.ReadAllBytes(CachePath(two)));
        }

        [Fact]
        public void ContentThatTheFormatCannotHoldIsRefused()
        {
            var bad = Validate("{BarcodeValue:'12AB',BarcodeFormat:'EAN_13'}");
            Assert.True((bool) bad["error"]);
            // "12AB" has letters and only four characters, so the EAN-13 check fails and its
            // message names the digit count.
            Assert.Contains("13 digits", (string) bad["errorMessage"]);
            Assert.False((bool) Validate("{BarcodeValue:'5901234123457',BarcodeFormat:'EAN_13'}")["error"]);

            // Sent through Send directly because Create asserts a 200 status. The reason phrase
            // names the missing parameter.
            var noFormat = _site.Send(HttpMethod.Post, "api/Barcode/CreateForLinearBarcode?dpi=72&size=300", Site.JsonBody("{BarcodeValue:'5901234123457'}"));
            Assert.Equal(HttpStatusCode.BadRequest, noFormat.StatusCode);
            Assert.Equal("Parameter: \"bar code format\"", noFormat.ReasonPhrase);
        }

        private JObject Create(string action, string barcode)
        {
            var response = _site.Send(HttpMethod.Post, "api/Barcode/" + action, Site.JsonBody(barcode));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The actions return their JSON as a string.
            return JObject.Parse(JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result));
        }

        private JObject Validate(string barcode)
        {
            return JObject.Parse(JsonConvert.DeserializeObject<string>(
                _site.Send(HttpMethod.Post, "api/Barcode/ValidateBarcodeContent", Site.JsonBody(barcode)).Content.ReadAsStringAsync().Result));
        }

        private string CachePath(JObject metadata)
        {
            // storageId is the file's name inside App_Data/FileCache.
            return Path.Combine(_site.SiteFolder, "App_Data/FileCache", (string) metadata["storageId"]);
        }

        private string Decode(JObject metadata)
        {
            using (var image = new Bitmap(CachePath(metadata)))
                return new BarcodeReader { Options = { TryHarder = true } }.Decode(image)?.Text;
        }
    }
}
