/*
 * Drives the site's image endpoints over HTTP through the shared Site fixture. Post sends a JSON
 * body and parses the reply. ItemOf uploads image bytes as a form and returns the item the site
 * builds, and later calls use that item's source id. The user-image test first needs a stored
 * state: EditorInit gives one, the uploaded item is put into it as a user image, and
 * FinishProductDesign saves it. Only then is the zip of user images listed and replaced.
 */
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimplePolygraphy.Tests
{
    /// <summary>User images in saved states, source images, the image editor and colour conversion, called over HTTP.</summary>
    [Collection("Site")]
    public class ImageTests
    {
        private readonly Site _site;

        public ImageTests(Site site)
        {
            _site = site;
        }

        private JToken Post(string url, JToken body) =>
            _site.Send(HttpMethod.Post, url, Site.JsonBody(body?.ToString() ?? "")).Json();

        private JToken ItemOf(byte[] image) =>
            _site.Send(HttpMethod.Post, "api/GetItemFromFileApi/GetItemFromFile", TestFiles.Form(("img.png", image))).Json();

        /// <summary>The names of the images in the zip of the state's user images.</summary>
        private string[] ZippedImages(string user, string state)
        {
            var url = (string) Post("api/UserImages/Create", new JArray(new JObject { ["UserId"] = user, ["StateId"] = state }));
            // Create answers with a URL as a JSON string, and only the entry names of the zip
            // behind that URL are kept.
            using (var zip = new ZipArchive(new MemoryStream(_site.Client.GetByteArrayAsync(url).Result)))
                return zip.Entries.Select(entry => entry.Name).ToArray();
        }

        [Fact]
        public void UserImagesOfStatesAreZippedAndReplacedFromAZipOrAnImage()
        {
            var user = TestFiles.NewUser();
            var png = TestFiles.Image(ImageFormat.Png);
            var jpeg = TestFiles.Image(ImageFormat.Jpeg);
            // A new user and a one-surface 200x100 product give the state; Json.NET reads this
            // single-quoted JSON with unquoted keys.
            var state = Post("api/EditorInit", JObject.Parse($"{{userId:'{user}',productDefinition:{{surfaces:[{{width:200,height:100}}]}}}}"))["state"];
            var item = ItemOf(png);
            // The flag makes the item a user image, which the zip then lists; the item goes into
            // the second container of the first print area.
            item["isUserImage"] = true;
            ((JArray) state["Product"]["surfaces"][0]["printAreas"][0]["containers"][1]["items"]).Add(item);
            var stateId = (string) Post("api/Rendering/FinishProductDesign", new JObject { ["userId"] = user, ["state"] = state })["stateId"];
            var pngId = (string) item["source"]["id"];
            var jpegId = (string) ItemOf(jpeg)["source"]["id"];

            // Entries are named user_state_imageId.
            Assert.Equal(new[] { $"{user}_{stateId}_{pngId}" }, ZippedImages(user, stateId));

            var zipped = new MemoryStream();
            // The archive leaves the stream open and is disposed before ToArray, so its directory
            // is in the uploaded bytes. Its one entry takes the PNG's name but holds JPEG bytes.
            using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry($"{user}_{stateId}_{pngId}").Open())
                entry.Write(jpeg, 0, jpeg.Length);
            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Post, "api/UserImages/Upload", TestFiles.Form(("images.zip", zipped.ToArray()))).StatusCode);
            // The new image keeps the extension of the one it replaces.
            var replaced = Path.GetFileNameWithoutExtension(jpegId) + ".png";
            Assert.Equal(new[] { $"{user}_{stateId}_{replaced}" }, ZippedImages(user, stateId));

            // A single image named as the zip lists it replaces that entry again, and the listing
            // then shows the first name once more.
            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Post, "api/UserImages/Upload",
                TestFiles.Form(($"{user}_{stateId}_{replaced}", png))).StatusCode);
            Assert.Equal(new[] { $"{user}_{stateId}_{pngId}" }, ZippedImages(user, stateId));
        }

        [Fact]
        public void SourceImagesAreSavedAndOverwrittenOnlyWhenAsked()
        {
            var name = TestFiles.NewUser() + ".png";
            var path = Path.Combine(_site.SiteFolder, "SourceImages", name);
            var png = TestFiles.Image(ImageFormat.Png);
            var jpeg = TestFiles.Image(ImageFormat.Jpeg);
            // Every upload uses one name, and a new user id keeps it apart from other tests'
            // files.
            HttpStatusCode Upload(string query, byte[] bytes) =>
                _site.Send(HttpMethod.Post, "api/SourceImages/Upload" + query, TestFiles.Form((name, bytes))).StatusCode;

            Assert.Equal(HttpStatusCode.OK, Upload("", png));
            Assert.Equal(png, File.ReadAllBytes(path));
            // Without the flag a taken name is refused, and the stored bytes stay as they were.
            Assert.Equal(HttpStatusCode.BadRequest, Upload("", jpeg));
            Assert.Equal(png, File.ReadAllBytes(path));
            Assert.Equal(HttpStatusCode.OK, Upload("?overwriteExistingFiles=true", jpeg));
            Assert.Equal(jpeg, File.ReadAllBytes(path));
        }

        [Fact]
        public void TheImageEditorPreviewsAndProcessesEffects()
        {
            var id = (string) ItemOf(TestFiles.Image(ImageFormat.Png))["source"]["id"];
            const string crop = "{effects:[{type:'crop',x:50,y:0,width:40,height:80}]}";
            const string erase = "{effects:[{type:'autoErase',points:[{x:10,y:10,tolerance:10,pointColor:'rgb(255,0,0)'}]}]}";
            HttpResponseMessage Preview(string imageId, int size, string data) => _site.Send(HttpMethod.Get,
                $"api/ImageEditor/GetPreview?id={imageId}&width={size}&height={size}&data={WebUtility.UrlEncode(data)}", apiKey: null);

            // Previews fit the image into the square and keep its 3:2 shape: 60 gives 60x40 and
            // 120 gives 120x80. Cropping to 40x80 and fitting into 60 scales by 0.75, giving
            // 30x60.
            Assert.Equal("60x40 red blue", Preview(id, 60, "").Describe());
            Assert.Equal("30x60 red blue", Preview(id, 60, crop).Describe());
            // Auto-erase from (10,10) with red as the point colour turns the red part clear.
            Assert.Equal("120x80 clear blue", Preview(id, 120, erase).Describe());
            // An unknown id is not found, and a zero size is a bad request.
            Assert.Equal(HttpStatusCode.NotFound, Preview("none.png", 60, "").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Preview(id, 0, "").StatusCode);

            var contrast = _site.Send(HttpMethod.Get, $"api/ImageEditor/GetContrastPixelColor?id={id}&data={WebUtility.UrlEncode(erase)}", apiKey: null).Json();
            Assert.Equal("rgba(0,255,255,1)", (string) contrast["color"]);

            // ProcessImage stores the cropped image under a new id, 40 wide, and its preview at
            // 100 is 40x80.
            var processed = Post($"api/ImageEditor/ProcessImage?id={id}", JObject.Parse(crop));
            Assert.Equal(40, (int) processed["sizes"]["width"]);
            Assert.Equal("40x80 red blue", Preview((string) processed["id"], 100, "").Describe());
        }

        [Fact]
        public void ColoursAreConvertedBetweenCmykAndRgb()
        {
            // The five-number cmyk colour converts to opaque red, and the reverse answer carries
            // the rgba form inside the cmyk one. A cmyk colour sent to RgbToCmyk is a bad request.
            Assert.Equal("rgba(255,0,0,1)", (string) Post("api/ColorConvertor/CmykToRgb?color=cmyk(0,1,1,0,1)&id=a", null)["color"]);
            Assert.Equal("cmyk(0,1,1,0,1,rgba(255,0,0,1))", (string) Post("api/ColorConvertor/RgbToCmyk?color=rgb(255,0,0)&id=b", null)["color"]);
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(HttpMethod.Post, "api/ColorConvertor/RgbToCmyk?color=cmyk(0,1,1,0,1)&id=b").StatusCode);
        }
    }
}
