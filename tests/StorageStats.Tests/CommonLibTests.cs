/*
 * Checks how UserHelper reads a user's config, and the timeout of TaskHelper. Each test gets its
 * own temporary Tenants folder, which Dispose removes after the test. A config file, when present
 * and readable, replaces the defaults; a missing or broken file leaves the defaults in use.
 */
using System;
using System.IO;
using System.Threading;
using CommonLib.Helpers;
using Xunit;

namespace StorageStats.Tests
{
    public class CommonLibTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance and calls Dispose for each test, so no two tests share
        /// tenants.
        /// </summary>
        private readonly Tenants _tenants = new Tenants();

        [Fact]
        public void UserConfigComesFromTheDefaultFileWhenTheUserHasNone()
        {
            // A new user has no config.json, so the defaults come back and IsInited is false.
            var config = UserHelper.GetUserConfigById(_tenants.AddUser());

            Assert.False(config.IsInited);
            Assert.Equal(new[] { "UserDataFolder" }, config.Paths.UserDesigns);
            Assert.Equal(new[] { "ProductTemplates/fonts" }, config.Paths.Fonts);
        }

        [Fact]
        public void UserConfigFileReplacesTheDefaultAndNormalizesAllowEditing()
        {
            var id = _tenants.AddUser();
            File.WriteAllText(Path.Combine(_tenants.Root, id, "config.json"),
                "{\"AllowEditing\":[\"Designs/Cards\"],\"Paths\":{\"Fonts\":[\"MyFonts\"]}}");

            var config = UserHelper.GetUserConfigById(id);

            Assert.True(config.IsInited);
            // The verbatim string holds two backslashes, so the forward slash in "Designs/Cards"
            // becomes a doubled backslash.
            Assert.Equal(new[] { @"Designs\\Cards" }, config.AllowEditing);
            Assert.Equal(new[] { "MyFonts" }, config.Paths.Fonts);
            // Keys the file leaves out come back empty rather than taking their default values.
            Assert.Empty(config.Paths.UserDesigns);
        }

        [Fact]
        public void UserConfigWithBadJsonIsIgnored()
        {
            // The folder is not a user id folder, so the config is read from the folder argument
            // and the id "any" is only passed along.
            var folder = Path.Combine(_tenants.Root, _tenants.NewUser("custom-" + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(folder);
            // Both malformed JSON and a literal null fall back to the defaults.
            foreach (var json in new[] { "{ not json", "null" })
            {
                File.WriteAllText(Path.Combine(folder, "config.json"), json);

                var config = UserHelper.GetUserConfigById("any", folder);

                Assert.False(config.IsInited);
                Assert.Equal(new[] { "PublicGalleryFolder" }, config.Paths.PublicGallery);
            }
        }

        [Fact]
        public void LimitedTaskGivesTheResultOrTheDefaultOnTimeout()
        {
            Assert.Equal(42, TaskHelper.LimitedTaskOrDefault(() => 42, 5, -1));
            // The 3000 ms sleep outlasts a limit of 1, so the default -1 comes back instead of 42.
            Assert.Equal(-1, TaskHelper.LimitedTaskOrDefault(() =>
            {
                Thread.Sleep(3000);
                return 42;
            }, 1, -1));
        }

        public void Dispose()
        {
            _tenants.Dispose();
        }
    }
}
