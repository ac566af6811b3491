/*
 * Test fixture that creates the tenants root folder named in app settings and can start a
 * FileSearchServer over it. It fills user folders with files of set byte lengths. Users made
 * through NewUser or AddUser are recorded so that Dispose can stop the server and delete their
 * folders. Tests run one at a time because they all share this root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.IO;
using FileSearchService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StorageStats.Tests
{
    /// <summary>
    /// The tenants folder of the settings, searched by the search-service stand-in (unless it is down).
    /// </summary>
    public sealed class Tenants : IDisposable
    {
        /// <summary>
        /// One hundredth of a gibibyte in bytes: integer division turns 1073741824 / 100 into
        /// 10737418, so sizes fall slightly under exact hundredths.
        /// </summary>
        public const long HundredthOfGb = 1024L * 1024 * 1024 / 100;

        private readonly FileSearchServer _server;
        private readonly List<string> _users = new List<string>();

        public Tenants(bool searchServiceUp = true)
        {
            Directory.CreateDirectory(Root);
            // The server is null when the search service is down, and Dispose allows for that with
            // its null-conditional call.
            _server = searchServiceUp ? new FileSearchServer(Root, ConfigurationManager.AppSettings["SearchServiceUrl"]) : null;
        }

        public string Root { get; } = ConfigurationManager.AppSettings["TenantsRootFolder"];

        /// <summary>
        /// A user folder with 0.01 GB of fonts, 0.05 of uploads, 0.02 of templates, 0.03 of designs, 0.04 of gallery.
        /// </summary>
        public string AddUser()
        {
            var id = NewUser();
            var folder = Path.Combine(Root, id);
            MakeFile(Path.Combine(folder, "ProductTemplates", "fonts", "font.otf"), 1 * HundredthOfGb);
            MakeFile(Path.Combine(folder, "UserDataFolder", "design1", "images", "photo.jpg"), 5 * HundredthOfGb);
            MakeFile(Path.Combine(folder, "ProductTemplates", "designs", "card.psd"), 2 * HundredthOfGb);
            MakeFile(Path.Combine(folder, "UserDataFolder", "design1", "states", "state.st"), 3 * HundredthOfGb);
            MakeFile(Path.Combine(folder, "PublicGalleryFolder", "public.png"), 4 * HundredthOfGb);
            return id;
        }

        public string NewUser(string id = null)
        {
            // An id passed in by the caller is recorded as it is, so Dispose also removes that
            // folder if it exists.
            id = id ?? Guid.NewGuid().ToString();
            _users.Add(id);
            return id;
        }

        public static void MakeFile(string path, long size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                // SetLength gives the file its byte size without writing any content.
                file.SetLength(size);
            }
        }

        public void Dispose()
        {
            _server?.Dispose();
            _users.Where(x => Directory.Exists(Root + x)).ToList().ForEach(x => Directory.Delete(Root + x, true));
        }
    }
}
