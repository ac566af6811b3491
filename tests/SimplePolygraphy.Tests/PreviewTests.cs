/*
 * Checks the preview job against a template made for it and against stored states, reading the
 * rendered PNGs back pixel by pixel. The constructor puts a renamed copy of template.psd under
 * designs/preview.psd, and Definition refers to it by name in a one-surface product definition.
 * WithImageServer serves a picture on a free loopback port for items that load an image by URL,
 * and stops once its action ends. The second test covers a state made by the hi-res job and the
 * error answers for an unknown state, an image that can't be downloaded, a bad barcode and a
 * request without products.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using static SimplePolygraphy.Tests.RenderingCalls;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class PreviewTests
    {
        private readonly Site _site;

        public PreviewTests(Site site)
        {
            _site = site;
            // template.psd (120x80 pt) with a QR barcode placeholder "Code1" and the slogan bound to the theme colour "c1"
            PutTemplate(site, "designs", "preview.psd", "template.psd", psd =>
                RenameLayer(RenameLayer(psd, "Stamp <FG><VNP>", "Code1 <BPH><FG>"), "Slogan <MAMH_f>", "S<THMB_text:c1>"));
        }

        private static object Definition(string design) => new { surfaces = new[] { new { printAreas = new[] { new { designFile = design } } } } };

        /// <summary>Serves a blue PNG at http://127.0.0.1:port/blue.png while the action runs.</summary>
        private static void WithImageServer(Action<string> action)
        {
            // A listener on port 0 finds a free port and is then stopped so that HttpListener can
            // take it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint) socket.LocalEndpoint).Port;
            socket.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    using (var image = new Bitmap(8, 8))
                    using (var g = Graphics.FromImage(image))
                    using (var body = new MemoryStream())
                    {
                        g.Clear(Color.Blue);
                        image.Save(body, ImageFormat.Png);
                        // Any path but /blue.png gets 404 and no body, though the PNG is drawn
                        // either way.
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/blue.png" ? 200 : 404;
                        context.Response.OutputStream.Write(body.ToArray(), 0, context.Request.Url.AbsolutePath == "/blue.png" ? (int) body.Length : 0);
                        context.Response.Close();
                    }
                }
            });
            try
            {
                action($"http://127.0.0.1:{port}/");
            }
            finally
            {
                // Closing the listener ends the serving loop, since GetContext can no longer wait
                // for requests.
                listener.Close();
            }
        }

        [Fact]
        public void PreviewAppliesItemsDataAndThemeAtTheAskedSize()
        {
            WithImageServer(server =>
            {
                var urls = PostJson(_site, "api/Preview/GeneratePreview", new
                {
                    productDefinitions = new[] { Definition("preview") },
                    itemsData = new
                    {
                        Name = new { text = "Bob" },
                        Picture = new { image = server + "blue.png" },
                        Code1 = new { barcodeData = new { url = "https://example.com/" } }
                    },
                    productTheme = new { c1 = "#FF0000" },
                    previewOptions = new { width = 240, height = 240 }
                });

                using (var proof = Image(Download(_site, (string) urls[0][0][0])))
                {
                    // The 120x80 pt template fitted into 240x240 gives 240x160, two pixels a
                    // point.
                    Assert.Equal(new Size(240, 160), proof.Size);
                    // 2 px a point: the served image fills the placeholder (5,5)-(55,45), the QR code (105,65)-(115,75) is drawn,
                    // the slogan (65,50)-(115,70) takes the theme's colour.
                    var picture = proof.GetPixel(60, 50);
                    Assert.True(picture.B > 200 && picture.R < 60, picture.ToString());
                    // Counts the matching pixels in the half-open box [x0,x1) by [y0,y1).
                    int Count(int x0, int y0, int x1, int y1, Func<Color, bool> match) =>
                        Enumerable.Range(x0, x1 - x0).Sum(x => Enumerable.Range(y0, y1 - y0).Count(y => match(proof.GetPixel(x, y))));
                    // The 20x20 px QR box holds 400 pixels; between 40 and 300 dark ones means a
                    // pattern, neither blank nor solid.
                    Assert.InRange(Count(210, 130, 230, 150, c => c.GetBrightness() < 0.3f), 40, 300);
                    // Red pixels in the slogan's box show that the theme colour c1 was used.
                    Assert.True(Count(130, 100, 230, 140, c => c.R > 180 && c.G < 80) > 30);
                }
            });
        }

        [Fact]
        public void PreviewOfAStoredStateAndItsErrors()
        {
            // The hi-res job stores a state and answers with its id, which a preview can then take
            // in place of a definition.
            var stateId = (string) PostJson(_site, "api/HiRes/GenerateHiRes", new { productDefinitions = new[] { Definition("preview") } })[0]["StateId"];
            var urls = PostJson(_site, "api/Preview/GeneratePreview",
                new { productDefinitions = new[] { stateId }, previewOptions = new { width = 60, height = 60, resizeMode = "Fit" } });
            // Fit keeps the 3:2 shape inside 60x60, which gives 60x40.
            Assert.Equal(new Size(60, 40), ImageSize(_site, (string) urls[0][0][0]));

            var unknown = Post(_site, "api/Preview/GeneratePreview", new { productDefinitions = new[] { "no-such-state" }, clientData = new { order = 7 } });
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            // The error body is a JSON array whose first entry holds the message.
            Assert.Equal("The specified state file cannot be found.", (string) Newtonsoft.Json.Linq.JArray.Parse(unknown.Content.ReadAsStringAsync().Result)[0]["message"]);
            // The request's clientData comes back as compact JSON in the X-ClientData header, even
            // on an error.
            Assert.Equal("{\"order\":7}", unknown.Headers.GetValues("X-ClientData").Single());

            WithImageServer(server =>
            {
                var badImage = PostJson(_site, "api/Preview/GeneratePreview", new
                {
                    productDefinitions = new[] { Definition("preview") },
                    itemsData = new { Picture = new { image = server + "missing.png" } }
                }, HttpStatusCode.InternalServerError);
                // A 404 from the image server becomes a 500 whose first error names its type and
                // the item.
                Assert.Equal("download-fail", (string) badImage[0]["errorType"]);
                Assert.Equal("Picture", (string) badImage[0]["itemName"]);
            });

            // EAN-13 needs more digits than "12", so the barcode is refused with its own error
            // type.
            var badBarcode = PostJson(_site, "api/Preview/GeneratePreview", new
            {
                productDefinitions = new[] { Definition("preview") },
                itemsData = new { Code1 = new { barcodeData = new { barcodeFormat = "EAN_13", barcodeValue = "12" } } }
            }, HttpStatusCode.InternalServerError);
            Assert.Equal("bad-barcode-argument", (string) badBarcode[0]["errorType"]);

            // Without product definitions the request is a bad request.
            Assert.Equal(HttpStatusCode.BadRequest, Post(_site, "api/Preview/GeneratePreview", new { previewOptions = new { width = 10 } }).StatusCode);
        }
    }
}
