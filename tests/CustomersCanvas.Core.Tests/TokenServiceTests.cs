/*
 * Runs ITokenService against a SQLite database file in a temporary folder made for each test. The
 * constructor sets that folder as the AppDomain's DataDirectory, and Dispose deletes it. Tests
 * call CcDbContext.Initialize before using the service. The migration test first writes an older
 * schema by hand and then lets Initialize upgrade it. Times are checked as ranges, because expiry
 * is measured from DateTime.Now.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using CustomersCanvas.Core.Data;
using CustomersCanvas.Core.Exceptions;
using Xunit;

namespace CustomersCanvas.Core.Tests
{
    /// <summary>
    /// Each test gets its own data folder (as ASP.NET points |DataDirectory| at App_Data) and starts the database
    /// the way the program does at start.
    /// </summary>
    public class TokenServiceTests : IDisposable
    {
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "cc-tokens-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The service is a single instance shared by every test. It works on the database in
        /// whatever folder DataDirectory names, and each constructor resets that folder.
        /// </summary>
        private readonly ITokenService _service = Program.Container.Resolve<ITokenService>();

        public TokenServiceTests()
        {
            Directory.CreateDirectory(_dataFolder);
            // This is set before the test opens any CcDbContext, so the database file is created
            // in this folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", _dataFolder);
        }

        public void Dispose()
        {
            Directory.Delete(_dataFolder, true);
        }

        [Fact]
        public void TokenIsCreatedListedValidatedAndDeletedInTheDatabaseOfTheDataFolder()
        {
            CcDbContext.Initialize();

            var token = _service.CreateToken("alice", 600, true, "ccinternal");
            _service.CreateToken("bob", 600);

            // The file appears in the data folder, and all six schema versions are recorded, one
            // row each.
            Assert.True(File.Exists(Path.Combine(_dataFolder, "ccdb.sqlite")));
            using (var db = new CcDbContext())
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, db.SchemaInfoes.Select(x => x.Version).OrderBy(x => x).ToArray());
            var listed = Assert.Single(_service.GetUserTokens("alice", "ccinternal"));
            Assert.Equal(token.TokenId, listed.TokenId);
            // The lifetime is in seconds: 600 from creation, with 10 seconds of slack for the
            // test's own run time.
            Assert.InRange((listed.ExpireTime - DateTime.Now).TotalSeconds, 590, 600);
            // A token created with a fourth argument is not listed under a different value of that
            // argument.
            Assert.Empty(_service.GetUserTokens("alice", "other"));
            Assert.True(_service.ValidateToken(token.TokenId, "alice"));
            Assert.False(_service.ValidateToken(token.TokenId, "bob"));

            _service.DeleteToken(token.TokenId);

            Assert.False(_service.ValidateToken(token.TokenId, "alice"));
            Assert.Empty(_service.GetUserTokens("alice"));
            Assert.Single(_service.GetUserTokens("bob"));
        }

        [Fact]
        public void AnOlderDatabaseIsMigratedAndKeepsItsTokens()
        {
            using (var db = new CcDbContext())
            {
                // Tables in the shape of schema versions 1 and 2, without the OriginalSeconds,
                // UpdateOnCall and UserData that the checks below expect with default values after
                // migration.
                db.Database.ExecuteSqlCommand("CREATE TABLE \"SchemaInfoes\" (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, \"Version\" INTEGER)");
                db.Database.ExecuteSqlCommand("INSERT INTO \"SchemaInfoes\" (\"Version\") VALUES (1), (2)");
                db.Database.ExecuteSqlCommand("CREATE TABLE \"Tokens\" (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, \"TokenId\" TEXT, \"UserId\" TEXT, \"ExpireTime\" TEXT)");
                // ExpireTime is written as text one hour ahead, so the migrated token is still
                // valid.
                db.Database.ExecuteSqlCommand("INSERT INTO \"Tokens\" (\"TokenId\", \"UserId\", \"ExpireTime\") VALUES (@p0, @p1, @p2)",
                    "old-token", "carol", DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
            }

            CcDbContext.Initialize();

            using (var db = new CcDbContext())
                Assert.Equal(6, db.SchemaInfoes.Max(x => x.Version));
            var old = Assert.Single(_service.GetUserTokens("carol"));
            Assert.Equal("old-token", old.TokenId);
            Assert.Equal(0, old.OriginalSeconds);
            Assert.False(old.UpdateOnCall);
            Assert.Null(old.UserData);
            Assert.True(_service.ValidateToken("old-token", "carol"));
        }

        [Fact]
        public void TokensAreProlongedOnUseOnlyWhereUpdateOnCallIsSet()
        {
            CcDbContext.Initialize();
            var onCall = _service.CreateToken("dave", 600, true);
            var fixedTerm = _service.CreateToken("dave", 600, false);
            // After both tokens get 5 seconds, validation prolongs only the update-on-call token,
            // by its 600-second lifetime. It lands at 590 to 600 seconds, while the fixed-term
            // token stays within 0 to 5.
            _service.UpdateToken(onCall.TokenId, 5);
            _service.UpdateToken(fixedTerm.TokenId, 5);

            Assert.True(_service.ValidateToken(onCall.TokenId, "dave"));
            Assert.True(_service.ValidateToken(fixedTerm.TokenId, "dave"));

            var tokens = _service.GetUserTokens("dave").ToDictionary(x => x.TokenId, x => (x.ExpireTime - DateTime.Now).TotalSeconds);
            Assert.InRange(tokens[onCall.TokenId], 590, 600);
            Assert.InRange(tokens[fixedTerm.TokenId], 0, 5);

            // Without seconds a token is prolonged by its own lifetime; one created without a lifetime never expires.
            Assert.InRange((_service.UpdateToken(fixedTerm.TokenId).ExpireTime - DateTime.Now).TotalSeconds, 590, 600);
            var endless = _service.CreateToken("dave", 0);
            Assert.Equal(DateTime.MaxValue, _service.UpdateToken(endless.TokenId).ExpireTime);
            Assert.True(_service.ValidateToken(endless.TokenId, "dave"));
        }

        [Fact]
        public void ExpiredTokensFailValidationAndAreRemoved()
        {
            CcDbContext.Initialize();
            var listedLater = _service.CreateToken("erin", 600);
            var validatedLater = _service.CreateToken("erin", 600);
            var kept = _service.CreateToken("erin", 600);

            // -1 second puts both tokens in the past. After one failed validation and one listing,
            // only the unexpired token is left, both in the listing and in the table itself.
            _service.UpdateToken(listedLater.TokenId, -1);
            _service.UpdateToken(validatedLater.TokenId, -1);

            Assert.False(_service.ValidateToken(validatedLater.TokenId, "erin"));
            Assert.Equal(new[] { kept.TokenId }, _service.GetUserTokens("erin").Select(x => x.TokenId));
            using (var db = new CcDbContext())
                Assert.Equal(new[] { kept.TokenId }, db.Tokens.Select(x => x.TokenId).ToArray());
        }

        [Fact]
        public void TokensAreDeletedPerUserOrAllAtOnceAndAnUnknownTokenIsReported()
        {
            CcDbContext.Initialize();
            _service.CreateToken("frank", 600);
            _service.CreateToken("frank", 600);
            var other = _service.CreateToken("gina", 600);

            _service.DeleteUserTokens("frank");

            Assert.Empty(_service.GetUserTokens("frank"));
            Assert.True(_service.ValidateToken(other.TokenId, "gina"));
            // Deleting or updating an unknown id throws TokenNotFoundException, which carries that
            // id.
            Assert.Equal("missing", Assert.Throws<TokenNotFoundException>(() => _service.DeleteToken("missing")).TokenId);
            Assert.Throws<TokenNotFoundException>(() => _service.UpdateToken("missing"));

            _service.DeleteAllTokens();

            Assert.Empty(_service.GetUserTokens("gina"));
        }
    }
}
