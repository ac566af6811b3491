/*
 * Tests the state endpoints under api/users/{user}/states: listing, download, tags, copy, patch
 * and delete. Save writes a state file straight into the site's user folder through the program's
 * own StateFileSerializer, resolved from a container built once from Global's registrations, so
 * the site reads a file in its own form. Each test uses fresh user ids from NewId. Patches go
 * through a delayed save, and WaitForSave polls until the temporary state is gone before the files
 * are checked. One test restarts the site with optimized state storage and restores the started
 * Web.config afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Autofac;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code.Serialization;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using Xunit;
using RectangleF = System.Drawing.RectangleF;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class StateTests
    {
        /// <summary>The program's container (Global's registrations), for its state file serializer.</summary>
        private static readonly Lazy<IContainer> Container = new Lazy<IContainer>(() =>
        {
            var builder = new ContainerBuilder();
            foreach (var registration in Global.DefaultDependencies.Values)
                registration(builder);
            var container = builder.Build();
            Injector.CurrentFactory = () => container;
            return container;
        });

        private readonly Site _site;

        public StateTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// Ids are "u" plus the first 8 hex digits of a new GUID, such as u3f2a9c1b.
        /// </summary>
        public static string NewId() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static string StatePath(Site site, string userId, string stateId) =>
            Path.Combine(site.SiteFolder, "UserDataFolder", userId, "states", stateId + ".st");

        /// <summary>Saves a one-surface state with the user tag given where the site keeps the user's states, through the program's StateFileSerializer.</summary>
        public static void Save(Site site, string userId, string stateId, object tag)
        {
            var serializer = Container.Value.Resolve<StateFileSerializer>();
            // One 400x300 surface with a single print area, whose only container is the main one.
            var main = new PrintAreaContainer(new BaseItem[0]) { Name = Utils.MainContainerName };
            var printArea = new PrintArea(new RectangleF(0, 0, 400, 300), new Collection<PrintAreaContainer> { main });
            var product = new Product(null, "Card", new Collection<Surface> { new Surface(400, 300, null, new Collection<PrintArea> { printArea }) });
            // This tag is what the list's Tag and the tags endpoint give back.
            product.Tags[ModelComponent.UserTagKey] = tag;
            var path = StatePath(site, userId, stateId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
                serializer.Serialize(new SpState(product), file);
        }

        private string States(string userId, string path = "") => _site.Client.GetStringAsync($"api/users/{userId}/states{path}").Result;

        /// <summary>
        /// With a null state id the URL ends in a slash, which TrimEnd drops, so the copy is posted
        /// to the states list itself.
        /// </summary>
        private HttpResponseMessage Copy(string userId, string stateId, string body, string apiKey = Site.ApiKey) =>
            _site.Send(HttpMethod.Post, $"api/users/{userId}/states/{stateId}".TrimEnd('/'), Site.JsonBody(body), apiKey);

        /// <summary>Waits until the delayed-save queue has written the state file and dropped the temporary state.</summary>
        private void WaitForSave(string userId, string stateId)
        {
            var tempState = Path.Combine(_site.SiteFolder, "UserDataFolder", userId, "tmpstates", stateId + ".json");
            // Up to 100 checks 100 ms apart, about 10 seconds.
            for (var i = 0; i < 100 && File.Exists(tempState); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(tempState));
        }

        [Fact]
        public void SavedStatesAreListedDownloadedAndTheirTagsRead()
        {
            var user = NewId();
            Save(_site, user, "s1", "first");

            Assert.Contains("{\"StateId\":\"s1\",", States(user));
            Assert.Contains("\"Tag\":\"first\"", States(user));
            // Downloading a state gives the bytes of its file as saved.
            Assert.Equal(File.ReadAllBytes(StatePath(_site, user, "s1")), _site.Client.GetByteArrayAsync($"api/users/{user}/states/s1").Result);
            Assert.Equal("\"first\"", States(user, "/s1/tags"));
            Assert.Equal(HttpStatusCode.NotFound, _site.Client.GetAsync($"api/users/{user}/states/missing").Result.StatusCode);
        }

        [Fact]
        public void StatesAreCopiedToAnotherUserOrIdAndOverwriteOnlyWhenAsked()
        {
            var from = NewId();
            var to = NewId();
            Save(_site, from, "s1", "from");
            Save(_site, to, "s1", "to");

            // A wrong key is refused even with Overwrite, and a copy onto an existing state
            // without Overwrite is a bad request. The target keeps its tag through both.
            Assert.Equal(HttpStatusCode.Forbidden, Copy(to, "s1", $"{{\"CopyFromUser\":\"{from}\",\"Overwrite\":true}}", "wrong").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Copy(to, "s1", $"{{\"CopyFromUser\":\"{from}\"}}").StatusCode);
            Assert.Equal("\"to\"", States(to, "/s1/tags"));
            Assert.Equal(HttpStatusCode.NoContent, Copy(to, "s1", $"{{\"CopyFromUser\":\"{from}\",\"Overwrite\":true}}").StatusCode);
            Assert.Equal("\"from\"", States(to, "/s1/tags"));

            // CopyFrom names the source user and state, so a state can be copied under a new id of
            // the same user.
            Assert.Equal(HttpStatusCode.NoContent, Copy(from, "s2", $"{{\"CopyFrom\":{{\"UserId\":\"{from}\",\"StateId\":\"s1\"}}}}").StatusCode);
            Assert.Equal("\"from\"", States(from, "/s2/tags"));
            // CopyFromUser takes the state of the same id from the other user; that user has no
            // s3, so nothing is found.
            Assert.Equal(HttpStatusCode.NotFound, Copy(to, "s3", $"{{\"CopyFromUser\":\"{from}\"}}").StatusCode);
        }

        [Fact]
        public void CopyWithoutATargetIdKeepsTheSourceIdAndTheListShowsTheOverwrite()
        {
            var from = NewId();
            var to = NewId();
            Save(_site, from, "s1", "from");
            Save(_site, to, "s1", "to");
            var copy = $"{{\"CopyFrom\":{{\"UserId\":\"{from}\",\"StateId\":\"s1\"}}";

            Assert.Contains("\"Tag\":\"to\"", States(to));
            // Without Overwrite the target's existing s1 is kept, and the answer's text names it.
            Assert.Equal("The state \"s1\" already exists.", Copy(to, null, copy + "}").Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.NoContent, Copy(to, null, copy + ",\"Overwrite\":true}").StatusCode);
            Assert.Contains("\"Tag\":\"from\"", States(to));
        }

        [Fact]
        public void OptimizedStatesAreDownloadedAndCopiedAsTheirOwnFiles()
        {
            // Optimized storage is a Web.config setting, so the site is restarted with it. In
            // finally it is restarted as it started, whatever the test's outcome.
            _site.Restart(config => Site.SetAppSettings(config, "StateFileStorageEnabled", "true"));
            try
            {
                var user = NewId();
                Save(_site, user, "s1", "plain");
                // The delayed save writes the patched state in the optimized form, <id>.sto.
                _site.Send(new HttpMethod("PATCH"), $"api/users/{user}/states/s1", Site.JsonBody("{\"tags\":\"optimized\"}"));
                WaitForSave(user, "s1");
                var saved = Path.ChangeExtension(StatePath(_site, user, "s1"), "sto");

                // The download gives the .sto file's bytes. A copy made with CopyFrom and no user
                // writes its own .sto carrying the tag.
                Assert.Equal(File.ReadAllBytes(saved), _site.Client.GetByteArrayAsync($"api/users/{user}/states/s1").Result);
                Assert.Equal(HttpStatusCode.NoContent, Copy(user, "s2", "{\"CopyFrom\":{\"StateId\":\"s1\"}}").StatusCode);
                Assert.True(File.Exists(Path.ChangeExtension(StatePath(_site, user, "s2"), "sto")));
                Assert.Equal("\"optimized\"", States(user, "/s2/tags"));
            }
            finally
            {
                _site.Restart();
            }
        }

        [Fact]
        public void PatchedStateIsSavedThroughTheDelayedSaveQueue()
        {
            var user = NewId();
            Save(_site, user, "s1", "before");

            var patch = Site.JsonBody("{\"tags\":{\"order\":42}}");
            Assert.Equal(HttpStatusCode.NoContent, _site.Send(new HttpMethod("PATCH"), $"api/users/{user}/states/s1", patch).StatusCode);
            // The new tags can be read right after the PATCH, before the save is waited for.
            Assert.Equal("{\"order\":42}", States(user, "/s1/tags"));

            // The queue writes the state file, then drops the temporary state and the file's backup.
            WaitForSave(user, "s1");
            var statePath = StatePath(_site, user, "s1");
            Assert.Equal(new[] { statePath }, Directory.GetFiles(Path.GetDirectoryName(statePath)));
            using (var file = File.OpenRead(statePath))
            {
                // The file read back with the same serializer has the patched tag as a JSON
                // object.
                var saved = Container.Value.Resolve<StateFileSerializer>().Deserialize(file, null, false);
                Assert.Equal(42, (int) ((JObject) saved.Product.Tags[ModelComponent.UserTagKey])["order"]);
            }
        }

        [Fact]
        public void AStateWithPrintAreasInSeparateFilesOnlyOnItsFirstSurfaceIsPatched()
        {
            var user = NewId();
            var serializer = Container.Value.Resolve<StateFileSerializer>();
            Surface NewSurface(string name) => new Surface(400, 300, null, new Collection<PrintArea> { new PrintArea(new RectangleF(0, 0, 400, 300),
                new Collection<PrintAreaContainer> { new PrintAreaContainer(new BaseItem[0]) { Name = Utils.MainContainerName } }) }) { Name = name };
            var state = new SpState(new Product(null, "Card", new Collection<Surface> { NewSurface("front"), NewSurface("back") }));
            // Separate hi-res files are set for the whole state and turned off for the back
            // surface, so only the first surface keeps them. The PATCH and the delayed save must
            // still go through.
            state.RenderingConfig.HiResOutputToSeparateFiles = true;
            state.RenderingConfig.PerSurfacePartialConfigs["back"] = new RenderingConfig.SurfaceRendering { HiResOutputToSeparateFiles = false };
            var path = StatePath(_site, user, "s1");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
                serializer.Serialize(state, file);

            var patch = Site.JsonBody("{\"tags\":\"two surfaces\"}");
            Assert.Equal(HttpStatusCode.NoContent, _site.Send(new HttpMethod("PATCH"), $"api/users/{user}/states/s1", patch).StatusCode);
            WaitForSave(user, "s1");
            Assert.Equal("\"two surfaces\"", States(user, "/s1/tags"));
        }

        [Fact]
        public void StateIsDeletedWithTheKeyOnly()
        {
            var user = NewId();
            Save(_site, user, "s1", "tag");

            // Deleting needs the API key. The answer is true when a state was removed and false
            // once it is gone, and the list is then empty.
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Delete, $"api/users/{user}/states/s1", apiKey: null).StatusCode);
            Assert.Equal("true", _site.Send(HttpMethod.Delete, $"api/users/{user}/states/s1").Content.ReadAsStringAsync().Result);
            Assert.Equal("false", _site.Send(HttpMethod.Delete, $"api/users/{user}/states/s1").Content.ReadAsStringAsync().Result);
            Assert.Equal("[]", States(user));
        }
    }
}
