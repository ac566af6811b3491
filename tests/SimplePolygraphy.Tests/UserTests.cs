/*
 * Tests the MergeUsers call, which folds one user's states and images into another user and
 * removes the source user. Files are written and read directly in the site's UserDataFolder. The
 * tests check that name clashes keep both items, that gallery subfolders move with their files,
 * and that blank ids are refused with a message.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class UserTests
    {
        private readonly Site _site;

        public UserTests(Site site)
        {
            _site = site;
        }

        private HttpResponseMessage Merge(string source, string destination, string apiKey = Site.ApiKey) =>
            _site.Send(HttpMethod.Post, "api/User/MergeUsers",
                Site.JsonBody($"{{\"source\":\"{source}\",\"destination\":\"{destination}\"}}"), apiKey);

        /// <summary>
        /// A user's images live at UserDataFolder/&lt;userId&gt;/images under the site folder.
        /// </summary>
        private string Images(string userId) => Path.Combine(_site.SiteFolder, "UserDataFolder", userId, "images");

        [Fact]
        public void MergeMovesStatesAndImagesAndRemovesTheSourceUser()
        {
            var source = StateTests.NewId();
            var destination = StateTests.NewId();
            StateTests.Save(_site, source, "s1", "from source");
            StateTests.Save(_site, source, "s2", "from source");
            // Both users save a state named s2, so the merge has to settle the clash.
            StateTests.Save(_site, destination, "s2", "from destination");
            Directory.CreateDirectory(Images(source));
            Directory.CreateDirectory(Images(destination));
            // Both users also get an image with the same file name, photo.png.
            File.WriteAllText(Path.Combine(Images(source), "photo.png"), "source");
            File.WriteAllText(Path.Combine(Images(destination), "photo.png"), "destination");

            Assert.Equal(HttpStatusCode.Forbidden, Merge(source, destination, null).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Merge(source, destination).StatusCode);

            // After the merge, the source user's whole folder is gone.
            Assert.False(Directory.Exists(Path.Combine(_site.SiteFolder, "UserDataFolder", source)));
            Assert.Equal("\"from source\"", _site.Client.GetStringAsync($"api/users/{destination}/states/s1/tags").Result);
            // A clashing state name is made unique too: both states stay.
            Assert.Equal("\"from destination\"", _site.Client.GetStringAsync($"api/users/{destination}/states/s2/tags").Result);
            // The source's clashing state is renamed to "s2 (1)"; the %20 in the URL is the space.
            Assert.Equal("\"from source\"", _site.Client.GetStringAsync($"api/users/{destination}/states/s2%20(1)/tags").Result);
            // The clashing image name is made unique: both images stay.
            var images = Directory.GetFiles(Images(destination)).Select(File.ReadAllText).OrderBy(t => t);
            // The contents are sorted, so the check does not depend on which renamed file name the
            // merge chose.
            Assert.Equal(new[] { "destination", "source" }, images);
        }

        [Fact]
        public void MergeMovesGalleryFoldersWithTheirImages()
        {
            var source = StateTests.NewId();
            var destination = StateTests.NewId();
            foreach (var user in new[] { source, destination })
            {
                // The gallery folder is made through the API and then filled straight on disk,
                // under images/pics.
                Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Post, $"api/Gallery/Private/{user}/Folders?name=pics").StatusCode);
                File.WriteAllText(Path.Combine(Images(user), "pics", "photo.png"), user);
            }

            Assert.Equal(HttpStatusCode.OK, Merge(source, destination).StatusCode);

            // Ordering by t == source puts the destination's file first, because false sorts
            // before true, whatever the file names are.
            var images = Directory.GetFiles(Path.Combine(Images(destination), "pics")).Select(File.ReadAllText).OrderBy(t => t == source);
            Assert.Equal(new[] { destination, source }, images);
        }

        [Fact]
        public void MergeNeedsBothUsers()
        {
            Assert.Equal("Source user id cannot be null or an empty string", Merge("", "someone").Content.ReadAsStringAsync().Result);
            // A destination made only of a space counts as empty, just as the empty source does.
            Assert.Equal("Destination user id cannot be null or an empty string", Merge("someone", " ").Content.ReadAsStringAsync().Result);
        }
    }
}
