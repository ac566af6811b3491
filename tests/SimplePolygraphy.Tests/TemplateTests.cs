/*
 * Drives the product template HTTP API through the shared Site fixture. The theory runs once for
 * Designs and once for Mockups: it uploads files, lists and downloads them, copies, moves,
 * replaces and deletes. The fact checks the key, missing files, empty uploads and paths that leave
 * the folder. Each run makes a random name, so runs do not clash on the shared site.
 */
using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class TemplateTests
    {
        /// <summary>
        /// Copy, rename and move requests all go out as PATCH, so one instance is built once and
        /// shared by every test.
        /// </summary>
        private static readonly HttpMethod Patch = new HttpMethod("PATCH");
        /// <summary>
        /// The one Site instance for the "Site" collection, which xUnit hands to the constructor.
        /// </summary>
        private readonly Site _site;

        public TemplateTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// The upload is a single multipart part named "file" that carries the text as content. The
        /// file name keeps its extension, but the answers below drop it: "tabc.png" is stored and
        /// listed as "tabc".
        /// </summary>
        private static MultipartFormDataContent Upload(string fileName, string text)
        {
            return new MultipartFormDataContent { { new StringContent(text), "file", fileName } };
        }

        /// <summary>
        /// Blocks on .Result and returns the body whatever the status is, so callers only compare
        /// text.
        /// </summary>
        private string Read(string url) => _site.Send(HttpMethod.Get, url).Content.ReadAsStringAsync().Result;

        [Theory]
        [InlineData("Designs")]
        [InlineData("Mockups")]
        public void TemplatesAreUploadedListedDownloadedMovedReplacedAndDeleted(string kind)
        {
            var api = $"api/ProductTemplates/{kind}";
            // "t" plus the first 8 hex digits of a new GUID, for example "t1a2b3c4d", so repeated
            // runs and the two kinds never reuse a name.
            var name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

            // A POST to the kind's root answers the stored name as a JSON string, with the
            // extension removed.
            Assert.Equal($"\"{name}\"", _site.Send(HttpMethod.Post, api, Upload(name + ".png", "root")).Content.ReadAsStringAsync().Result);
            // A POST under a subfolder answers the path relative to the kind's root, here
            // "<name>/inner/<name>".
            Assert.Equal($"\"{name}/inner/{name}\"", _site.Send(HttpMethod.Post, $"{api}/{name}/inner", Upload(name + ".png", "inner")).Content.ReadAsStringAsync().Result);
            var list = _site.Client.GetStringAsync(api).Result;
            Assert.Contains($"\"{name}\"", list);
            Assert.Contains($"\"{name}/inner/{name}\"", list);
            Assert.Equal("root", Read($"{api}/{name}"));
            Assert.Equal("inner", Read($"{api}/{name}/inner/{name}"));

            // With copy=true, a new name makes a sibling "<name>_copy" and keeps the source, which
            // is read back below.
            Assert.Equal(HttpStatusCode.OK, _site.Send(Patch, $"{api}/{name}?name={name}_copy&copy=true").StatusCode);
            // A path moves the file into the "<name>/moved" folder under its own file name. That
            // folder lives beside the "<name>/inner" folder made earlier.
            Assert.Equal(HttpStatusCode.OK, _site.Send(Patch, $"{api}/{name}?path={name}/moved").StatusCode);
            list = _site.Client.GetStringAsync(api).Result;
            // After the move the bare root name is no longer listed, while the inner and copied
            // files still are.
            Assert.DoesNotContain($"\"{name}\"", list);
            Assert.Equal("root", Read($"{api}/{name}_copy"));
            Assert.Equal("root", Read($"{api}/{name}/moved/{name}"));
            // A move onto its own place, by a path written otherwise, is refused and keeps the file.
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(Patch, $"{api}/{name}/moved/{name}?path=./{name}/moved&overwrite=true").StatusCode);
            Assert.Equal("root", Read($"{api}/{name}/moved/{name}"));

            // PUT onto an existing name swaps its content in place.
            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Put, $"{api}/{name}_copy", Upload(name + ".png", "replaced")).StatusCode);
            Assert.Equal("replaced", Read($"{api}/{name}_copy"));

            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Delete, $"{api}/{name}_copy").StatusCode);
            // Once the file is deleted, a download answers 404 rather than an empty body.
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(HttpMethod.Get, $"{api}/{name}_copy").StatusCode);
        }

        [Fact]
        public void TemplateCallsNeedTheKeyAnExistingFileAndAPlaceInsideTheFolder()
        {
            // This test expects a design named BusinessCard to be on the site already, and it
            // never changes it.
            const string design = "api/ProductTemplates/Designs/BusinessCard";
            // A download asks for the key even on GET; so does every change.
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Get, design, apiKey: null).StatusCode);
            // A wrong key is refused the same way as no key.
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Get, design, apiKey: "wrong").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, _site.Send(HttpMethod.Delete, design, apiKey: "wrong").StatusCode);
            // With no apiKey argument, Send uses its default key, which the site accepts.
            Assert.Equal(HttpStatusCode.OK, _site.Send(HttpMethod.Get, design).StatusCode);

            // The "Missing" suffix names a file that does not exist, so download, delete and
            // rename all answer 404.
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(HttpMethod.Get, design + "Missing").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(HttpMethod.Delete, design + "Missing").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(Patch, design + "Missing?name=x").StatusCode);

            // An upload with zero bytes is refused, and the body gives the reason as plain text.
            Assert.Equal("content is empty", _site.Send(HttpMethod.Post, "api/ProductTemplates/Designs", Upload("empty.png", "")).Content.ReadAsStringAsync().Result);
            // A "../" in either the path or the name is refused before anything moves.
            Assert.Equal("Invalid path", _site.Send(Patch, design + "?path=../outside").Content.ReadAsStringAsync().Result);
            Assert.Equal("Invalid name", _site.Send(Patch, design + "?name=../outside").Content.ReadAsStringAsync().Result);
            // A PATCH with neither name nor path has nothing to do, and this message says so.
            Assert.Equal("You should fill name or path", _site.Send(Patch, design).Content.ReadAsStringAsync().Result);
            // After all the refused calls above, the design is still listed.
            Assert.Contains("\"BusinessCard\"", _site.Client.GetStringAsync("api/ProductTemplates/Designs").Result);
        }
    }
}
