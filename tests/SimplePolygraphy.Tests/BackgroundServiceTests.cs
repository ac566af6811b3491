/*
 * Tests the site's timer-driven and start-up services: log archiving and removal, saving temp
 * states left by a previous run, file cache cleanup, and removal of demo user folders. Each test
 * lays out files back-dated with Make, restarts the shared Site with short intervals in its
 * configuration, and polls with WaitFor until the expected files appear or vanish. Dispose
 * restarts the site and deletes what the tests created, so later tests in the "Site" collection
 * start from the same folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace SimplePolygraphy.Tests
{
    /// <summary>
    /// The services that run by themselves, on the program restarted (as a changed Web.config restarts it) with short intervals;
    /// the Web.config it was started with comes back after each test.
    /// </summary>
    [Collection("Site")]
    public class BackgroundServiceTests : IDisposable
    {
        private readonly Site _site;

        public BackgroundServiceTests(Site site)
        {
            _site = site;
        }

        public void Dispose()
        {
            _site.Restart();
            // Directory.Delete throws on a missing folder, so each folder is checked first.
            // File.Delete below needs no check because it ignores a missing file.
            foreach (var folder in new[] { "App_Data/errors", "UserDataFolder/delayed", "UserDataFolder/demo_recent" })
                if (Directory.Exists(Path.Combine(_site.SiteFolder, folder)))
                    Directory.Delete(Path.Combine(_site.SiteFolder, folder), true);
            foreach (var file in new[] { "App_Data/FileCache/kept.png", "App_Data/FileCache/fresh.png", "end-session.aspx" })
                File.Delete(Path.Combine(_site.SiteFolder, file));
        }

        [Fact]
        public void ErrorLogsAreArchivedAndRemovedByTheirAgeOnTheTimer()
        {
            var errors = Path.Combine(_site.SiteFolder, "App_Data/errors");
            var archive = Path.Combine(errors, "Archive");
            Directory.CreateDirectory(archive);
            var fresh = Make(errors, "error-fresh.xml", 0);
            var old = Make(errors, "error-old.xml", 90);
            var ancient = Make(errors, "error-ancient.xml", 200);
            var archivedLongAgo = Make(archive, "error-archived.xml", 200);
            // With archiving at 60 and removal at 120 minutes: fresh (0) stays, old (90) is
            // archived, ancient (200) and the already archived file (200) are removed, and
            // other.xml, not named as an error log, is left alone.
            var notALog = Make(errors, "other.xml", 200);

            // A short LogCleanUpInterval lets the timer run within the minute that WaitFor allows.
            _site.Restart(config => Site.SetAppSettings(config,
                "LogCleanUpInterval", "0.05", "LogLifetimeToArchiving", "60", "LogLifetimeToRemoving", "120"));

            // ancient is checked in both errors and Archive, so it counts as gone only if it was
            // not simply moved.
            Assert.True(WaitFor(() => File.Exists(Path.Combine(archive, "error-old.xml")) && !File.Exists(archivedLongAgo) &&
                                      !File.Exists(ancient) && !File.Exists(Path.Combine(archive, "error-ancient.xml"))));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(fresh));
            Assert.True(File.Exists(notALog));
        }

        [Fact]
        public void TempStatesLeftByAStoppedProgramAreSavedAtTheNextStartAndOldUnprotectedCacheFilesGo()
        {
            var user = Path.Combine(_site.SiteFolder, "UserDataFolder/delayed");
            var fileCache = Path.Combine(_site.SiteFolder, "App_Data/FileCache");
            Directory.CreateDirectory(Path.Combine(user, "tmpstates"));
            // s1: a state the program had put into the file cache, but not yet saved, when it stopped.
            File.WriteAllText(Path.Combine(user, "tmpstates/s1.json"), "[\"s1_delayed.json\"]");
            File.WriteAllText(Path.Combine(fileCache, "s1_delayed.json"), "{\"Product\":{\"surfaces\":[]}}", Encoding.Unicode);
            // s2: its state is gone from the cache, so it cannot be saved, and the image it names stays protected.
            File.WriteAllText(Path.Combine(user, "tmpstates/s2.json"), "[\"s2_delayed.json\",\"kept.png\"]");
            // kept and old are 120 minutes old, past the 60-minute lifetime. old.png goes, while
            // kept.png survives because s2's temp state names it.
            var kept = Make(fileCache, "kept.png", 120);
            var old = Make(fileCache, "old.png", 120);
            var fresh = Make(fileCache, "fresh.png", 0);

            _site.Restart(config => Site.SetAppSettings(config, "FileCacheCleanUpInterval", "0.05", "FileCacheLifetime", "60"));

            // s1 becomes states/s1.st, and its temp file and cache entry go. s2 stays because its
            // state is missing from the cache.
            Assert.True(WaitFor(() => File.Exists(Path.Combine(user, "states/s1.st")) && !File.Exists(old)));
            Assert.False(File.Exists(Path.Combine(user, "tmpstates/s1.json")));
            Assert.False(File.Exists(Path.Combine(fileCache, "s1_delayed.json")));
            Assert.True(File.Exists(Path.Combine(user, "tmpstates/s2.json")));
            Assert.True(File.Exists(kept));
            Assert.True(File.Exists(fresh));
            // The saved state is also listed by the states API for the user named delayed.
            Assert.Contains("s1", _site.Send(HttpMethod.Get, "api/users/delayed/states").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ATempStateSavedAtTheNextStartReplacesALongerStateFileWhole()
        {
            var user = Path.Combine(_site.SiteFolder, "UserDataFolder/delayed");
            Directory.CreateDirectory(Path.Combine(user, "tmpstates"));
            Directory.CreateDirectory(Path.Combine(user, "states"));
            var stateFile = Path.Combine(user, "states/s1.st");
            // The existing file holds 10 characters × 10000 = 100,000 characters, far longer than
            // the new state, so any old text left at its end would show.
            File.WriteAllText(stateFile, string.Concat(Enumerable.Repeat("old state ", 10000)));
            File.WriteAllText(Path.Combine(user, "tmpstates/s1.json"), "[\"s1_delayed.json\"]");
            File.WriteAllText(Path.Combine(_site.SiteFolder, "App_Data/FileCache/s1_delayed.json"), "{\"Product\":{\"surfaces\":[]}}", Encoding.Unicode);

            // A plain restart is enough, since temp states are saved at start-up.
            _site.Restart();

            Assert.True(WaitFor(() => !File.Exists(Path.Combine(user, "tmpstates/s1.json"))));
            Assert.DoesNotContain("old state", File.ReadAllText(stateFile));
        }

        [Fact]
        public void ADemoSessionsUserFolderIsRemovedWhenItEndsAndOldOnesWhenOneStarts()
        {
            // sessionState's timeout is in minutes, so a session ends after 1 minute.
            _site.Restart(config =>
            {
                Site.SetAppSettings(config, "DemoModeEnabled", "true");
                config.Element("system.web").Element("sessionState").SetAttributeValue("timeout", "1");
            });
            var users = Path.Combine(_site.SiteFolder, "UserDataFolder");
            // demo_stale's timestamp is 5 minutes old, past the 1-minute timeout, so a new
            // session's start removes it. demo_recent's fresh timestamp keeps that folder.
            var stale = Directory.CreateDirectory(Path.Combine(users, "demo_stale")).FullName;
            Make(stale, "timestamp", 5);
            var recent = Directory.CreateDirectory(Path.Combine(users, "demo_recent")).FullName;
            Make(recent, "timestamp", 0);

            // This client's own handler keeps the session cookie, so the same session can be ended
            // below.
            var handler = new HttpClientHandler();
            var client = new HttpClient(handler) { BaseAddress = _site.Client.BaseAddress };
            client.GetAsync("Index.aspx").Wait();
            Assert.False(Directory.Exists(stale));
            Assert.True(Directory.Exists(recent));

            // Mono's session store raises no Session_End on a timeout (its cache never expires the item); ending the session by
            // Session.Abandon raises it as a timeout does elsewhere.
            File.WriteAllText(Path.Combine(_site.SiteFolder, "end-session.aspx"), "<%@ Page Language=\"C#\" %><% Session.Abandon(); %>");
            var session = handler.CookieContainer.GetCookies(client.BaseAddress)["ASP.NET_SessionId"].Value;
            // The session's folder is given an images subfolder, so its removal has to take
            // contents too. Parent gives the demo_ folder itself.
            var folder = Directory.CreateDirectory(Path.Combine(users, "demo_" + session, "images")).Parent.FullName;
            client.GetAsync("end-session.aspx").Wait();
            Assert.True(WaitFor(() => !Directory.Exists(folder)));
        }

        /// <summary>
        /// Both the write and the access time are set back, so a service judging age by either sees
        /// the same age.
        /// </summary>
        private static string Make(string folder, string name, int minutesOld)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, "<error />");
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-minutesOld));
            File.SetLastAccessTimeUtc(path, DateTime.UtcNow.AddMinutes(-minutesOld));
            return path;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 60 times, one second apart, so about a minute. The sleep runs in the
            // loop's iterator after each failed check.
            for (var i = 0; i < 60; i++, Thread.Sleep(1000))
                if (condition())
                    return true;
            return false;
        }
    }
}
