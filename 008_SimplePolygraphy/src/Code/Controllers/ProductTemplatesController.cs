/*
 * Serves design and mockup template files from two configured folders as a REST-style resource:
 * listing, download, thumbnail previews, multipart upload, overwrite, move or copy, and delete.
 * Clients name a file by an id, which is its path relative to the folder, written with forward
 * slashes and no extension. GetDesignFilePath and GetMockupFilePath turn an id back into a real
 * path: they clean it, confine it to the folder and try the known extensions. Paths built from
 * client input are checked with IsInsideFolder before the disk is touched, and previews are
 * rendered by a RenderingController resolved from the injected Autofac scope.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web;
using Autofac;
using PsdEditorDemo;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web.Util;
using Aurigma.GraphicsMill.Codecs;
using NLog;
using SimplePolygraphy.Controllers;
using HttpFileCollection = System.Web.HttpFileCollection;
using System.Text.RegularExpressions;

namespace SimplePolygraphy.Code.Controllers
{
    [ApiKeyAuthorizationFilter]
    public class ProductTemplatesController : ApiController
    {
        /// <summary>
        /// Probe order for extensionless ids: when several files share a name, the earliest
        /// extension here wins, e.g. a.psd is chosen over a.png.
        /// </summary>
        private static readonly string[] _extensions = {"psd", "idml", "png", "jpg", "jpeg", "svg"};

        /// <summary>
        /// Lifetime scope used to resolve a RenderingController for each preview.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public ProductTemplatesController(ILifetimeScope scope)
        {
            _scope = scope;
        }

        [HttpGet]
        public IEnumerable<string> Designs()
        {
            var rootDirectoryInfo = new DirectoryInfo(SpConfiguration.Instance.DesignFolderPath);
            return EnumerateFiles(rootDirectoryInfo);
        }

        /// <summary>
        /// GET with an id downloads the raw file; the filter argument makes this GET require the
        /// API key, unlike the listings.
        /// </summary>
        [HttpGet, ActionName("Designs"), ApiKeyAuthorizationFilter(true)]
        public HttpResponseMessage DownloadDesign(string id)
        {
            var filePath = GetDesignFilePath(id);
            var fileName = Path.GetFileName(filePath);
            // A null path (empty id or one outside the folder) gives a null name and then the 404
            // branch, because File.Exists(null) is false.
            return !File.Exists(filePath)
                ? ControllerHelper.ErrorMessageToResponse($"Design {id} not found", HttpStatusCode.NotFound)
                : ControllerHelper.StreamToResponse(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read),
                    MimeMapping.GetMimeMapping(fileName), fileName);
        }

        [HttpGet]
        public IEnumerable<string> Mockups()
        {
            var rootDirectoryInfo = new DirectoryInfo(SpConfiguration.Instance.MockupFolderPath);
            return EnumerateFiles(rootDirectoryInfo);
        }

        [HttpGet, ActionName("Mockups"), ApiKeyAuthorizationFilter(true)]
        public HttpResponseMessage DownloadMockup(string id)
        {
            var filePath = GetMockupFilePath(id);
            var fileName = Path.GetFileName(filePath);
            return !File.Exists(filePath)
                ? ControllerHelper.ErrorMessageToResponse($"Mockup {id} not found", HttpStatusCode.NotFound)
                : ControllerHelper.StreamToResponse(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read),
                    MimeMapping.GetMimeMapping(fileName), fileName);
        }

        /// <summary>
        /// Walks the tree depth first, yielding subfolder entries before the folder's own files.
        /// Subfolder ids are prefixed with the folder name and use forward slashes, and extensions
        /// are dropped, so a.psd and a.png in one folder both list as "a". Example: a root holding
        /// x.psd and a/b/c.png yields "a/b/c", then "x".
        /// </summary>
        private static IEnumerable<string> EnumerateFiles(DirectoryInfo root)
        {
            foreach (var directory in root.EnumerateDirectories())
            {
                foreach (var directoryFile in EnumerateFiles(directory).Select(f => Path.Combine(directory.Name, f).Replace("\\", "/")))
                    yield return directoryFile;
            }

            var fileNames = root.EnumerateFiles()
                .Select(f => Path.GetFileNameWithoutExtension(f.Name));
            foreach (var fileName in fileNames)
                yield return fileName;
        }

        [HttpGet]
        public HttpResponseMessage Designs(string id, int width, int height, Mode? mode = null, bool fromMergedFrame = true)
        {
            var filePath = GetDesignFilePath(id);
            // An explicit mode wins; otherwise fromMergedFrame true means Mode.File and false
            // means Mode.Design.
            var actualMode = mode ?? (fromMergedFrame ? Mode.File : Mode.Design);
            return File.Exists(filePath)
                ? GetPreview(filePath, width, height, actualMode)
                : ControllerHelper.ErrorMessageToResponse($"Design {id} not found", HttpStatusCode.NotFound);
        }

        [HttpGet]
        public HttpResponseMessage Mockups(string id, int width, int height)
        {
            var filePath = GetMockupFilePath(id);
            // Mockup previews always start in Mode.File.
            return File.Exists(filePath)
                ? GetPreview(filePath, width, height, Mode.File)
                : ControllerHelper.ErrorMessageToResponse($"Mockup {id} not found", HttpStatusCode.NotFound);
        }
        private HttpResponseMessage GetPreview(string filePath, int width, int height, Mode mode = Mode.File)
        {
            // Non-positive sizes are rejected with 400 before any rendering.
            if (width <= 0)
                return ControllerHelper.ErrorMessageToResponse("width is out of the range of valid values",
                    HttpStatusCode.BadRequest);
            if (height <= 0)
                return ControllerHelper.ErrorMessageToResponse("height is out of the range of valid values",
                    HttpStatusCode.BadRequest);

            // Renders by product when asked to, and also for a PSD that RenderingController
            // reports has no merged image frame, even in Mode.File.
            var byProduct = mode == Mode.Design ||
                            (ImageReader.RecognizeFormat(filePath) == FileFormat.Psd &&
                             !RenderingController.IsPsdHasMergedImageFrame(filePath));

            // Resolved from the injected scope on each call; the rendering result becomes a
            // response through CacheFileToResponse.
            var controller = _scope.Resolve<RenderingController>();
            return ControllerHelper.CacheFileToResponse(byProduct
                ? controller.RenderTemplateThumbnailByProduct(filePath, width, height, false)
                : controller.RenderTemplateThumbnail(filePath, width, height));
        }

        /// <summary>
        /// POST without an id uploads into the folder root; the id overloads use the id as a
        /// subfolder, not as a file name.
        /// </summary>
        [HttpPost, ActionName("Designs")]
        public Task<HttpResponseMessage> UploadDesign()
        {
            return Upload(SpConfiguration.Instance.DesignFolderPath);
        }

        [HttpPost]
        public Task<HttpResponseMessage> Designs(string id)
        {
            return Upload(SpConfiguration.Instance.DesignFolderPath, id);
        }

        [HttpPost]
        [ActionName("Mockups")]
        public Task<HttpResponseMessage> UploadMockup()
        {
            return Upload(SpConfiguration.Instance.MockupFolderPath);
        }

        [HttpPatch]
        [ActionName("Designs")]
        public HttpResponseMessage MoveDesign(string id, string path = null, string name = null,
            bool overwrite = false, bool copy = false)
        {
            var sourceFile = GetDesignFilePath(id);
            if (!File.Exists(sourceFile))
                return ControllerHelper.ErrorMessageToResponse($"Design {id} not found", HttpStatusCode.NotFound);
            if (path == null && name == null)
                return ControllerHelper.ErrorMessageToResponse("You should fill name or path", HttpStatusCode.BadRequest);

            // path may hold only word characters and slashes after a first character that is a
            // word character or a two-character prefix ending in a slash; e.g. "cards/new" passes,
            // while "a b" and "..\x" fail.
            if (path != null && !new Regex("^(\\w|./)[\\w/]*$").IsMatch(path))
                return ControllerHelper.ErrorMessageToResponse("Invalid path", HttpStatusCode.BadRequest);
            // name is a bare file name made of word characters; CopyFile keeps the source
            // extension.
            if (name != null && !new Regex("^\\w*$").IsMatch(name))
                return ControllerHelper.ErrorMessageToResponse("Invalid name", HttpStatusCode.BadRequest);

            var instance = SpConfiguration.Instance.DesignFolderPath;
            return CopyFile(sourceFile, instance, path, name, overwrite, copy);
        }

        [HttpPatch]
        [ActionName("Mockups")]
        public HttpResponseMessage MoveMockup(string id, string path = null, string name = null,
            bool overwrite = false, bool copy = false)
        {
            var sourceFile = GetMockupFilePath(id);
            if (!File.Exists(sourceFile))
                return ControllerHelper.ErrorMessageToResponse($"Mockup {id} not found", HttpStatusCode.NotFound);
            if (path == null && name == null)
                return ControllerHelper.ErrorMessageToResponse("You should fill name or path", HttpStatusCode.BadRequest);

            if (path != null && !new Regex("^(\\w|./)[\\w/]*$").IsMatch(path))
                return ControllerHelper.ErrorMessageToResponse("Invalid path", HttpStatusCode.BadRequest);
            if (name != null && !new Regex("^\\w*$").IsMatch(name))
                return ControllerHelper.ErrorMessageToResponse("Invalid name", HttpStatusCode.BadRequest);

            var instance = SpConfiguration.Instance.MockupFolderPath;
            return CopyFile(sourceFile, instance, path, name, overwrite, copy);
        }

        [HttpPost]
        public Task<HttpResponseMessage> Mockups(string id)
        {
            return Upload(SpConfiguration.Instance.MockupFolderPath, id);
        }

        /// <summary>
        /// Buffers the whole multipart body in memory and stores only the first part. The file name
        /// comes from that part's Content-Disposition header, with quotes stripped and any
        /// directory part dropped, so "../x/a.psd" becomes "a.psd". The response is the new id as
        /// JSON.
        /// </summary>
        private async Task<HttpResponseMessage> Upload(string root, string folder = null)
        {
            if (!Request.Content.IsMimeMultipartContent())
                return new HttpResponseMessage(HttpStatusCode.UnsupportedMediaType);

            var provider = new MultipartMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            var content = provider.Contents.FirstOrDefault();
            if (content == null)
                return ControllerHelper.ErrorMessageToResponse("content is empty", HttpStatusCode.BadRequest);

            var fileName = Path.GetFileName(content.Headers.ContentDisposition?.FileName?.Replace("\"", ""));
            if (string.IsNullOrWhiteSpace(fileName))
                return ControllerHelper.ErrorMessageToResponse("content is empty", HttpStatusCode.BadRequest);

            // The same "content is empty" 400 covers a missing part, a missing file name and a
            // zero-length body.
            using (var file = content.ReadAsStreamAsync().Result)
            {
                if (file.Length == 0)
                    return ControllerHelper.ErrorMessageToResponse("content is empty", HttpStatusCode.BadRequest);
                return ControllerHelper.ObjectToJsonResponse(PostFile(file, root, folder, fileName));
            }
        }

        /// <summary>
        /// Saves the stream under root/folder and creates the folder if needed. The folder is only
        /// cleaned of invalid path characters, so containment rests on IsInsideFolder; allowSelf
        /// lets an empty folder mean the root itself. GetUniqueFilePath picks the final path, and
        /// the returned id is the folder plus its extensionless name, e.g. folder "cards" and saved
        /// file cards/a.psd give "cards/a".
        /// </summary>
        public string PostFile(Stream stream, string root, string folder, string fileName)
        {
            folder = GetCleanFolderName(folder) ?? "";
            var rootPath = Path.Combine(root, folder);
            if (!IsInsideFolder(root, rootPath, true))
                throw new HttpResponseException(
                    ControllerHelper.ErrorMessageToResponse("Invalid folder", HttpStatusCode.BadRequest));
            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);
            var filePath = ImagePickerController.GetUniqueFilePath(rootPath, fileName);
            SaveStream(stream, filePath);
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(filePath)).Replace("\\", "/");
        }

        [HttpDelete, ActionName("Designs")]
        public HttpResponseMessage DeleteDesign(string id)
        {
            // GetDesignFilePath returns null for empty or out-of-folder ids, and File.Exists(null)
            // is false, so those cases end as 404.
            return File.Exists(GetDesignFilePath(id))
                ? Delete(GetDesignFilePath(id))
                : ControllerHelper.ErrorMessageToResponse($"Design {id} not found", HttpStatusCode.NotFound);
        }

        [HttpDelete, ActionName("Mockups")]
        public HttpResponseMessage DeleteMockup(string id)
        {
            return File.Exists(GetMockupFilePath(id))
                ? Delete(GetMockupFilePath(id))
                : ControllerHelper.ErrorMessageToResponse($"Mockup {id} not found", HttpStatusCode.NotFound);
        }

        private static HttpResponseMessage Delete(string filePath)
        {
            File.Delete(filePath);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Overwrites or creates a design at the id's path; when no file with a known extension
        /// exists, the path falls back to .psd, so a new design sent this way is stored as id.psd.
        /// </summary>
        [HttpPut, ActionName("Designs")]
        public Task<HttpResponseMessage> PutDesign(string id) => Put(GetDesignFilePath(id));

        [HttpPut, ActionName("Mockups")]
        public Task<HttpResponseMessage> PutMockup(string id) =>
            Put(GetMockupFilePath(id) ??
                GetMockupFilePath(id, Path.GetExtension(HttpContext.Current.Request.Files[0].FileName)));

        /// <summary>
        /// Unlike Upload, writes to the exact resolved path and replaces its content; only the
        /// first multipart part is used.
        /// </summary>
        private async Task<HttpResponseMessage> Put(string filePath)
        {
            if (!Request.Content.IsMimeMultipartContent())
                return new HttpResponseMessage(HttpStatusCode.UnsupportedMediaType);

            var provider = new MultipartMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            var content = provider.Contents.FirstOrDefault();
            if (content == null)
                return ControllerHelper.ErrorMessageToResponse("content is empty", HttpStatusCode.BadRequest);

            using (var file = content.ReadAsStreamAsync().Result)
            {
                if (file.Length == 0)
                    return ControllerHelper.ErrorMessageToResponse("content is empty", HttpStatusCode.BadRequest);
                PutFile(file, filePath);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Creates missing parent folders; a path with no directory part skips that step.
        /// </summary>
        public void PutFile(Stream stream, string filePath)
        {
            var folderPath = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrWhiteSpace(folderPath) && !Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            SaveStream(stream, filePath);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file and CreateNew makes a new one, so the stream
        /// fully replaces any earlier content; copying starts at the stream's current position.
        /// </summary>
        private static void SaveStream(Stream stream, string filePath)
        {
            using (var fileStream =
                new FileStream(filePath, File.Exists(filePath) ? FileMode.Create : FileMode.CreateNew,
                    FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Maps a design id to an existing file by trying each known extension, with .psd as the
        /// fallback; returns null for an empty id or one that resolves outside the design folder.
        /// </summary>
        public static string GetDesignFilePath(string design)
        {
            if (string.IsNullOrEmpty(design))
                return null;
            var folder = SpConfiguration.Instance.DesignFolderPath;
            var pattern = Path.Combine(folder, GetCleanFilePath(design));
            return IsInsideFolder(folder, pattern, false) ? GetTemplateFilePath(pattern, ".psd") : null;
        }

        /// <summary>
        /// Like GetDesignFilePath, but when no file exists it returns null unless ext (with its
        /// leading dot) is given.
        /// </summary>
        public static string GetMockupFilePath(string mockup, string ext = null)
        {
            if (string.IsNullOrEmpty(mockup))
                return null;
            var folder = SpConfiguration.Instance.MockupFolderPath;
            var pattern = Path.Combine(folder, GetCleanFilePath(mockup));
            return IsInsideFolder(folder, pattern, false) ? GetTemplateFilePath(pattern, ext) : null;
        }

        /// <summary>
        /// Normalises both paths with GetFullPath, which resolves ".." segments, then requires path
        /// to start with folder plus a separator, so "designs2" is not inside "designs" and
        /// "designs/../x" is rejected. allowSelf also accepts the folder itself, and the comparison
        /// ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path, bool allowSelf)
        {
            // Appending "." and trimming separators gives both sides the same form whether or not
            // they ended with a slash.
            var folderFullPath = Path.GetFullPath(Path.Combine(folder ?? "", "."))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(Path.Combine(path ?? "", "."))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (allowSelf && string.Equals(fullPath, folderFullPath, StringComparison.OrdinalIgnoreCase))
                return true;
            return fullPath.StartsWith(folderFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns templatePattern plus the first extension from _extensions whose file exists; if
        /// none exists, it returns templatePattern + ext when ext is given, else null. ext must
        /// carry its dot, unlike the list entries.
        /// </summary>
        private static string GetTemplateFilePath(string templatePattern, string ext = null)
        {
            string res = null;
            foreach (var ex in _extensions)
            {
                res = templatePattern + "." + ex;
                if (File.Exists(res))
                    break;
                res = null;
            }

            if (res == null && ext != null)
                res = templatePattern + ext;

            return res;
        }

        /// <summary>
        /// Replaces invalid path characters everywhere, but invalid file-name characters only in
        /// the last segment, so the directory part is kept; e.g. on Windows "cards/x*y" becomes
        /// cards\x_y. Segments such as ".." pass through unchanged, so callers still check
        /// IsInsideFolder.
        /// </summary>
        private static string GetCleanFilePath(string filePath)
        {
            var folderName = GetCleanFolderName(filePath);
            var folderPath = Path.GetDirectoryName(folderName);
            var fileName = Path.GetInvalidFileNameChars().Aggregate(Path.GetFileName(folderName),
                (current, c) => current.Replace(c.ToString(), "_"));
            if (string.IsNullOrWhiteSpace(folderPath))
                return fileName;
            return Path.Combine(folderPath, fileName);
        }

        private static string GetCleanFolderName(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
                return null;
            return Path.GetInvalidPathChars()
                .Aggregate(folderName, (current, c) => current.Replace(c.ToString(), "_"));
        }

        /// <summary>
        /// The target is instance/path, or instance alone when path is null, and must stay inside
        /// instance. The new name is name plus the source extension, or else the source file name.
        /// An existing target is replaced only with overwrite; otherwise GetUniqueFilePath picks
        /// another name.
        /// </summary>
        private static HttpResponseMessage CopyFile(string sourceFile, string instance,
            string path, string name, bool overwrite, bool copy)
        {
            var newFolder = path == null ? instance : Path.Combine(instance, path);
            if (!IsInsideFolder(instance, newFolder, true))
                return ControllerHelper.ErrorMessageToResponse("Invalid path", HttpStatusCode.BadRequest);
            if (!Directory.Exists(newFolder))
                Directory.CreateDirectory(newFolder);

            var ext = Path.GetExtension(sourceFile);
            var newFileName = name == null ? Path.GetFileName(sourceFile) : name + ext;
            var newFile = Path.Combine(newFolder, newFileName);
            if (File.Exists(newFile) && !overwrite)
            {
                newFileName = ImagePickerController.GetUniqueFilePath(newFolder, newFileName);
                newFile = Path.Combine(newFolder, newFileName);
            }
            
            // Refuses a target that resolves to the source itself, which the move branch would
            // otherwise delete; the comparison ignores case only where the separator is a
            // backslash.
            if (string.Equals(Path.GetFullPath(newFile), Path.GetFullPath(sourceFile),
                    Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                return ControllerHelper.ErrorMessageToResponse("You can not overwrite the source file.",
                    HttpStatusCode.BadRequest);

            if (copy)
                File.Copy(sourceFile, newFile, overwrite);
            else
            {
                // File.Move does not replace an existing target, so with overwrite the old target
                // is deleted first.
                if (File.Exists(newFile))
                    File.Delete(newFile);
                File.Move(sourceFile, newFile);
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Chooses how GetPreview renders: File renders from the file itself, though a PSD without
        /// a merged image frame still goes by product; Design always renders by product.
        /// </summary>
        public enum Mode
        {
            File,
            Design
        }

    }
}
