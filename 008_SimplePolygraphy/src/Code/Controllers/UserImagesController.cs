/*
 * Lets clients export, as one zip, the user-uploaded images referenced by saved states, and later
 * send changed images back to replace them. Create loads each requested state, collects its user
 * image storage ids and packs the cached files into an archive with entries named
 * user_state_storageId, then returns a download link; Download serves that cached archive. Upload
 * takes a single file, or a zip whose entry names follow the same pattern, stores each image in
 * the file cache under a new id, points matching image items at it and saves the state again.
 * EnumerateImageItems supplies image items from both the product and its placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.IO;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Threading.Tasks;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// Provides an API for work with user sources.
    /// </summary>
    [ApiKeyAuthorizationFilter]
    public class UserImagesController : ApiController
    {
        private readonly IStatesService _statesService;

        protected IStatesService StatesService
        {
            get { return _statesService; }
        }

        public UserImagesController(IStatesService statesService)
        {
            _statesService = statesService;
        }

        /// <summary>
        /// Creates an zip archive of specified images.
        /// </summary>
        /// <param name="data">User IDs and state IDs of images.</param>
        /// <returns>HTTP response with download URL for created archive.</returns>
        [HttpPost]
        public Task<HttpResponseMessage> Create(UserStatePair[] data)
        {
            // A null or empty list is rejected with 400 before any task is started.
            if (data == null || data.Length == 0)
            {
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest) { ReasonPhrase = "data is null or empty" });
            }

            // The current HttpContext is captured here, on the request thread, so the delegate can
            // still build the application URL when it runs later.
            var httpContext = System.Web.HttpContext.Current;
            return ControllerHelper.GetOrAddLongRunningTask(
                data,
                () =>
                    {
                        // The archive is written to a temporary zip path and then added to the
                        // file cache, whose id forms the download link.
                        var destinationArchivePath = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Common.GetTempFilePath("zip");
                        try
                        {
                            using (var zipFileStream = File.OpenWrite(destinationArchivePath))
                            using (var packedFiles = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
                            {
                                //add all images to archive
                                foreach (var dataItem in data)
                                {
                                    // Storage ids are de-duplicated case-insensitively per state,
                                    // so an image used by several items of one state is packed
                                    // once. The same image used in two states gets two entries.
                                    foreach (var userImageStorageId in
                                        FilterUserImages(dataItem.UserId, dataItem.StateId).Select(item => item.Source.StorageId)
                                        .Distinct(StringComparer.InvariantCultureIgnoreCase))
                                    {
                                        // The entry name joins user id, state id and storage id
                                        // with underscores, the same shape that _imageNameRegex
                                        // splits on upload.
                                        using (var imageStream = packedFiles.CreateEntry(String.Format("{0}_{1}_{2}", dataItem.UserId, dataItem.StateId, userImageStorageId)).Open())
                                        using (var cachedImageStream = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.GetReadStream(userImageStorageId, false))
                                        {
                                            cachedImageStream.CopyTo(imageStream);
                                        }
                                    }
                                }
                            }

                            // add archive to file cache
                            var id = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.AddFile(destinationArchivePath, false);
                            // The returned body is the download URL serialized as a JSON string,
                            // pointing at the Download action with the file cache id.
                            var url = String.Format("{0}/api/userimages/download/{1}", UrlUtil.GetApplicationUrl(httpContext), id);
                            return new HttpResponseMessage(System.Net.HttpStatusCode.OK)
                            {
                                Content = new StringContent(new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(url))
                            };
                        }
                        finally
                        {
                            // This runs after AddFile on success and also after any failure, so
                            // the temporary archive never stays behind.
                            if (File.Exists(destinationArchivePath))
                            {
                                File.Delete(destinationArchivePath);
                            }
                        }
                    }
                );
        }

        /// <summary>
        /// Downloads file with specified id from file cache. 
        /// </summary>
        /// <param name="id">File id.</param>
        /// <returns>HTTP response with file.</returns>
        [HttpGet]
        public Task<HttpResponseMessage> Download(string id)
        {
            // The file id is the task key, and CacheFileToResponse builds the response from the
            // cached file.
            return ControllerHelper.GetOrAddLongRunningTask(
                id,
                () => ControllerHelper.CacheFileToResponse(id, true));
        }

        /// <summary>
        /// Stores an image or several images in zip archive.
        /// </summary>
        /// <returns>HTTP response with status code 200 (OK) if operation has finished successfully or HttpResponseException pointing on error was thrown).</returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Upload()
        {
            // Only multipart bodies are accepted; any other body gets 415.
            if (!Request.Content.IsMimeMultipartContent())
            {
                return new HttpResponseMessage(System.Net.HttpStatusCode.UnsupportedMediaType);
            }

            MultipartMemoryStreamProvider provider = new MultipartMemoryStreamProvider();
            // The whole body is buffered in memory, and only the first part is used; any further
            // parts are ignored.
            await Request.Content.ReadAsMultipartAsync(provider);

            var file = provider.Contents.FirstOrDefault();
            if (file == null)
            {
                return new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest) { ReasonPhrase = "content is empty" };
            }

            // The quoted file name from Content-Disposition decides both the zip check and, for a
            // single image, the user, state and storage ids.
            var fileName = file.Headers.ContentDisposition?.FileName?.Replace("\"", "");
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest) { ReasonPhrase = "content is empty" };
            }

            // The Content-Disposition header is the task key. Inside the delegate, an empty stream
            // is still rejected with 400.
            var response = await ControllerHelper.GetOrAddLongRunningTask(
                    file.Headers.ContentDisposition,
                    () =>
                    {
                        using(var stream = file.ReadAsStreamAsync().Result)
                        {
                            if (stream.Length == 0)
                            {
                                return new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest) { ReasonPhrase = "content is empty" };
                            }
                            UpdateUserImages(stream, fileName);

                            return new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                        }
                    });

            return response;
        }

        /// <summary>
        /// Loads the state and keeps only the image items flagged as user images. Placeholder
        /// content is included through EnumerateImageItems.
        /// </summary>
        private IEnumerable<CustomersCanvas.Core.ProductModel.Items.ImageItem> FilterUserImages(string userId, string stateId)
        {
            return EnumerateImageItems(_statesService.LoadState(userId, stateId).Product).Where(i => i.IsUserImage);
        }

        /// <summary>
        /// Dispatches on the file extension: a .zip is read entry by entry, and anything else is
        /// treated as one image whose file name carries the ids. Names that do not match
        /// _imageNameRegex are skipped without error.
        /// </summary>
        public void UpdateUserImages(System.IO.Stream stream, string fileName)
        {
            var extension = Path.GetExtension(fileName);
            if (string.Equals(extension, ".zip", StringComparison.OrdinalIgnoreCase))
            {
                // Entries are grouped by user and state, so each state is loaded and saved at most
                // once, however many of its images the archive holds.
                var updatingData = new Dictionary<UserStatePair, List<KeyValuePair<string, ZipArchiveEntry>>>();
                using (var inputZip = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    //create dictionary with user state and found images 
                    foreach (var archiveFile in inputZip.Entries)
                    {
                        var match = _imageNameRegex.Match(archiveFile.Name);
                        if (match.Success && match.Groups[1].Success && match.Groups[2].Success && match.Groups[3].Success)
                        {
                            var key = new UserStatePair()
                            {
                                UserId = match.Groups[1].Value,
                                StateId = match.Groups[2].Value
                            };
                            var storageId = match.Groups[3].Value;
                            if (updatingData.ContainsKey(key))
                            {
                                updatingData[key].Add(new KeyValuePair<string, ZipArchiveEntry>(storageId, archiveFile));
                            }
                            else
                            {
                                updatingData.Add(
                                    key,
                                    new List<KeyValuePair<string, ZipArchiveEntry>>()
                                    {
                                        new KeyValuePair<string, ZipArchiveEntry>(storageId, archiveFile)
                                    }
                                );
                            }
                        }
                    }
                    //update images for each found state
                    foreach (var dataItem in updatingData)
                    {
                        var state = _statesService.LoadState(dataItem.Key.UserId, dataItem.Key.StateId);
                        bool isChanged = false;
                        foreach (var auguredImage in dataItem.Value)
                        {
                            // Each entry is copied into a MemoryStream. CopyTo leaves the position
                            // at the end, so the Seek is needed for the stream to be read again
                            // from its start.
                            using (var auguredStream = auguredImage.Value.Open())
                            using (var ms = new System.IO.MemoryStream())
                            {
                                auguredStream.CopyTo(ms);
                                ms.Seek(0, SeekOrigin.Begin);
                                if (UpdateUserImage(state.Product, auguredImage.Key, ms))
                                {
                                    isChanged = true;
                                }
                            }
                        }

                        //replace state if it was updated
                        if (isChanged)
                        {
                            // A state is saved back only if at least one image was processed.
                            // Since UpdateUserImage returns true each time, any group with entries
                            // is saved.
                            OverwriteState(state, dataItem.Key.UserId, dataItem.Key.StateId);
                        }
                    }
                }
            }
            //for not zip archive
            else
            {
                this.UpdateUserImage(stream, fileName);
            }

        }

        /// <summary>
        /// Adds the new image to the file cache under a fresh id, taking the format from the old
        /// storage id's extension without the dot. It then repoints every image item whose storage
        /// id equals the old id, ignoring case, whether or not the item is a user image. It returns
        /// true even when no item matched.
        /// </summary>
        private static bool UpdateUserImage(CustomersCanvas.Core.Model.Product product, string imageId, System.IO.Stream stream)
        {
            var newImageId = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.AddFile(Path.GetExtension(imageId).Substring(1), stream, true);
            var foundItems = EnumerateImageItems(product).Where(i => i.Source.StorageId != null && i.Source.StorageId.Equals(imageId, StringComparison.InvariantCultureIgnoreCase));
            foreach (var userImageItem in foundItems)
            {
                userImageItem.Source.StorageId = newImageId;
            }

            return true;
        }

        /// <summary>
        /// Handles a single uploaded image. With the file name u1_s1_abc.png, the state of user u1
        /// with id s1 is loaded and items stored as abc.png get the new image. A name that does not
        /// match the pattern changes nothing.
        /// </summary>
        private void UpdateUserImage(System.IO.Stream stream, string fileName)
        {
            var match = _imageNameRegex.Match(fileName);
            if (match.Success && match.Groups[1].Success && match.Groups[2].Success && match.Groups[3].Success)
            {
                //update user image
                var userId = match.Groups[1].Value;
                var stateId = match.Groups[2].Value;
                var imageId = match.Groups[3].Value;
                var state = _statesService.LoadState(userId, stateId);

                if (UpdateUserImage(state.Product, imageId, stream))
                {
                    //replace state with new updated image source
                    OverwriteState(state, userId, stateId);
                }
            }
        }

        //replaces a previously saved state with a new one
        private void OverwriteState(Serialization.LongTimeStorage.SpState state, string userId, string stateId)
        {
            //save it to the storage service
            _statesService.SaveState(userId, state, stateId);
        }

        /// <summary>
        /// The pattern is anchored only at the start, so text after a whitespace character is
        /// ignored. For u1_s1_abc.png the groups are u1, s1 and abc.png.
        /// </summary>
        static readonly Regex _imageNameRegex = new Regex("^(\\S+)_(\\S+)_(\\S+)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        /// <summary>
        /// As a struct it gets value equality over both fields, which the grouping dictionary in
        /// UpdateUserImages relies on.
        /// </summary>
        public struct UserStatePair
        {
            public string UserId;
            public string StateId;
        }

        /// <summary>
        /// Returns the product's top-level image items plus every image item that a placeholder
        /// passes to the UpdateFramesAndContent callback, so images inside placeholders are found
        /// too.
        /// </summary>
        private static IEnumerable<CustomersCanvas.Core.ProductModel.Items.ImageItem> EnumerateImageItems(CustomersCanvas.Core.Model.Product product)
        {
            var imageItems = product.AllItems.OfType<CustomersCanvas.Core.ProductModel.Items.ImageItem>().ToList();
            var placeholderItems = product.AllItems.OfType<CustomersCanvas.Core.ProductModel.Items.PlaceholderItem>();
            foreach (var placeholderItem in placeholderItems)
            {
                placeholderItem.UpdateFramesAndContent(contentItem =>
                {
                    var imageItem = contentItem as CustomersCanvas.Core.ProductModel.Items.ImageItem;
                    if (imageItem != null)
                    {
                        imageItems.Add(imageItem);
                    }
                });
            }
            return imageItems;
        }
    }
}
