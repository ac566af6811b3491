using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Tests
{
    /// <summary>
    /// The images the tests send (PNG and JPEG drawn here, SVG and PDF written as text, the core tests' PSD) and the calls
    /// that carry them, with the API key or a user's token.
    /// </summary>
    public static class TestFiles
    {
        public const string Svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"100\" height=\"50\">" +
                                  "<rect x=\"10\" y=\"5\" width=\"80\" height=\"40\" fill=\"#f00\"/></svg>";

        /// <summary>120 × 80 pixels: the left half red, the right half blue.</summary>
        public static byte[] Image(ImageFormat format)
        {
            using (var bitmap = new Bitmap(120, 80))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Red);
                    graphics.FillRectangle(Brushes.Blue, 60, 0, 60, 80);
                }
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>Two empty pages, 200 × 100 and 100 × 300 points.</summary>
        public static byte[] Pdf()
        {
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] >>", "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 100 300] >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(offset => pdf.Append($"{offset:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public static byte[] Psd(this Site site) =>
            File.ReadAllBytes(Path.Combine(site.SiteFolder, "../../../tests/CustomersCanvas.Core.Tests/TestData/template.psd"));

        public static MultipartFormDataContent Form(params (string Name, byte[] Bytes)[] files)
        {
            var form = new MultipartFormDataContent();
            foreach (var file in files)
                form.Add(new ByteArrayContent(file.Bytes), "file", file.Name);
            return form;
        }

        /// <summary>The answer's JSON, its dates left as the program wrote them.</summary>
        public static JToken Json(this HttpResponseMessage response) => JToken.ReadFrom(
            new JsonTextReader(new StringReader(response.Content.ReadAsStringAsync().Result)) { DateParseHandling = DateParseHandling.None });

        public static string Token(this Site site, string userId, int seconds = 3600) =>
            (string) site.Send(HttpMethod.Post, $"api/Auth/Tokens?userId={userId}&seconds={seconds}").Json()["TokenId"];

        /// <summary>The image's size and the colours (clear, red or blue) of its left and right edges, in the middle row.</summary>
        public static string Describe(this HttpResponseMessage response)
        {
            using (var bitmap = new Bitmap(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)))
            {
                string at(int x)
                {
                    var colour = bitmap.GetPixel(x, bitmap.Height / 2);
                    return colour.A < 128 ? "clear" : colour.R > colour.B ? "red" : "blue";
                }

                return $"{bitmap.Width}x{bitmap.Height} {at(0)} {at(bitmap.Width - 1)}";
            }
        }

        public static string NewUser() => "u" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public static string[] Names(this JToken items) => items.Select(item => (string) item["Name"]).ToArray();
    }
}
