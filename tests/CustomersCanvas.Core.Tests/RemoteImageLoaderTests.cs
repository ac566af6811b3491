/*
 * Tests RemoteImageLoader against a local HttpListener that each test instance starts. The
 * constructor picks a free loopback port, starts the listener and runs Serve on a background task.
 * Dispose closes the listener, which ends Serve's loop. Serve counts every request in _requests,
 * so a test can check how many downloads reached the server. Each test asks for a new random file
 * name, so a file cached by another test can't hide a download.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Autofac;
using CustomersCanvas.Core.Exceptions;
using CustomersCanvas.Core.ItemHandlers;
using Xunit;

namespace CustomersCanvas.Core.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 serves one PNG under /img/ (after a short delay) and answers 404 elsewhere.
    /// </summary>
    public class RemoteImageLoaderTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// The exact bytes the server sends, and the bytes the first test compares the cached file
        /// against.
        /// </summary>
        private readonly byte[] _png = MakePng();
        private readonly string _root;
        /// <summary>
        /// Serve's thread increments this with Interlocked; a test reads it after its downloads
        /// have returned.
        /// </summary>
        private int _requests;

        public RemoteImageLoaderTests()
        {
            // A TcpListener bound to port 0 gets a free port from the OS. It is stopped right away
            // so the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            _root = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(_root);
            _listener.Start();
            Task.Run(() => Serve());
        }

        public void Dispose()
        {
            _listener.Close();
        }

        [Fact]
        public void ServedImageIsDownloadedIntoTheFileCache()
        {
            var loader = Program.Container.Resolve<RemoteImageLoader>();

            // The returned id is a file-cache id, and the test reads the file back through
            // Configuration.FileCache.
            var id = loader.DownloadImageToCache(new Uri(_root + "img/" + Guid.NewGuid().ToString("N") + ".png"));

            using (var cached = Configuration.FileCache.GetReadStream(id))
            using (var copy = new MemoryStream())
            {
                cached.CopyTo(copy);
                Assert.Equal(_png, copy.ToArray());
            }
        }

        [Fact]
        public void ConcurrentAndRepeatedRequestsForOneImageDownloadItOnce()
        {
            var loader = Program.Container.Resolve<RemoteImageLoader>();
            var uri = new Uri(_root + "img/" + Guid.NewGuid().ToString("N") + ".png");

            // Four parallel calls and one later call for the same URI must all give one id, and
            // the server must see one request. The 200 ms delay in Serve keeps the first download
            // in flight while the other calls start.
            var ids = Task.WhenAll(Enumerable.Range(0, 4).Select(_ => Task.Run(() => loader.DownloadImageToCache(uri)))).Result;
            var again = loader.DownloadImageToCache(uri);

            Assert.Single(ids.Append(again).Distinct());
            Assert.Equal(1, _requests);
        }

        [Fact]
        public void MissingImageRaisesExternalImageNotFound()
        {
            var loader = Program.Container.Resolve<RemoteImageLoader>();
            var uri = new Uri(_root + "missing/" + Guid.NewGuid().ToString("N") + ".png");

            var ex = Assert.Throws<ExternalImageNotFoundException>(() => loader.DownloadImageToCache(uri));

            Assert.Equal(uri.AbsoluteUri, ex.ImagePath);
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse) Assert.IsType<WebException>(ex.InnerException).Response).StatusCode);
            // A failed download must leave no cache entry under the name the loader derives from
            // the URI.
            Assert.False(Configuration.FileCache.FileExists(loader.GetImageUrlCacheName(uri)));
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. Closing the listener in Dispose
                    // makes it throw, and the catch ends this thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Interlocked.Increment(ref _requests);
                using (var response = context.Response)
                {
                    if (!context.Request.Url.AbsolutePath.StartsWith("/img/"))
                    {
                        response.StatusCode = 404;
                        // continue still runs the using block's Dispose, which sends the 404 with
                        // an empty body.
                        continue;
                    }

                    Thread.Sleep(200);
                    response.ContentType = "image/png";
                    response.OutputStream.Write(_png, 0, _png.Length);
                }
            }
        }

        /// <summary>
        /// A 4 by 3 PNG with one red pixel, so the served content is a real, decodable image.
        /// </summary>
        private static byte[] MakePng()
        {
            using (var bitmap = new Bitmap(4, 3))
            using (var stream = new MemoryStream())
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
