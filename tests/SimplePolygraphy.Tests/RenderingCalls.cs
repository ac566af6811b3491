/*
 * Helpers for the rendering tests. They place template files in the site, make JSON calls whose
 * status is checked, download results, and read image and PDF sizes. PostJson and Download throw
 * with the URL and status when the answer isn't the expected one, so a test fails showing the
 * server's text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Tests
{
    /// <summary>Calls of the rendering jobs (preview, hi-res, thumbnails) and what their files hold.</summary>
    internal static class RenderingCalls
    {
        /// <summary>Puts a template of the core tests' data into the site's ProductTemplates folder (designs or mockups) under the name.</summary>
        public static void PutTemplate(Site site, string folder, string name, string testDataFile, Func<byte[], byte[]> change = null)
        {
            // The test data lies in the core tests' folder, reached from the site folder by a
            // relative path.
            var data = File.ReadAllBytes(Path.Combine(site.SiteFolder, "../../../tests/CustomersCanvas.Core.Tests/TestData", testDataFile));
            File.WriteAllBytes(Path.Combine(site.SiteFolder, "ProductTemplates", folder, name), change == null ? data : change(data));
        }

        /// <summary>template.psd with a layer renamed (same length, in its Pascal and Unicode names), e.g. to give it other markers.</summary>
        public static byte[] RenameLayer(byte[] psd, string from, string to)
        {
            // Code page 28591 maps each byte to one char and back, so the string replace works on
            // the raw bytes.
            var bytes = Encoding.GetEncoding(28591);
            var text = bytes.GetString(psd);
            // The name is replaced in its ASCII and UTF-16 big-endian forms. Equal lengths, such
            // as "Stamp <FG><VNP>" and "Code1 <BPH><FG>" at 15 chars each, keep every offset in
            // the file in place.
            foreach (var encoding in new[] { Encoding.ASCII, Encoding.BigEndianUnicode })
                text = text.Replace(bytes.GetString(encoding.GetBytes(from)), bytes.GetString(encoding.GetBytes(to)));
            return bytes.GetBytes(text);
        }

        public static HttpResponseMessage Post(Site site, string url, object body)
        {
            return site.Send(HttpMethod.Post, url, Site.JsonBody(JToken.FromObject(body).ToString()));
        }

        public static JToken PostJson(Site site, string url, object body, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var response = Post(site, url, body);
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode != expected)
                throw new Exception($"{url}: {response.StatusCode} {text}");
            return JToken.Parse(text);
        }

        public static byte[] Download(Site site, string url)
        {
            var response = site.Client.GetAsync(url).Result;
            if (!response.IsSuccessStatusCode)
                throw new Exception($"{url}: {response.StatusCode}");
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        public static Bitmap Image(byte[] data)
        {
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(data)))
            {
                // The copy doesn't need the stream, which is dropped along with the source image,
                // and the source's resolution is set on it.
                var copy = new Bitmap(image);
                copy.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                return copy;
            }
        }

        public static Size ImageSize(Site site, string url)
        {
            using (var image = Image(Download(site, url)))
                return image.Size;
        }

        /// <summary>The page sizes (points) of a PDF, in page order.</summary>
        public static SizeF[] PdfPages(byte[] pdf)
        {
            float Number(Group group) => float.Parse(group.Value, CultureInfo.InvariantCulture);
            // Each /MediaBox [llx lly urx ury] read as text gives a size of urx-llx by ury-lly, so
            // [0 0 612 792] gives 612x792. Sizes come in the order the boxes appear in the file.
            return Regex.Matches(Encoding.ASCII.GetString(pdf), @"/MediaBox\s*\[\s*([\d.]+)\s+([\d.]+)\s+([\d.]+)\s+([\d.]+)\s*\]").Cast<Match>()
                .Select(m => new SizeF(Number(m.Groups[3]) - Number(m.Groups[1]), Number(m.Groups[4]) - Number(m.Groups[2]))).ToArray();
        }
    }
}
