// Stand-in for the HTTP file-index search service: answers folder searches over a real folder tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace FileSearchService
{
    /// <summary>
    /// Answers GET ...?search=REGEX&amp;regex=1&amp;json=1&amp;path_column=1&amp;size_column=1 with every folder under
    /// the root whose full path matches REGEX: {"totalResults": n, "results": [{"type", "name", "path", "size"}]}.
    /// An escaped backslash in the pattern matches either path separator; sizes are recursive, in bytes.
    /// </summary>
    public class FileSearchServer : IDisposable
    {
        private readonly string _root;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public FileSearchServer(string root, string prefix)
        {
            _root = Path.GetFullPath(root);
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: FileSearchService.exe <root folder> <prefix, e.g. http://127.0.0.1:8765/>");
                return;
            }

            using (new FileSearchServer(args[0], args[1]))
            {
                Console.WriteLine("Serving " + args[0] + " at " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var status = 200;
                string body;
                try
                {
                    body = Search(context.Request.QueryString["search"], context.Request.QueryString["regex"] == "1");
                }
                catch (Exception e)
                {
                    status = 400;
                    body = e.Message;
                }

                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Unlike the real search service, which also lists matching files and, without regex=1,
        /// treats the search as its own query syntax matched against names, this stub returns
        /// folders only, requires a plain search to equal a folder's whole path (ignoring case),
        /// and walks the whole tree on every request instead of reading an index.
        /// </summary>
        private string Search(string search, bool isRegex)
        {
            var pattern = isRegex ? search.Replace(@"\\", @"[\\/]") : "^" + Regex.Escape(search ?? "") + "$";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            var sizes = new Dictionary<string, long>();
            FolderSize(new DirectoryInfo(_root), sizes);

            var results = sizes
                .Where(x => regex.IsMatch(x.Key))
                .OrderBy(x => x.Key)
                .Select(x => new
                {
                    type = "folder",
                    name = Path.GetFileName(x.Key),
                    path = Path.GetDirectoryName(x.Key),
                    size = x.Value.ToString()
                })
                .ToList();

            return JsonConvert.SerializeObject(new { totalResults = results.Count, results });
        }

        private static long FolderSize(DirectoryInfo folder, Dictionary<string, long> sizes)
        {
            var size = folder.GetFiles().Sum(f => f.Length) + folder.GetDirectories().Sum(d => FolderSize(d, sizes));
            sizes[folder.FullName] = size;
            return size;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
