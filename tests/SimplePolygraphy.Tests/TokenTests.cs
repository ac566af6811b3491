/*
 * Walks a user's access tokens through the Auth API: create them with a lifetime or the default
 * one, list them, prolong one, then delete one, all of a user's, and finally any without naming a
 * token. Fresh user ids keep the token counts free of other tests' tokens.
 */
using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class TokenTests
    {
        private readonly Site _site;

        public TokenTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// Parses the body as JSON whatever the status is, so it suits only calls expected to
        /// succeed.
        /// </summary>
        private JToken Call(HttpMethod method, string url) => JToken.Parse(_site.Send(method, "api/Auth/" + url).Content.ReadAsStringAsync().Result);

        private JArray Tokens(string userId) => (JArray) Call(HttpMethod.Get, "Tokens?userId=" + userId)["Tokens"];

        /// <summary>
        /// ExpireTime is turned into UTC before the subtraction, so the server's time zone does not
        /// shift the result. A 60-second token read at once gives nearly 60.
        /// </summary>
        private static double SecondsLeft(JToken token) => (token.Value<DateTime>("ExpireTime").ToUniversalTime() - DateTime.UtcNow).TotalSeconds;

        [Fact]
        public void TokensAreCreatedListedProlongedAndDeleted()
        {
            var user = StateTests.NewId();
            var shortToken = Call(HttpMethod.Post, $"Tokens?userId={user}&seconds=60");
            // The lower bound of 30 leaves room for a slow run between the create and the check.
            Assert.InRange(SecondsLeft(shortToken), 30, 60);
            // When no seconds are given, the token's lifetime is 3600.
            Assert.Equal(3600, Call(HttpMethod.Post, $"Tokens?userId={user}").Value<int>("OriginalSeconds"));
            Assert.Equal(2, Tokens(user).Count);

            var id = shortToken.Value<string>("TokenId");
            // The new lifetime counts from now rather than adding to what was left. 60 + 600 would
            // land above the upper bound of 600.
            Assert.InRange(SecondsLeft(Call(HttpMethod.Put, $"Token?tokenId={id}&seconds=600")), 570, 600);

            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Delete, "api/Auth/Token?tokenId=" + id).StatusCode);
            // A token that is already deleted answers 404.
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(HttpMethod.Delete, "api/Auth/Token?tokenId=" + id).StatusCode);
            Assert.Single(Tokens(user));

            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Delete, "api/Auth/Tokens?userId=" + user).StatusCode);
            Assert.Empty(Tokens(user));

            var other = StateTests.NewId();
            Call(HttpMethod.Post, "Tokens?userId=" + other);
            // A wrong key is refused, and the other user's token survives.
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Delete, "api/Auth/Token", apiKey: "wrong").StatusCode);
            Assert.Single(Tokens(other));
            // With no tokenId and the right key, the delete also clears this other user's token,
            // as the next line checks.
            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Delete, "api/Auth/Token").StatusCode);
            Assert.Empty(Tokens(other));
        }
    }
}
