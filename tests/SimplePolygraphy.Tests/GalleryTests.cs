/*
 * Tests the private and public galleries and the file-to-item API over HTTP, and the public
 * category tree directly. Each private-gallery test starts from NewUser, so its gallery is empty
 * and its token belongs to that user alone. Files go up as multipart forms from TestFiles, and
 * answers are checked as JSON or through Describe. Describe's expected strings take the form
 * "width x height" followed by two colour names. Public-gallery tests write files straight into
 * PublicGalleryFolder under the site folder and sleep before listing, because new folders are
 * picked up after a delay. CategoryTreeTests builds a CategoriesManager over a temporary folder
 * and follows its tree through file and folder changes.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code.ImagePicker;
using Xunit;

namespace SimplePolygraphy.Tests
{
    /// <summary>The users' private galleries, the public gallery and items made from files, called over HTTP.</summary>
    [Collection("Site")]
    public class GalleryTests
    {
        /// <summary>
        /// These are the colour names expected in Describe results for the test image. Their order
        /// swaps when the image is turned by 180 degrees.
        /// </summary>
        private const string Red = "red", Blue = "blue";
        private readonly Site _site;

        public GalleryTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// The gallery prefix ends in "/" so calls can append "Files" or "Folders". The token is
        /// issued for that same user.
        /// </summary>
        private (string Gallery, string Token) NewUser()
        {
            var user = TestFiles.NewUser();
            return ($"api/Gallery/Private/{user}/", _site.Token(user));
        }

        [Fact]
        public void UploadsKeepOrReplaceNamesAndListEachPdfPage()
        {
            var (gallery, token) = NewUser();
            var png = TestFiles.Image(ImageFormat.Png);
            // Five files go up in one form, but the two-page PDF yields one item per page, so six
            // items come back.
            var uploaded = _site.Send(HttpMethod.Post, gallery + "Files", TestFiles.Form(("img.png", png),
                ("img.jpg", TestFiles.Image(ImageFormat.Jpeg)), ("img.svg", Encoding.UTF8.GetBytes(TestFiles.Svg)),
                ("doc.pdf", TestFiles.Pdf()), ("design.psd", _site.Psd())), token: token, apiKey: null).Json()["Items"];

            Assert.Equal(new[] { "img.png", "img.jpg", "img.svg", "doc.pdf", "doc.pdf", "design.psd" }, uploaded.Names());
            // Each item's size is checked in upload order. The PDF's two pages are 200x100 and
            // 100x300.
            Assert.Equal(new[] { "120x80", "120x80", "100x50", "200x100", "100x300", "240x160" },
                uploaded.Select(item => $"{item["Width"]}x{item["Height"]}"));
            // The SVG and both PDF pages count as vector; the raster images and the PSD do not.
            Assert.Equal(new[] { false, false, true, true, true, false }, uploaded.Select(item => (bool) item["IsVector"]));
            // The second PDF page's preview URL carries pageIndex=1, so page indexes start at 0.
            Assert.EndsWith("/doc.pdf?pageIndex=1", (string) uploaded[4]["PreviewUrl"]);

            // Uploading an existing name without overwrite stores the file under "img (1).png".
            Assert.Equal("img (1).png", _site.Send(HttpMethod.Post, gallery + "Files", TestFiles.Form(("img.png", png)), token: token, apiKey: null)
                .Json()["Items"][0]["Name"]);
            // With overwriteExistingFiles the name is kept and the contents are replaced by the
            // JPEG. The next request reads it back under the .png name at the same 120x80.
            Assert.Equal("img.png", _site.Send(HttpMethod.Post, gallery + "Files?overwriteExistingFiles=true",
                TestFiles.Form(("img.png", TestFiles.Image(ImageFormat.Jpeg))), token: token, apiKey: null).Json()["Items"][0]["Name"]);
            Assert.Equal("120x80 red blue", _site.Send(HttpMethod.Get, gallery + "Files/img.png", token: token, apiKey: null).Describe());
        }

        [Fact]
        public void FilesAreListedByPageExtensionAndDay()
        {
            var (gallery, token) = NewUser();
            var png = TestFiles.Image(ImageFormat.Png);
            _site.Send(HttpMethod.Post, gallery + "Files", TestFiles.Form(("c.png", png), ("a.png", png), ("b.svg",
                Encoding.UTF8.GetBytes(TestFiles.Svg))), token: token, apiKey: null);

            // Items are listed in name order (a.png, b.svg, c.png) and pages start at 0. So page 1
            // of size 2 holds only c.png, and NextPage is -1 because nothing follows.
            var page = _site.Send(HttpMethod.Get, gallery + "Files?pageSize=2&page=1", token: token, apiKey: null).Json();
            Assert.Equal(new[] { "c.png" }, page["Items"].Names());
            Assert.Equal(-1, (int) page["NextPage"]);
            // The extension filter drops b.svg and leaves the two PNGs in name order.
            Assert.Equal(new[] { "a.png", "c.png" }, _site.Send(HttpMethod.Get, gallery + "Files?allowedExtensions=png", token: token, apiKey: null)
                .Json()["Items"].Names());

            // All three uploads fall into a single day category, which lists the same three files.
            var day = _site.Send(HttpMethod.Get, gallery + "Categories", token: token, apiKey: null).Json().Single();
            Assert.Equal(3, (int) day["FileCount"]);
            Assert.Equal(3, _site.Send(HttpMethod.Get, gallery + $"Files?categoryId={day["Id"]}", token: token, apiKey: null).Json()["Items"].Count());
        }

        [Fact]
        public void FilesComeAsTheyAreCroppedRotatedResizedOrPreviewed()
        {
            var (gallery, token) = NewUser();
            var png = TestFiles.Image(ImageFormat.Png);
            var items = _site.Send(HttpMethod.Post, gallery + "Files", TestFiles.Form(("img.png", png), ("doc.pdf", TestFiles.Pdf()),
                ("design.psd", _site.Psd())), token: token, apiKey: null).Json()["Items"];
            HttpResponseMessage Get(string query) => _site.Send(HttpMethod.Get, gallery + "Files/" + query, token: token, apiKey: null);
            // All crop and rotate fields set to zero return the stored file byte for byte.
            const string whole = "x=0&y=0&originalWidth=0&originalHeight=0&width=0&height=0&angle=0";

            Assert.Equal(png, Get("img.png?" + whole).Content.ReadAsByteArrayAsync().Result);
            // A 40x40 region from (40,10) is cut out and scaled to the requested 20x20.
            Assert.Equal($"20x20 {Red} {Blue}", Get("img.png?x=40&y=10&originalWidth=40&originalHeight=40&width=20&height=20&angle=0").Describe());
            Assert.Equal($"120x80 {Blue} {Red}", Get("img.png?x=0&y=0&originalWidth=120&originalHeight=80&width=0&height=0&angle=180").Describe());
            // A 90-degree turn of an 80x120 region gives 80x120; only the size is checked.
            Assert.Equal("80x120", Get("img.png?x=20&y=-20&originalWidth=80&originalHeight=120&width=0&height=0&angle=90").Describe().Split(' ')[0]);

            // The image is fitted inside the box with its aspect ratio kept: 120x80 into 50x50
            // gives 50x33. In the same way the PDF's 100x300 page becomes 33x100 and the 240x160
            // PSD becomes 100x67.
            Assert.Equal($"50x33 {Red} {Blue}", Get("img.png?width=50&height=50").Describe());
            Assert.StartsWith("33x100", Get("doc.pdf?pageIndex=1&width=100&height=100").Describe());
            Assert.StartsWith("100x67", Get("design.psd?width=100&height=100").Describe());

            // Gallery previews are fetched by StorageId without a user token. The PNG fitted into
            // 60x60 becomes 60x40.
            var preview = $"api/GalleryDialog/GetGalleryPreview/{items[0]["StorageId"]}?width=60&height=60";
            Assert.Equal($"60x40 {Red} {Blue}", _site.Send(HttpMethod.Get, preview, apiKey: null).Describe());
            // items[1] is the PDF's first item, but pageIndex=1 picks its 100x300 page, which fits
            // 60x60 as 20x60.
            Assert.StartsWith("20x60", _site.Send(HttpMethod.Get, $"api/GalleryDialog/GetGalleryPreview/{items[1]["StorageId"]}?width=60&height=60&pageIndex=1", apiKey: null).Describe());
        }

        [Fact]
        public void FilesAreRenamedMovedAndDeleted()
        {
            var (gallery, token) = NewUser();
            var png = TestFiles.Image(ImageFormat.Png);
            _site.Send(HttpMethod.Post, gallery + "Files", TestFiles.Form(("a.png", png), ("b.png", png)), token: token, apiKey: null);
            // Call returns only the status code of a gallery request made with this user's token.
            HttpStatusCode Call(HttpMethod method, string url) => _site.Send(method, gallery + url, token: token, apiKey: null).StatusCode;

            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Put, "Files/a.png?name=c.png"));
            // Renaming onto an existing name is a 409 unless overwrite is set. After the overwrite
            // only one file, c.png, is left.
            Assert.Equal(HttpStatusCode.Conflict, Call(HttpMethod.Put, "Files/b.png?name=c.png"));
            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Put, "Files/b.png?name=c.png&overwrite=true"));
            // A path alone moves the file into the pics folder, which leaves the root listing
            // empty.
            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Put, "Files/c.png?path=pics"));
            Assert.Empty(_site.Send(HttpMethod.Get, gallery + "Files", token: token, apiKey: null).Json()["Items"]);
            Assert.Equal(new[] { "c.png" }, _site.Send(HttpMethod.Get, gallery + "Files?path=pics", token: token, apiKey: null).Json()["Items"].Names());
            // A new name alone keeps the file in its folder.
            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Put, "Files/pics/c.png?name=d.png"));
            Assert.Equal(new[] { "d.png" }, _site.Send(HttpMethod.Get, gallery + "Files?path=pics", token: token, apiKey: null).Json()["Items"].Names());

            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Delete, "Files/pics/d.png"));
            // The second delete finds nothing and gives 404.
            Assert.Equal(HttpStatusCode.NotFound, Call(HttpMethod.Delete, "Files/pics/d.png"));
        }

        [Fact]
        public void FilesUploadedIntoAFolderAreListedThereWithUrlsThatReachThem()
        {
            var (gallery, token) = NewUser();
            // The folder is created first and the upload names it through path, so the listing
            // under path=trip holds the file.
            _site.Send(HttpMethod.Post, gallery + "Folders?name=trip", token: token, apiKey: null);
            _site.Send(HttpMethod.Post, gallery + "Files?path=trip", TestFiles.Form(("img.png", TestFiles.Image(ImageFormat.Png))), token: token, apiKey: null);

            var item = _site.Send(HttpMethod.Get, gallery + "Files?path=trip", token: token, apiKey: null).Json()["Items"].Single();
            Assert.Equal("img.png", (string) item["Name"]);
            // The PreviewUrl from the listing reaches the image when called with the same token.
            Assert.Equal($"120x80 {Red} {Blue}", _site.Send(HttpMethod.Get, (string) item["PreviewUrl"], token: token, apiKey: null).Describe());
        }

        [Fact]
        public void FoldersAreCreatedListedRenamedAndDeleted()
        {
            var (gallery, token) = NewUser();
            HttpStatusCode Call(HttpMethod method, string url) => _site.Send(method, gallery + url, token: token, apiKey: null).StatusCode;
            // Lists the names of folders at the root, or at the path given in the query.
            string[] Folders(string query = "") =>
                _site.Send(HttpMethod.Get, gallery + "Folders" + query, token: token, apiKey: null).Json()["Folders"].Names();

            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Post, "Folders?name=pics"));
            // A folder is created inside pics through path, and it is listed only under that path.
            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Post, "Folders?name=sub&path=pics"));
            // A folder name that already exists at that level gives 409.
            Assert.Equal(HttpStatusCode.Conflict, Call(HttpMethod.Post, "Folders?name=pics"));
            Assert.Equal(new[] { "pics" }, Folders());
            Assert.Equal(new[] { "sub" }, Folders("?path=pics"));

            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Put, "Folders/pics?name=photos"));
            Assert.Equal(new[] { "photos" }, Folders());
            Assert.Equal(HttpStatusCode.OK, Call(HttpMethod.Delete, "Folders/photos"));
            Assert.Empty(Folders());
        }

        [Fact]
        public void ForeignExpiredOrMissingTokensOutsidePathsAndOversizedPreviewsAreRefused()
        {
            var (gallery, token) = NewUser();
            var (other, _) = NewUser();
            _site.Send(HttpMethod.Post, gallery + "Files", TestFiles.Form(("a.png", TestFiles.Image(ImageFormat.Png))), token: token, apiKey: null);
            // The 2.5-second sleep runs before any request, so this token has expired by the time
            // it is used.
            var expired = _site.Token(TestFiles.NewUser(), 1);
            Thread.Sleep(2500);

            // A valid token for one user is refused on another user's gallery.
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Get, other + "Folders", token: token, apiKey: null).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Get, gallery + "Folders", apiKey: null).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Get, gallery + "Folders", token: Guid.NewGuid().ToString(), apiKey: null).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Get, gallery + "Folders", token: expired, apiKey: null).StatusCode);
            // Send with its default apiKey argument reaches the gallery without any user token.
            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Get, gallery + "Folders").StatusCode);

            // Names or paths that climb with ..\ are refused: a new folder's name and a move
            // target give 400, and a listing path gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(HttpMethod.Post, gallery + @"Folders?name=..\..\x", token: token, apiKey: null).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(HttpMethod.Get, gallery + @"Folders?path=..\..", token: token, apiKey: null).StatusCode);
            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Post, gallery + "Folders?name=pics", token: token, apiKey: null).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(HttpMethod.Put, gallery + @"Folders/pics?path=..\..", token: token, apiKey: null).StatusCode);

            // A requested width of 501 is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(HttpMethod.Get, gallery + "Files/a.png?width=501&height=50", token: token, apiKey: null).StatusCode);
            // A missing file asked for with crop fields gives 400 rather than 404.
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(HttpMethod.Get, gallery + "Files/none.png?x=0&y=0&originalWidth=0&originalHeight=0&width=0&height=0&angle=0", token: token, apiKey: null).StatusCode);
        }

        [Fact]
        public void ItemsAreMadeFromImagesAndSvgOutlines()
        {
            // Posts one file through Send's default apiKey, with an optional query such as
            // svgAction.
            HttpResponseMessage Item(string query, string name, byte[] bytes) =>
                _site.Send(HttpMethod.Post, "api/GetItemFromFileApi/GetItemFromFile" + query, TestFiles.Form((name, bytes)));

            var image = Item("", "img.png", TestFiles.Image(ImageFormat.Png)).Json();
            // A PNG becomes an ImageItem whose source width is the image's 120.
            Assert.Equal("ImageItem", (string) image["$type"]);
            Assert.Equal(120, (int) image["source"]["width"]);
            // With svgAction=Shape the SVG becomes a shape, and its outline comes back as a path
            // string.
            var shape = Item("?svgAction=Shape", "img.svg", Encoding.UTF8.GetBytes(TestFiles.Svg)).Json();
            Assert.Equal("M 10 5 L 90 5 L 90 45 L 10 45 Z", (string) shape["sourcePath"]);
            // Bytes that are not an image are refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Item("", "bad.png", Encoding.ASCII.GetBytes("not an image")).StatusCode);
        }

        [Fact]
        public void PublicFilesComeAsTheyAreOrTransformed()
        {
            // A fresh unique name keeps this test's public folder apart from other tests' folders.
            var folder = TestFiles.NewUser();
            var png = TestFiles.Image(ImageFormat.Png);
            Directory.CreateDirectory(Path.Combine(_site.SiteFolder, "PublicGalleryFolder", folder));
            File.WriteAllBytes(Path.Combine(_site.SiteFolder, "PublicGalleryFolder", folder, "img.png"), png);
            var file = $"api/Gallery/Public/Files/{folder}/";

            Assert.Equal(png, _site.Send(HttpMethod.Get, file + "img.png", apiKey: null).Content.ReadAsByteArrayAsync().Result);
            // The 30x40 region taken from x=60 of the image scaled to 60x80 shows blue at both
            // sample points.
            Assert.Equal($"30x40 {Blue} {Blue}", _site.Send(HttpMethod.Get, file + "img.png?x=60&originalWidth=60&originalHeight=80&width=30&height=40", apiKey: null).Describe());
            Assert.Equal($"120x80 {Blue} {Red}", _site.Send(HttpMethod.Get, file + "img.png?originalWidth=120&originalHeight=80&angle=180", apiKey: null).Describe());
            // A missing public file gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(HttpMethod.Get, file + "none.png", apiKey: null).StatusCode);
        }

        [Fact]
        public void PublicFilesAreListedByCategoryAndFetchedByTheirUrls()
        {
            var folder = TestFiles.NewUser();
            var png = TestFiles.Image(ImageFormat.Png);
            foreach (var name in new[] { "cats", "dogs" })
            {
                Directory.CreateDirectory(Path.Combine(_site.SiteFolder, "PublicGalleryFolder", folder, name));
                File.WriteAllBytes(Path.Combine(_site.SiteFolder, "PublicGalleryFolder", folder, name, name + ".png"), png);
            }
            // The sleep lets the site pick up the new folders before the category list is
            // requested.
            Thread.Sleep(1500);
            var categories = _site.Send(HttpMethod.Get, "api/Gallery/Public/Categories", apiKey: null).Json();
            JToken Files(string id) => _site.Send(HttpMethod.Get, "api/Gallery/Public/Files?categoryId=" + id, apiKey: null).Json()["Items"];
            // Public categories are named "{folder}/{subfolder}", and each one's files are listed
            // by its Id.
            JToken Category(string name) => Files((string) categories.Single(c => (string) c["Name"] == $"{folder}/{name}")["Id"]);

            var dogs = Category("dogs");
            Assert.Equal(new[] { "cats.png" }, Category("cats").Names());
            Assert.Equal(new[] { "dogs.png" }, dogs.Names());
            Assert.Equal(png, _site.Send(HttpMethod.Get, (string) dogs[0]["OriginalUrl"], apiKey: null).Content.ReadAsByteArrayAsync().Result);
            // An unknown category id gives 404.
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(HttpMethod.Get, "api/Gallery/Public/Files?categoryId=none", apiKey: null).StatusCode);
        }
    }

    /// <summary>The public gallery's category tree, as the program makes it over its folder.</summary>
    public class CategoryTreeTests
    {
        [Fact]
        public void TheTreeFollowsFilesAndFoldersOfTheGalleryFolder()
        {
            // A fresh folder under the temp path, with a "thumb" subfolder that is passed to the
            // manager as its second argument.
            var root = Path.Combine(Path.GetTempPath(), TestFiles.NewUser());
            Directory.CreateDirectory(Path.Combine(root, "thumb"));
            File.WriteAllText(Path.Combine(root, "a.png"), "");
            using (var manager = new CategoriesManager(root, "thumb", new Cache(null)))
            {
                // Sleeps first so the manager has picked up the latest change, then prints each
                // category as "alias:files", for example "new/deep:b.png".
                string Tree()
                {
                    Thread.Sleep(1500);
                    return string.Join(" ", manager.GetCategories().Select(c => c.ParentDirAlias + ":" + string.Join(",", c.Files)));
                }

                Assert.Equal("root:a.png", Tree());
                // Folders with no files do not appear, and files inside "thumb" are left out.
                Directory.CreateDirectory(Path.Combine(root, "new", "deep"));
                File.WriteAllText(Path.Combine(root, "thumb", "t.png"), "");
                Assert.Equal("root:a.png", Tree());
                File.WriteAllText(Path.Combine(root, "new", "deep", "b.png"), "");
                // A file deep in the tree shows up under its joined path "new/deep".
                Assert.Equal("root:a.png new/deep:b.png", Tree());
                File.Move(Path.Combine(root, "new", "deep", "b.png"), Path.Combine(root, "new", "deep", "c.png"));
                Assert.Equal("root:a.png new/deep:c.png", Tree());
                Directory.Move(Path.Combine(root, "new"), Path.Combine(root, "old"));
                Assert.Equal("root:a.png old/deep:c.png", Tree());
                File.Delete(Path.Combine(root, "old", "deep", "c.png"));
                // Once its last file is deleted, the folder drops out of the tree.
                Assert.Equal("root:a.png", Tree());

                // A sibling whose name begins with a deleted or renamed folder's name keeps its place.
                Directory.CreateDirectory(Path.Combine(root, "older"));
                Assert.Equal("root:a.png", Tree());
                File.WriteAllText(Path.Combine(root, "older", "d.png"), "");
                Directory.Delete(Path.Combine(root, "old"), true);
                Assert.Equal("root:a.png older:d.png", Tree());
                Directory.CreateDirectory(Path.Combine(root, "old"));
                Assert.Equal("root:a.png older:d.png", Tree());
                File.WriteAllText(Path.Combine(root, "old", "e.png"), "");
                Assert.Equal("root:a.png older:d.png old:e.png", Tree());
                Directory.Move(Path.Combine(root, "old"), Path.Combine(root, "new"));
                Assert.Equal("root:a.png older:d.png new:e.png", Tree());
            }
            // The temp folder is removed only after the manager is disposed.
            Directory.Delete(root, true);
        }
    }
}
