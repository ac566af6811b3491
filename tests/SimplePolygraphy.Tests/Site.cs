using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SimplePolygraphy.Tests
{
    /// <summary>
    /// The web program started as the README starts it (.ci/start-web), with an API key, on its own port (SP_TEST_PORT, default 8398).
    /// </summary>
    public sealed class Site : IDisposable
    {
        public const string ApiKey = "test-api-key";
        public static readonly int Port = int.TryParse(Environment.GetEnvironmentVariable("SP_TEST_PORT"), out var port) ? port : 8398;
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        private readonly Process _process;
        private string _webConfig;

        public Site()
        {
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                BaseAddress = new Uri($"http://127.0.0.1:{Port}/"),
                Timeout = TimeSpan.FromMinutes(5)
            };
            var start = new ProcessStartInfo("bash", $".ci/start-web {Port}") { WorkingDirectory = Root, UseShellExecute = false };
            start.EnvironmentVariables["SP_API_KEY"] = ApiKey;
            _process = Process.Start(start);
            for (var i = 0; i < 300; i++, Thread.Sleep(1000))
            {
                try
                {
                    if (Client.GetAsync("Index.aspx").Result.IsSuccessStatusCode)
                        return;
                }
                catch (AggregateException)
                {
                }
            }
            throw new TimeoutException("The web program did not start");
        }

        public HttpClient Client { get; }

        public string SiteFolder => Path.Combine(Root, "008_SimplePolygraphy/bin/site");

        /// <summary>A JSON request body.</summary>
        public static HttpContent JsonBody(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// A call as API clients make it: with the API key in its header, unless another key (or null, none) is given; a user token goes in
        /// X-CustomersCanvasToken. It goes through <paramref name="client"/> (another visitor, with its own cookies) when given.
        /// </summary>
        public HttpResponseMessage Send(HttpMethod method, string url, HttpContent content = null, string apiKey = ApiKey, string token = null, HttpClient client = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (apiKey != null)
                request.Headers.Add("X-CustomersCanvasAPIKey", apiKey);
            if (token != null)
                request.Headers.Add("X-CustomersCanvasToken", token);
            return (client ?? Client).SendAsync(request).Result;
        }

        /// <summary>
        /// Restarts the program as a changed Web.config does, with the started Web.config changed by <paramref name="change"/>
        /// (none: as started), and waits for the new start to end.
        /// </summary>
        public void Restart(Action<XElement> change = null)
        {
            var path = Path.Combine(SiteFolder, "Web.config");
            var config = XElement.Parse(_webConfig ?? (_webConfig = File.ReadAllText(path)));
            change?.Invoke(config);
            var starts = Starts();
            File.WriteAllText(path, config.ToString());
            for (var i = 0; i < 120 && Starts() == starts; i++, Thread.Sleep(1000))
            {
                try { Client.GetAsync("Index.aspx").Wait(); }
                catch (AggregateException) { } // a request that meets the restart may be cut off
            }
            Assert.NotEqual(starts, Starts());
        }

        /// <summary>Sets appSettings given as key, value, key, value...</summary>
        public static void SetAppSettings(XElement config, params string[] keysAndValues)
        {
            var settings = config.Element("appSettings");
            for (var i = 0; i < keysAndValues.Length; i += 2)
            {
                settings.Elements("add").SingleOrDefault(e => (string) e.Attribute("key") == keysAndValues[i])?.Remove();
                settings.Add(new XElement("add", new XAttribute("key", keysAndValues[i]), new XAttribute("value", keysAndValues[i + 1])));
            }
        }

        private int Starts()
        {
            return Directory.GetFiles(Path.Combine(SiteFolder, "App_Data/logs"))
                .Sum(f => File.ReadAllText(f).Split(new[] { "Application_Stard end" }, StringSplitOptions.None).Length - 1);
        }

        public void Dispose()
        {
            Process.Start(new ProcessStartInfo("bash", ".ci/start-web stop") { WorkingDirectory = Root, UseShellExecute = false })?.WaitForExit();
            _process.WaitForExit(10000);
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
