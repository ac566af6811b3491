/*
 * Serves a per-user private image gallery over HTTP: previewing, listing, uploading, renaming,
 * moving and deleting files and folders under the folder returned by
 * UserDataPathResolver.GetImageFolderPath(userId). Most actions take that user's
 * ReaderWriterLockSlim from UserController.GetFolderLock, a read lock for file work and a write
 * lock for folder changes, and release it in a finally block. File listings come from
 * IUserGalleryFilesService, are sorted and paged in GetFiles, are expanded into one entry per
 * document page through the metadata cache, and become GalleryItem objects whose preview URLs
 * point back at this controller's Files route. Rendering and saving are delegated to
 * ImagePickerController and ICcFileReader.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using Newtonsoft.Json;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Exceptions;
using CustomersCanvas.Core.ProductModel.Items;
using NLog;
using SimplePolygraphy.Code.Filters;
using SimplePolygraphy.Code.ImagePicker;
using SimplePolygraphy.Code.Services;
using SimplePolygraphy.Controllers;
using WebGrease.Css.Extensions;
using ImageMetaData = CustomersCanvas.Core.ProductModel.Items.ImageMetaData;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// Requests must pass the token filter, while CORS accepts any origin, header and method.
    /// </summary>
    [TokenAuthorizationFilter]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class PrivateGalleryController : ApiController
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read by absolute file path for previews, and refreshed with UpdateMetadata when files
        /// are listed, turned into gallery items or uploaded.
        /// </summary>
        private readonly IMetaDataCache _metaDataCache;
        /// <summary>
        /// Renders previews, saves uploaded images and builds GalleryItem objects for this
        /// controller.
        /// </summary>
        private readonly ImagePickerController _imagePickerController;
        private readonly IClientConfigJsonService _clientConfigJsonService;
        private readonly ICcFileReader _fileReader;

        /// <summary>
        /// Supplies the date categories and the extension-filtered file lists that the listing
        /// actions page through.
        /// </summary>
        private IUserGalleryFilesService _userFilesService;

        public PrivateGalleryController(IMetaDataCache metaDataCache, ImagePickerController imagePickerController, IClientConfigJsonService clientConfigJsonService, ICcFileReader fileReader, IUserGalleryFilesService userGalleryFilesService)
        {
            _metaDataCache = metaDataCache;
            _imagePickerController = imagePickerController;
            _clientConfigJsonService = clientConfigJsonService;
            _fileReader = fileReader;
            _userFilesService = userGalleryFilesService;
        }

        /// <summary>
        /// Cuts the rectangle at (x, y) of size originalWidth by originalHeight out of the stored
        /// file, scales it to width by height and rotates it by angle, all inside ICcFileReader.
        /// Only CcArgumentException becomes a 400 response; other exceptions propagate.
        /// </summary>
        [HttpGet]
        [ActionName("Files")]
        public HttpResponseMessage GetOriginalFile(
            string userId,
            string itemPath,
            int x,
            int y,
            int originalWidth,
            int originalHeight,
            int width,
            int height,
            float angle)
        {
            // The normalized relative path is joined to the user's image folder, so itemPath is
            // always taken relative to that folder.
            itemPath = PathUtils.NormalizePath(itemPath);
            var filePath = Path.Combine(UserDataPathResolver.GetImageFolderPath(userId), itemPath);

            var selectedRectangle = new Rectangle(x, y, originalWidth, originalHeight);

            try
            {
                var ccFile = _fileReader.GetFile(filePath, selectedRectangle, new Size(width, height), angle);
                return ControllerHelper.StreamToResponse(ccFile.Stream, ccFile.MimeType, ccFile.Name);
            }
            catch (CcArgumentException e)
            {
                _logger.Error(e);
                return ControllerHelper.ErrorMessageToResponse(e.Message, HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Returns a preview of at most 500 by 500 pixels. Explicit themeConfig pairs take priority
        /// over themeName; when neither is given, a null theme is passed. For example, an empty
        /// themeConfig with themeName set loads that theme from the client config service.
        /// </summary>
        [HttpGet]
        [ActionName("Files")]
        public HttpResponseMessage GetFile(string userId,
            string itemPath,
            [FromUri] KeyValuePair<string, string>[] themeConfig,
            int width = 500,
            int height = 500,
            ImagePickerController.PsdActionMode psdAction = ImagePickerController.PsdActionMode.Design,
            ImagePickerController.SvgActionMode svgAction = ImagePickerController.SvgActionMode.Vector,
            ImagePickerController.PdfActionMode pdfAction = ImagePickerController.PdfActionMode.Vector,
            string themeName = null,
            int pageIndex = 0)
        {
            var itemStorageId = itemPath;
            
            
            // Both sizes must be within 1..500 inclusive; for example width 0 or 501 is rejected
            // with 400 before any file is touched.
            if (width <= 0 || width > 500)
            {
                return ControllerHelper.ErrorMessageToResponse("The width is out of range", HttpStatusCode.BadRequest);
            }

            if (height <= 0 || height > 500)
            {
                return ControllerHelper.ErrorMessageToResponse("The height is out of range", HttpStatusCode.BadRequest);
            }

            itemStorageId = PathUtils.NormalizePath(itemStorageId);

            var filePath = Path.Combine(
                UserDataPathResolver.GetImageFolderPath(userId),
                itemStorageId
            );

            // The preview is requested by the metadata's StorageId, not by the file path, so
            // metadata must be resolvable for the file.
            var metadata = _metaDataCache.GetImageMetaData(filePath);

            var themeConfigObj = (ProductThemeConfig)null;

            if (themeConfig != null && themeConfig.Length > 0)
            {
                themeConfigObj = new ProductThemeConfig();
                themeConfig.ForEach(x => themeConfigObj.Add(x.Key, x.Value));
            }
            else if(!string.IsNullOrEmpty(themeName))
            {
                themeConfigObj = _clientConfigJsonService.GetProductTheme(themeName);
            }

            // pageIndex picks the page of a multi-page document and matches the ?pageIndex query
            // that GetGalleryItem appends for pages after the first.
            var response = _imagePickerController.GetGalleryPreview(
                metadata.StorageId,
                width,
                height,
                psdAction,
                svgAction,
                pdfAction,
                themeConfigObj,
                pageIndex);

            return response;
        }

        /// <summary>
        /// Lists date categories under the user's read lock, so they cannot interleave with folder
        /// create, delete or rename, which take the write lock.
        /// </summary>
        [HttpGet]
        [ActionName("Categories")]
        public DateGalleryCategory[] GetCategories(string userId, string allowedExtensions = null, bool orderByDescending = true)
        {
            var folderLock = UserController.GetFolderLock(userId);
            folderLock.EnterReadLock();
            try
            {
                // ToArray materializes the result while the lock is still held, before finally
                // releases it.
                var dates = _userFilesService.GetDateCategories(userId, ParseExtensions(allowedExtensions), orderByDescending, true);
                return dates.ToArray();
            }
            finally
            {
                folderLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Pages either one folder's files (path) or one date category's files (categoryId); with a
        /// category, path is used only to build the item URLs. A negative pageSize falls back to 20
        /// and a negative page to 0.
        /// </summary>
        [HttpGet]
        [ActionName("Files")]
        public GetFilesResponse GetUserFiles(
            string userId,
            string path = null,
            int pageSize = 20,
            int page = 0,
            string search = null,
            FileOrderBy? orderBy = null,
            bool orderByDescending = false,
            bool includeSubfolders = false,
            ImagePickerController.SvgActionMode svgAction = ImagePickerController.SvgActionMode.Vector,
            string categoryId = null,
            string allowedExtensions = null)
        {
            if (pageSize < 0)
            {
                pageSize = 20;
            }

            if (page < 0)
            {
                page = 0;
            }

            // The read lock stays held through GetFiles, which sorts the files and reads their
            // metadata, so those steps run under the lock.
            var folderLock = UserController.GetFolderLock(userId);
            folderLock.EnterReadLock();

            path = PathUtils.NormalizePath(path);
            try
            {
                var imageFolder = UserDataPathResolver.GetImageFolderPath(userId);
                var folderToGetFilesFrom = path == null ? imageFolder : Path.Combine(imageFolder, path);

                // The 404 is thrown as an exception; finally still releases the lock.
                if (!Directory.Exists(folderToGetFilesFrom))
                {
                    throw ControllerHelper.CreateHttpResponseException("Folder does not exist", HttpStatusCode.NotFound);
                }

                var extensions = ParseExtensions(allowedExtensions);

                IEnumerable<FileInfo> files;

                // A null, empty or whitespace categoryId means folder listing.
                if (string.IsNullOrWhiteSpace(categoryId))
                {
                    files = _userFilesService.GetFiles(userId, extensions, path);
                }
                else
                {
                    files = _userFilesService.GetDateCategoryFiles(userId, categoryId, extensions);
                }

                return GetFiles(userId, files, path, pageSize, page, orderBy, orderByDescending, svgAction);
            }
            finally
            {
                folderLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Splits a comma-separated list, for example "jpg,png" gives ["jpg", "png"]; entries are
        /// not trimmed. Null or empty input gives null.
        /// </summary>
        private string[] ParseExtensions(string extensions)
        {
            if (!string.IsNullOrEmpty(extensions))
            {
                return extensions.Split(',');
            }

            return null;
        }

        /// <summary>
        /// Sorts by creation time, size or, for null or any other value, name, then pages over
        /// per-page entries instead of files, so a three-page PDF fills three slots. Only as many
        /// files as the requested page can need, plus one, are read, which keeps metadata work
        /// bounded on large folders.
        /// </summary>
        private GetFilesResponse GetFiles(string userId, IEnumerable<FileInfo> files, string path, int pageSize, int page, FileOrderBy? orderBy, bool orderByDescending, ImagePickerController.SvgActionMode svgAction)
        {
            if (orderBy == FileOrderBy.Date)
            {
                files = orderByDescending ? files.OrderByDescending(x => x.CreationTime) : files.OrderBy(x => x.CreationTime);
            }
            else if (orderBy == FileOrderBy.Size)
            {
                files = orderByDescending ? files.OrderByDescending(x => x.Length) : files.OrderBy(x => x.Length);
            }
            else
            {
                files = orderByDescending ? files.OrderByDescending(x => x.Name) : files.OrderBy(x => x.Name);
            }

            // Worked example: pageSize 20, page 2 gives hopCount 40 and decideOnPrevNextCount 60,
            // so at most 61 files are read. For page 0, 21 files are read. The extra file shows
            // whether a further page exists.
            int hopCount = pageSize * page;
            int decideOnPrevNextCount = pageSize;

            if (page > 0)
            {
                decideOnPrevNextCount = (page + 1) * pageSize;
            }

            var filesWithPages = GetFilesWithPagesLimited(files, decideOnPrevNextCount + 1).ToList();
            // Total and totalPages are counted from the limited entries, not from the whole
            // folder. With 61 entries and pageSize 20, totalPages is 4; with exactly 60 it is 3.
            var totalPages = (int)Math.Ceiling((double)filesWithPages.Count / pageSize);

            // Skips whole pages of entries; a page may therefore start or end in the middle of a
            // multi-page document.
            var returnFiles = filesWithPages.Skip(hopCount).Take(pageSize).ToArray();
            
            var result = new GetFilesResponse
            {
                Total = filesWithPages.Count,
                Page = page,
                NextPage = page >= (totalPages - 1) ? -1 : ++page,
                PageSize = pageSize,
                Items = returnFiles.Select(x =>
                    GetGalleryItem(x.FileInfo, x.PageIndex, path, true, userId, svgAction)
                    ).ToArray()
            };

            return result;
        }

        /// <summary>
        /// Takes at most maxFileCount files (all when it is not positive) before their pages are read.
        /// </summary>
        private IEnumerable<FileWithPages> GetFilesWithPagesLimited(IEnumerable<FileInfo> files, int maxFileCount = -1)
        {
            var limitFiles = maxFileCount > 0 ? files.Take(maxFileCount) : files;
            return GetFilesWithPages(limitFiles);
        }

        /// <summary>
        /// Lazy iterator: metadata is refreshed only as the caller enumerates. A file whose
        /// metadata update throws is logged and left out. Every other file yields page 0 and then
        /// pages 1..PageCount-1, so PageCount 3 yields 0, 1 and 2, and PageCount 0 or 1 yields only
        /// page 0.
        /// </summary>
        private IEnumerable<FileWithPages> GetFilesWithPages(IEnumerable<FileInfo> files)
        {
            foreach (var fileInfo in files)
            {
                MetaData fileMeta;

                try
                {
                    fileMeta = _metaDataCache.UpdateMetadata(fileInfo.FullName);
                }
                catch (Exception e)
                {
                    _logger.Error(e, e.Message);
                    continue;
                }

                yield return new FileWithPages { FileInfo = fileInfo, PageIndex = 0 };

                if (fileMeta.PageCount > 1)
                {
                    for (var i = 1; i < fileMeta.PageCount; i++)
                    {
                        yield return new FileWithPages { FileInfo = fileInfo, PageIndex = i };
                    }
                }
            }
        }

        /// <summary>
        /// Builds the item's URL back to the Files route. Example: path "a\b" and file "x#1.png"
        /// become "a/b/x%231.png"; the '#' is encoded so it is not read as a URL fragment. The same
        /// URL is used for both the original and the preview.
        /// </summary>
        private GalleryItem GetGalleryItem(FileInfo file, int pageIndex, string path, bool isUserImage,
            string userId = null, ImagePickerController.SvgActionMode svgAction = ImagePickerController.SvgActionMode.Vector)
        {
            var metaData = _metaDataCache.UpdateMetadata(file.FullName);

            var fileName = Path.Combine(path ?? "", file.Name).Replace('\\', '/').Replace("#", HttpUtility.UrlEncode("#"));
            var previewUrl = UrlUtil.GetApplicationUrl() + $"/api/Gallery/Private/{userId}/files/{fileName}";

            // Page 0 gets no query, so GetFile falls back to its default pageIndex of 0.
            if (pageIndex > 0)
            {
                previewUrl += $"?pageIndex={pageIndex}";
            }

            return ImagePickerController.CreateGalleryItem(metaData, file.Name, previewUrl, previewUrl, isUserImage,
                userId, path, svgAction, pageIndex);
        }

        /// <summary>
        /// Saves every file in the multipart request into the target folder and returns them as
        /// gallery items. Only a read lock is taken, so uploads can run alongside other file
        /// actions. Same-named files for the same user are serialized by the named lock. A save
        /// failure deletes the files this request already saved and responds with 500.
        /// </summary>
        [HttpPost]
        [ActionName("Files")]
        public GetFilesResponse UploadUserFiles(
            string userId,
            bool overwriteExistingFiles = false,
            int? rasterizeDpi = null,
            string path = null,
            ImagePickerController.SvgActionMode svgAction = ImagePickerController.SvgActionMode.Vector
        )
        {
            ReaderWriterLockSlim folderLock = null;

            try
            {
                folderLock = UserController.GetFolderLock(userId);
                folderLock.EnterReadLock();

                var imageFolder = UserDataPathResolver.GetImageFolderPath(userId);
                var folder = path != null ? Path.Combine(imageFolder, path) : imageFolder;

                // IsWithinFolder rejects a path such as "..\other" that resolves outside the
                // user's folder; this gets the same 404 as a missing folder.
                if (!IsWithinFolder(imageFolder, folder) || !Directory.Exists(folder))
                {
                    throw ControllerHelper.CreateHttpResponseException("Folder does not exist", HttpStatusCode.NotFound);
                }

                // Uploaded files are read from the ASP.NET HttpContext instead of the Web API
                // request message.
                var context = new HttpContextWrapper(HttpContext.Current);

                var generatedFiles = new List<string>();

                for (var i = 0; i < context.Request.Files.Count; i++)
                {
                    var uploadedFile = context.Request.Files[i];

                    if (uploadedFile == null || uploadedFile.ContentLength <= 0)
                    {
                        throw ControllerHelper.CreateHttpResponseException("Invalid file", HttpStatusCode.BadRequest);
                    }

                    // Path.GetFileName drops any directory part that the client sent with the
                    // name, so only the bare file name reaches the save.
                    var fileName = Path.GetFileName(uploadedFile.FileName);

                    try
                    {
                        // The key is lowercased, so "Photo.PNG" and "photo.png" from the same user
                        // share one lock, matching case-insensitive file names.
                        var lockName = $"{userId.ToLowerInvariant()}_{fileName?.ToLowerInvariant()}";

                        lock (_namedLocker.GetOrAddLock(lockName))
                        {
                            // The returned saved path is recorded for rollback and for the
                            // response, and its metadata is refreshed right away so later listings
                            // find it.
                            var saveFileResult = _imagePickerController.SaveImage(uploadedFile, fileName, folder, overwriteExistingFiles);
                            generatedFiles.Add(saveFileResult);
                            _metaDataCache.UpdateMetadata(saveFileResult);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);

                        // Rollback covers only files saved earlier in this same request.
                        foreach (var gf in generatedFiles)
                        {
                            File.Delete(gf);
                        }

                        throw ControllerHelper.CreateHttpResponseException($"Error while uploading file: {e.Message}", HttpStatusCode.InternalServerError);
                    }
                }

                // Saved files are expanded per page, and PageSize equals Total, so every uploaded
                // item comes back on a single page 0.
                var files = GetFilesWithPages(generatedFiles.Select(x=> new FileInfo(x))).ToList();

                var response = new GetFilesResponse
                {
                    Success = true,
                    Total = files.Count,
                    Page = 0,
                    PageSize = files.Count,
                    Items = files.Select(x =>
                        GetGalleryItem(x.FileInfo, x.PageIndex, path, true, userId, svgAction)).ToArray()
                };

                return response;
            }
            finally
            {
                folderLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Deletes one file under the read lock: an empty itemPath gives 400, a missing file 404,
        /// success a JSON body with the deleted file's name.
        /// </summary>
        [HttpDelete]
        [ActionName("Files")]
        public HttpResponseMessage DeleteUserFile(
            string userId,
            string itemPath
        )
        {
            var itemStorageId = itemPath;

            if (string.IsNullOrEmpty(itemStorageId))
            {
                return ControllerHelper.ErrorMessageToResponse("File path required", HttpStatusCode.BadRequest);
            }

            var folderLock = UserController.GetFolderLock(userId);
            folderLock.EnterReadLock();

            try
            {
                itemStorageId = PathUtils.NormalizePath(itemStorageId);
                var filePath = Path.Combine(UserDataPathResolver.GetImageFolderPath(userId), itemStorageId);

                if (File.Exists(filePath))
                {
                    var fileInfo = new FileInfo(filePath);
                    File.Delete(filePath);
                    return ControllerHelper.ObjectToJsonResponse(new { Success = true, FileName = fileInfo.Name });
                }

                return ControllerHelper.ErrorMessageToResponse("File not found", HttpStatusCode.NotFound);
            }
            finally
            {
                folderLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Renames and/or moves a file. Either name or path must be given. The target is built by
        /// GetNewPath and must stay inside the user's folder. Missing destination folders are
        /// created. An existing target gives 409 unless overwrite is set.
        /// </summary>
        [HttpPut]
        [ActionName("Files")]
        public HttpResponseMessage ChangeUserFile(
          string userId,
          string itemPath,
          string name = null,
          string path = null,
          bool overwrite = false
        )
        {
            var itemStorageId = itemPath;

            if (string.IsNullOrEmpty(itemStorageId))
            {
                return ControllerHelper.ErrorMessageToResponse("File path required", HttpStatusCode.BadRequest);
            }

            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(path))
            {
                return ControllerHelper.ErrorMessageToResponse("Either name or path must be provided", HttpStatusCode.BadRequest);
            }

            var folderLock = UserController.GetFolderLock(userId);
            folderLock.EnterReadLock();
            try
            {
                itemStorageId = PathUtils.NormalizePath(itemStorageId);
                path = PathUtils.NormalizePath(path);

                var imageFolder = UserDataPathResolver.GetImageFolderPath(userId);
                var oldFilePath = Path.Combine(imageFolder, itemStorageId);

                if (!File.Exists(oldFilePath))
                {
                    return ControllerHelper.ErrorMessageToResponse("File not found", HttpStatusCode.NotFound);
                }
                // Example: itemStorageId "a\b.png" with name "c.png" and no path gives "a\c.png";
                // with path "x" and no name it gives "x\b.png".
                var newFilePath = Path.Combine(imageFolder, GetNewPath(itemStorageId, name, path));

                if (!IsWithinFolder(imageFolder, newFilePath))
                {
                    return ControllerHelper.ErrorMessageToResponse("Invalid file path", HttpStatusCode.BadRequest);
                }

                if (!string.IsNullOrEmpty(path))
                {
                    // Destination folders are created before the conflict check, so they can
                    // remain even when the move is then refused.
                    CreatePathIfNotExists(imageFolder, path);
                }

                if (File.Exists(newFilePath) && !overwrite)
                {
                    return ControllerHelper.ErrorMessageToResponse(
                        "Can not move or rename the file because a file with the same name already exists",
                        HttpStatusCode.Conflict);
                }

                // File.Move does not replace an existing target, so with overwrite set the old
                // target is deleted first.
                if (File.Exists(newFilePath))
                {
                    File.Delete(newFilePath);
                }


                File.Move(oldFilePath, newFilePath);

                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            finally
            {
                folderLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Creates name under the optional path inside the user's folder, holding the write lock.
        /// An empty name gives 400, a path outside the folder 400, an existing folder 409.
        /// </summary>
        [HttpPost]
        [ActionName("Folders")]
        public HttpResponseMessage CreateFolder(
            string userId,
            string name = null,
            string path = null
        )
        {
            if (string.IsNullOrEmpty(name))
            {
                return ControllerHelper.ErrorMessageToResponse("The Name parameter is required", HttpStatusCode.BadRequest);
            }

            ReaderWriterLockSlim folderLock = null;

            try
            {
                folderLock = UserController.GetFolderLock(userId);
                folderLock.EnterWriteLock();

                var imageFolder = UserDataPathResolver.GetImageFolderPath(userId);
                var pathToCreate = path != null ? Path.Combine(path, name) : name;

                if (!IsWithinFolder(imageFolder, Path.Combine(imageFolder, pathToCreate)))
                {
                    return ControllerHelper.ErrorMessageToResponse("Invalid folder path", HttpStatusCode.BadRequest);
                }

                if (Directory.Exists(Path.Combine(imageFolder, pathToCreate)))
                {
                    return ControllerHelper.ErrorMessageToResponse("Folder already exists", HttpStatusCode.Conflict);
                }

                CreatePathIfNotExists(imageFolder, pathToCreate);

                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            finally
            {
                // folderLock stays null if GetFolderLock throws, so the null-conditional call
                // prevents a second exception in finally.
                folderLock?.ExitWriteLock();
            }
        }

        /// <summary>
        /// Deletes a folder and everything under it, holding the write lock. An empty itemPath
        /// would name the root folder and is refused with 400.
        /// </summary>
        [HttpDelete]
        [ActionName("Folders")]
        public HttpResponseMessage DeleteFolder(
            string userId,
            string itemPath
        )
        {
            var itemStorageId = itemPath;

            if (string.IsNullOrEmpty(itemStorageId))
            {
                return ControllerHelper.ErrorMessageToResponse("The root folder cannot be deleted", HttpStatusCode.BadRequest);
            }

            ReaderWriterLockSlim folderLock = null;

            try
            {
                folderLock = UserController.GetFolderLock(userId);
                folderLock.EnterWriteLock();

                var imageFolder = UserDataPathResolver.GetImageFolderPath(userId);
                var directoryToDelete = Path.Combine(imageFolder, itemStorageId);

                if (!IsWithinFolder(imageFolder, directoryToDelete) || !Directory.Exists(directoryToDelete))
                {
                    return ControllerHelper.ErrorMessageToResponse("Folder does not exist", HttpStatusCode.NotFound);
                }

                Directory.Delete(directoryToDelete, recursive: true);
                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            finally
            {
                folderLock?.ExitWriteLock();
            }
        }

        /// <summary>
        /// Pages the direct subfolders of path, leaving out any folder named "thumb" in any letter
        /// case. pageSize is capped at 100 and a negative page becomes 0.
        /// </summary>
        [HttpGet]
        [ActionName("Folders")]
        public GetFoldersResponse GetFolders(
            string userId,
            string path = null,
            int pageSize = 20,
            int page = 0,
            FolderOrderBy? orderBy = null,
            bool orderByDescending = false)
        {
            if (pageSize > 100)
            {
                pageSize = 100;
            }

            if (page < 0)
            {
                page = 0;
            }

            // A null orderBy becomes the enum's default value; any value other than Date sorts by
            // name.
            orderBy = orderBy ?? default(FolderOrderBy);

            var imageFolder = UserDataPathResolver.GetImageFolderPath(userId);
            var folderToGetDirectoriesFrom = path != null ? Path.Combine(imageFolder, path) : imageFolder;

            if (!IsWithinFolder(imageFolder, folderToGetDirectoriesFrom) || !Directory.Exists(folderToGetDirectoriesFrom))
            {
                throw ControllerHelper.CreateHttpResponseException("Folder does not exist", HttpStatusCode.NotFound);
            }

            var hopCount = pageSize * page;
            var directories = Directory.EnumerateDirectories(folderToGetDirectoriesFrom)
                .Select(x => new DirectoryInfo(x))
                .Where(x => !string.Equals(x.Name, "thumb",
                    StringComparison.CurrentCultureIgnoreCase));

            if (orderBy == FolderOrderBy.Date)
            {
                directories = orderByDescending ? directories.OrderByDescending(x => x.CreationTime) : directories.OrderBy(x => x.CreationTime);
            }
            else
            {
                directories = orderByDescending ? directories.OrderByDescending(x => x.Name) : directories.OrderBy(x => x.Name);
            }

            // directories is a deferred query, so Count and the Skip/Take page each enumerate the
            // file system again.
            var result = new GetFoldersResponse
            {
                Total = directories.Count(),
                Page = page,
                PageSize = pageSize,
                Folders = directories.Skip(hopCount).Take(pageSize).Select(GetFolderItem).ToArray()
            };

            return result;
        }

        /// <summary>
        /// Renames and/or moves a folder under the write lock. Source and target must lie inside
        /// the user's folder, must differ, and the target must not exist yet. An IOException from
        /// the move is logged and reported as 409.
        /// </summary>
        [HttpPut]
        [ActionName("Folders")]
        public HttpResponseMessage ChangeFolder(
            string userId,
            string itemPath,
            string name = null,
            string path = null
            )
        {
            var itemStorageId = itemPath;

            if (string.IsNullOrEmpty(itemStorageId))
            {
                return ControllerHelper.ErrorMessageToResponse("Folder path required", HttpStatusCode.BadRequest);
            }

            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(path))
            {
                return ControllerHelper.ErrorMessageToResponse("Either name or path must be provided", HttpStatusCode.BadRequest);
            }

            var folderLock = UserController.GetFolderLock(userId);
            folderLock.EnterWriteLock();

            try
            {
                var imageFolder = UserDataPathResolver.GetImageFolderPath(userId);

                var oldPathAbsolute = Path.Combine(imageFolder, itemStorageId);

                if (!IsWithinFolder(imageFolder, oldPathAbsolute) || !Directory.Exists(oldPathAbsolute))
                {
                    return ControllerHelper.ErrorMessageToResponse("Folder does not exist", HttpStatusCode.NotFound);
                }

                // Example: itemPath "a\b" with name "c" gives "a\c"; with only path "x" it gives
                // "x\b".
                var newPathAbsolute = Path.Combine(imageFolder, GetNewFolderPath(itemStorageId, name, path));

                if (!IsWithinFolder(imageFolder, newPathAbsolute))
                {
                    return ControllerHelper.ErrorMessageToResponse("Invalid folder path", HttpStatusCode.BadRequest);
                }

                if (newPathAbsolute == oldPathAbsolute)
                {
                    return ControllerHelper.ErrorMessageToResponse("New folder name should not be the same as the old one", HttpStatusCode.NotFound);
                }

                if (Directory.Exists(newPathAbsolute))
                {
                    return ControllerHelper.ErrorMessageToResponse("Folder with the same name already exists", HttpStatusCode.Conflict);
                }

                try
                {
                    Directory.Move(oldPathAbsolute, newPathAbsolute);
                }
                catch (IOException e)
                {
                    _logger.Error(e, $"{nameof(PrivateGalleryController)}: got exception while trying to move directory");
                    return ControllerHelper.ErrorMessageToResponse("Unable to move the folder", HttpStatusCode.Conflict);
                }
                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            finally
            {
                folderLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The date is LastWriteTime shifted back by the server's UTC offset in hours, then turned
        /// into a millisecond timestamp and a JSON date string. FileCount counts only the files
        /// directly in the folder, not those in subfolders.
        /// </summary>
        private FolderItem GetFolderItem(DirectoryInfo directory)
        {
            var date = directory.LastWriteTime.AddHours(-TimeUtils.GetServerTimeZoneUtcOffset());
            var timestamp = TimeUtils.MilliTimeStampFromCompEra(date);
            var result = new FolderItem
            {
                Date = TimeUtils.JsonUtcDateString(timestamp),
                Name = directory.Name
            };

            var files = directory.EnumerateFiles();
            result.FileCount = files.Count();


            return result;
        }

        /// <summary>
        /// Builds the path one backslash-separated segment at a time, checking that each prefix
        /// stays inside userFolder before creating it. For "a\b" it checks and creates
        /// userFolder\a, then userFolder\a\b. An escaping segment throws a 400
        /// HttpResponseException.
        /// </summary>
        private void CreatePathIfNotExists(string userFolder, string path)
        {
            var segments = path.Split('\\');

            var createPath = userFolder;

            foreach (var segment in segments)
            {
                createPath = Path.Combine(createPath, segment);

                if (!IsWithinFolder(userFolder, createPath))
                {
                    throw ControllerHelper.CreateHttpResponseException("Invalid folder path", HttpStatusCode.BadRequest);
                }

                if (!Directory.Exists(createPath))
                {
                    Directory.CreateDirectory(createPath);
                }
            }
        }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return string.Equals(full, baseFull, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps the old parent unless path is given and the old name unless name is given; in both
        /// cases the result is relative to the user's folder.
        /// </summary>
        private static string GetNewFolderPath(string oldPath, string name, string path)
        {
            var currentName = Path.GetFileName(oldPath);
            var currentPath = Path.GetDirectoryName(oldPath);
            var newName = string.IsNullOrEmpty(name) ? currentName : name;

            var newPath = Path.Combine(string.IsNullOrEmpty(path) ? currentPath : path, newName);

            return newPath;
        }

        /// <summary>
        /// Splits oldPath into directory and file name by removing the name's length from the end.
        /// Example: "a\b\x.png" gives "a\b\" and then "a\b" once the trailing backslash is trimmed;
        /// a bare "x.png" gives an empty directory.
        /// </summary>
        private static string GetNewPath(string oldPath, string name, string path)
        {
            var oldFileName = Path.GetFileName(oldPath);
            var oldPathWithoutFileName = oldPath.Remove(oldPath.Length - oldFileName.Length);

            if (oldPathWithoutFileName.Length > 0)
            {
                oldPathWithoutFileName = oldPathWithoutFileName.TrimEnd('\\');
            }

            var newName = string.IsNullOrEmpty(name) ? Path.GetFileName(oldPath) : name;

            if (newName == null)
            {
                throw new InvalidOperationException("oldPath must contain file name");
            }

            var newPath = Path.Combine(string.IsNullOrEmpty(path) ? oldPathWithoutFileName : path, newName);
            return newPath;
        }

        /// <summary>
        /// Static so that all controller instances share it; Web API creates a controller per
        /// request, and per-instance locks would not serialize concurrent uploads.
        /// </summary>
        private static readonly NamedLock _namedLocker = new NamedLock();
    }

    /// <summary>
    /// One entry per page of a file; PageIndex 0 is the first page and is yielded even for
    /// single-page files.
    /// </summary>
    internal class FileWithPages
    {
        public int PageIndex { get; set; }
        public FileInfo FileInfo { get; set; }
    }

    /// <summary>
    /// Gallery entry returned to clients in file listings and upload responses;
    /// ImagePickerController.CreateGalleryItem fills it from file metadata and the URLs built here.
    /// </summary>
    public class GalleryItem
    {
        public string StorageId { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public string DateCreated { get; set; }

        public bool EditingEnabled { get; set; }

        public bool IsUserImage { get; set; }

        public bool IsVector { get; set; }

        public string OriginalUrl { get; set; }

        public string PreviewUrl { get; set; }

        public string DeleteUrl { get; set; }

        public int PageIndex { get; set; }

        public string[] LinkedPages { get; set; }
    }

    /// <summary>
    /// Folder entry for GetFolders, with Name, Date and FileCount filled by GetFolderItem.
    /// </summary>
    public class FolderItem
    {
        public string Name { get; set; }
        public string Date { get; set; }
        public string Path { get; set; }
        public int FileCount { get; set; }
    }

    /// <summary>
    /// Response for file listings and uploads. Success defaults to true, and NextPage is -1 when no
    /// page follows.
    /// </summary>
    public class GetFilesResponse
    {
        public bool Success { get; set; } = true;
        public int Total { get; set; }
        public int TotalPages { get; set; }
        public int Page { get; set; }
        public int NextPage { get; set; }
        public int PageSize { get; set; }
        public GalleryItem[] Items { get; set; }
    }

    /// <summary>
    /// Response for GetFolders: Total counts all subfolders except "thumb", while Folders holds
    /// only the requested page.
    /// </summary>
    public class GetFoldersResponse
    {
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public FolderItem[] Folders { get; set; }
    }
}
