/*
 * Caches metadata about images: files in user data folders, and images fetched over the web, with
 * copies kept in the library's file cache. For a local file, a ".meta" file is kept in a "thumb"
 * subfolder beside it. UpdateMetadata first refreshes a demo user's activity timestamp. It then
 * reuses the saved metadata if it still matches the source file and the cached copy still exists;
 * otherwise it caches the file again and saves fresh metadata. Web images are downloaded into the
 * file cache under a new GUID id, and their format is detected from the content or taken from the
 * URL extension. CleanUp removes "demo_" folders whose timestamp is older than a timeout given in
 * minutes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.ProductModel.Items;
using NLog;
using SimplePolygraphy.Controllers;
using Path = System.IO.Path;

namespace SimplePolygraphy.Code.ImagePicker
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    public class Cache: IMetaDataCache
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Thrown for cache failures, usually with the failing exception attached as the inner
        /// exception.
        /// </summary>
        public class CacheException: Exception
        {
            public CacheException()
            {
            }

            public CacheException(string message) : base(message)
            {
            }

            public CacheException(string message, Exception innerException) : base(message, innerException)
            {
            }

            protected CacheException(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            }
        }

        /// <summary>
        /// Subfolder name beside each source file that holds its metadata; for example,
        /// "images/a.png" gets "images/thumb/a.png.meta".
        /// </summary>
        public const string MetadataDirectoryName = "thumb";
        private const string _metadataExtension = ".meta";
        private const string _defaultExtension = "jpg";
        /// <summary>
        /// Name of the marker file in a demo user folder. UpdateTimestamp rewrites it, and CleanUp
        /// reads its last write time.
        /// </summary>
        private const string _timeStamp = "timestamp";

        private readonly IRemoteSourceConfigurationService _remoteSourceConfigurationService;

        public Cache(IRemoteSourceConfigurationService remoteSourceConfigurationService)
        {
            _remoteSourceConfigurationService = remoteSourceConfigurationService;
        }

        /// <summary>
        /// Only direct subfolders of the user data folder whose names start with "demo_" are
        /// checked, and a folder without a timestamp file is never removed. For example, with
        /// timeout 30 and a timestamp written 45 minutes ago, the folder is deleted. The first
        /// failure stops the loop and is wrapped in CacheException, so later folders wait for the
        /// next call.
        /// </summary>
        public void CleanUp(int timeout)
        {
            try {
                foreach (string d in Directory.GetDirectories(SpConfiguration.Instance.UserDataFolderAbsolutePath).Where(d => Path.GetFileName(d).StartsWith("demo_")))
                {
                    string timestampFile = Path.Combine(d, _timeStamp);
                    if (File.Exists(timestampFile)) {
                        DateTime time = File.GetLastWriteTime(timestampFile);
                        if (DateTime.Now.Subtract(time) > new TimeSpan(0, timeout, 0)) {
                            Directory.Delete(d, true);
                        }
                    }
                }
            } catch (Exception e) {
                throw new CacheException("Unable to cleanup user cache", e);
            }
        }

        public Task<ImageMetaData> GetWebImageMetaAsync(string url, string assetSourceName = null, AssetSourceParams assetSourceParams = null)
        {
            return GetWebImageMetaCoreAsync(false, url, assetSourceName, assetSourceParams);
        }

        public ImageMetaData GetWebImageMeta(string url, string assetSourceName = null, AssetSourceParams assetSourceParams = null)
        {
            // Passing sync=true makes the core use the blocking OpenRead. GetAwaiter().GetResult()
            // then rethrows the original exception rather than an AggregateException.
            return GetWebImageMetaCoreAsync(true, url, assetSourceName, assetSourceParams).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private async Task<ImageMetaData> GetWebImageMetaCoreAsync(bool sync, string url, string assetSourceName = null, AssetSourceParams assetSourceParams = null)
        {
            try {
                RemoteSourceConfiguration remoteSourceConfiguration = _remoteSourceConfigurationService.GetRemoteSourceConfiguration();

                // Configured parameters for a known source name are merged with the caller's. A
                // null or unknown name leaves the caller's parameters as passed, possibly null.
                if (assetSourceName != null && 
                    remoteSourceConfiguration.AssetSourceParams != null &&
                    remoteSourceConfiguration.AssetSourceParams.ContainsKey(assetSourceName)) {
                    assetSourceParams = AssetSourceParams.Merge(assetSourceParams, remoteSourceConfiguration.AssetSourceParams[assetSourceName]);
                }

                using (WebClient webClient = new WebClient()) {
                    // Applied before resolving the URI, so any BaseAddress the parameters set is
                    // available to GetWebImageUri for relative URLs.
                    assetSourceParams?.Apply(webClient);
                    Uri requestUri = GetWebImageUri(webClient, url);
                    using (Stream stream = sync ? webClient.OpenRead(requestUri): await webClient.OpenReadTaskAsync(requestUri))
                    {
                        string storageId = Guid.NewGuid().ToString();
                        // The downloaded content is copied into the file cache under a fresh GUID,
                        // which becomes the returned storage id.
                        FileCache.AddFileWithId(storageId, stream, true);

                        FileFormat fileFormat;
                        // The format is detected from the cached copy, because the network stream
                        // has already been read to its end.
                        using (Stream cached = FileCache.GetReadStream(storageId, false))
                            fileFormat = ImageReader.RecognizeFormat(cached);

                        // Falls back to the URL extension; for example, ".../logo.svg" gives
                        // "svg", parsed case-insensitively to FileFormat.Svg. A failed parse
                        // leaves the enum's default value.
                        if (fileFormat == FileFormat.Unknown) {
                            string extension = Path.GetExtension(url);
                            if (extension.StartsWith(".")) extension = extension.Substring(1);

                            Enum.TryParse(extension, true, out fileFormat);
                        }

                        bool vectorContentIsSupported = ImageVObject.VectorContentSupported(fileFormat, null);
                        return ImageMetaData.Create(storageId, "tmp", 0, vectorContentIsSupported);
                    }
                }
            }
            catch (Exception e) {
                // Logs the error and rethrows the original exception unchanged. Callers therefore
                // see the real exception type, or the CacheException from GetWebImageUri.
                _logger.Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// An absolute URL is used as is; a relative one is resolved against BaseAddress only when
        /// one is set. Anything that is not http or https, or that cannot be resolved, throws
        /// CacheException, for example a file: URL or a relative path with no base.
        /// </summary>
        private static Uri GetWebImageUri(WebClient webClient, string url)
        {
            Uri requestUri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out requestUri) && !string.IsNullOrEmpty(webClient.BaseAddress)) {
                Uri.TryCreate(new Uri(webClient.BaseAddress), url, out requestUri);
            }

            if (requestUri == null || (requestUri.Scheme != Uri.UriSchemeHttp && requestUri.Scheme != Uri.UriSchemeHttps)) {
                throw new CacheException("Unsupported image URL: " + url);
            }

            return requestUri;
        }

        /// <summary>
        /// A directory that does not exist is not an error; any failure during deletion is wrapped
        /// in CacheException.
        /// </summary>
        public void DeleteUserDirectory(string userId)
        {
            try {
                string userDataDir = UserDataPathResolver.GetUserFolderPath(userId);
                if (Directory.Exists(userDataDir)) {
                    Directory.Delete(userDataDir, true);
                }
            } catch (Exception e) {
                throw new CacheException("Unable to delete user directory", e);
            }
        }

        /// <summary>
        /// Returns a read stream over the cached copy; the caller must dispose it.
        /// </summary>
        public Stream GetFile(string storageId)
        {
            return FileCache.GetReadStream(storageId, false);
        }

        /// <summary>
        /// The timestamp is refreshed first, so a deletion counts as demo-user activity. The source
        /// is deleted before its metadata, so if the source deletion fails the metadata stays. IO
        /// and access errors are logged and wrapped; any other exception propagates as is.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            if (!File.Exists(filePath)) {
                throw new CacheException("Source file not found");
            }

            UpdateTimestamp(filePath);

            try {
                File.Delete(filePath);
                File.Delete(GetMetadataPath(filePath));
            } catch (Exception e) {
                if (e is IOException || e is UnauthorizedAccessException) {
                    _logger.Error(e, e.Message);
                    throw new CacheException("Unable delete file: " + e.Message, e);
                } else {
                    throw;
                }
            }
        }

        /// <summary>
        /// Best effort: any failure is only logged as a warning. Computing the path may create the
        /// thumb folder.
        /// </summary>
        public void DeleteMetadata(string filePath)
        {
            try {
                File.Delete(GetMetadataPath(filePath));
            }
            catch (Exception e) {
                _logger.Warn("Unable to delete metadata file: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the saved metadata while it is still valid; otherwise CacheFile rebuilds it.
        /// CacheFile reports failures by throwing, not by returning null.
        /// </summary>
        public MetaData UpdateMetadata(string filePath)
        {
            if (!File.Exists(filePath)) {
                throw new CacheException("Source file not found");
            }

            UpdateTimestamp(filePath);
            return GetMetadata(filePath) ?? CacheFile(filePath);
        }

        public ImageMetaData GetImageMetaData(string filePath)
        {
            MetaData metaData = UpdateMetadata(filePath);
            if (metaData == null) {
                return null;
            }

            // Width and Height are truncated to int for the size.
            return new ImageMetaData
            {
                Size = new AvoSize((int) metaData.Width, (int) metaData.Height),
                StorageId = metaData.SourceStorageId
            };
        }

        /// <summary>
        /// Expects layout &lt;UserDataFolder&gt;/demo_x/&lt;subfolder&gt;/file. For example,
        /// ".../userdata/demo_42/images/a.png" touches ".../userdata/demo_42/timestamp" when the
        /// configured folder name is "userdata". File.Create truncates the file and updates its
        /// write time, and Close releases the handle at once.
        /// </summary>
        private void UpdateTimestamp(string filePath)
        {
            try {
                DirectoryInfo userDataDirInfo = new DirectoryInfo(Path.GetDirectoryName(filePath)).Parent;
                if (userDataDirInfo.Parent.Name == SpConfiguration.Instance.UserDataFolder && userDataDirInfo.Name.StartsWith("demo_")) {
                    File.Create(Path.Combine(userDataDirInfo.FullName, _timeStamp)).Close();
                }
            } catch (Exception e) {
                throw new CacheException("Unable to update timestamp file", e);
            }
        }

        /// <summary>
        /// Returns null when the meta file is missing, could not be parsed, is stale, or refers to
        /// a cached copy that is gone; UpdateMetadata then rebuilds it. Only IO errors while
        /// reading are thrown, as CacheException.
        /// </summary>
        private MetaData GetMetadata(string filePath)
        {
            MetaData metaData = null;
            string metadataFilePath = GetMetadataPath(filePath);
            
            if (!File.Exists(metadataFilePath)) {
                return null;
            }

            try {
                metaData = MetaData.LoadFromFile(metadataFilePath);
            }
            catch (Exception e) {
                if (e is IOException) {
                    throw new CacheException("Unable to read meta file: " + e.Message, e);
                } else {
                    _logger.Error(e, "meta file corrupted");
                    // Removing the unreadable file lets the next call rebuild it from scratch.
                    File.Delete(metadataFilePath);
                }
            }

            if (metaData != null) {
                if (!IsMetadataCorrect(filePath, metaData)) {
                    metaData = null;
                }
            }

            if (metaData == null) {
                return null;
            }

            // The cached copy may be gone even though the meta file is valid, and the metadata is
            // useless without it.
            if (!IsCached(filePath, metaData)) {
                metaData = null;
            }

            return metaData;
        }

        /// <summary>
        /// The stored DateCreated is compared with the source's last write time, converted exactly
        /// as in CacheFile: shifted by the server UTC offset, then given as a millisecond
        /// timestamp. The 0.0001 tolerance means any change to the file invalidates the metadata.
        /// The editing and vector flags must also match the format detected now.
        /// </summary>
        private static bool IsMetadataCorrect(string filePath, MetaData metadata)
        {
            FileInfo sourceFileInfo = new FileInfo(filePath);
            double sourceFileCreateDate =
                TimeUtils.MilliTimeStampFromCompEra(sourceFileInfo.LastWriteTime.AddHours(-TimeUtils.GetServerTimeZoneUtcOffset()));

            FileFormat sourceFileFormat = ImageReader.RecognizeFormat(filePath);
            if (sourceFileFormat == FileFormat.Unknown) {
                string extension = Path.GetExtension(filePath);
                if (extension.StartsWith(".")) extension = extension.Substring(1);
                Enum.TryParse(extension, true, out sourceFileFormat);
            }

            // SVG metadata with a zero shape width or height is treated as stale, so the shape
            // size gets computed again.
            bool correctSvgShape = sourceFileFormat != FileFormat.Svg || 
                (!Utils.EqualsOfFloatNumbers(metadata.ShapeWidth, 0d, 0.0001) && !Utils.EqualsOfFloatNumbers(metadata.ShapeHeight, 0d, 0.0001));

            bool correctResolution = true;

            // Only JPEG and TIFF files are reopened to compare their pixel dimensions with the
            // stored ones.
            if (sourceFileFormat == FileFormat.Jpeg || sourceFileFormat == FileFormat.Tiff) {
                using (CcImageReader imageReader = new CcImageReader(filePath)) {
                    correctResolution = (int)metadata.Width == imageReader.Width && (int)metadata.Height == imageReader.Height;
                }
            }
            
            return Utils.EqualsOfFloatNumbers(metadata.DateCreated, sourceFileCreateDate, 0.0001) && metadata.EditingEnabled == IsEditingEnabled(sourceFileFormat) &&
                   metadata.IsVector == ImageVObject.VectorContentSupported(sourceFileFormat, null) && correctSvgShape && correctResolution;
        }

        private string GetMetadataPath(string sourceFilePath)
        {
            // Has the side effect of creating the thumb folder. A null directory name gives a
            // relative "thumb" path.
            string metadataDir = Path.Combine(Path.GetDirectoryName(sourceFilePath) ?? "", MetadataDirectoryName);
            if (!Directory.Exists(metadataDir)) {
                try {
                    Directory.CreateDirectory(metadataDir);
                } catch (Exception e) {
                    if (e is IOException || e is UnauthorizedAccessException) {
                        throw new CacheException("Unable create metadata directory: " + e.Message, e);
                    } else {
                        throw;
                    }
                }
            }

            return Path.Combine(metadataDir, Path.GetFileName(sourceFilePath) + _metadataExtension);
        }

        /// <summary>
        /// AddFile runs outside the try, so its errors propagate unwrapped. Inside the try, any
        /// failure deletes the metadata file and is mapped to a CacheException with a message that
        /// names the file, except for unlisted exception types, which are rethrown.
        /// </summary>
        private MetaData CacheFile(string filePath)
        {
            string metadataPath = GetMetadataPath(filePath);
            string sourceStorageId = FileCache.AddFile(filePath, true);

            try {
                var sourceImageParams = FileCache.GetSourceImageParams(sourceStorageId, 0);

                FileFormat sourceFileFormat = sourceImageParams.FileFormat;
                var shapeSize = new Size();

                // calculate shape size
                if (sourceFileFormat == FileFormat.Svg){
                    // For SVG, the shape size comes from the bounds of a shape item built from the
                    // SVG content.
                    using (Stream stream = FileCache.GetReadStream(sourceStorageId, true)) {
                        using (var svgReader = new SvgReader(stream)) {
                            shapeSize = ImagePickerController.CreateShapeItemFromSvg(svgReader)
                                .Bounds.Size.ToSize();
                        }
                    }
                }

                // DateCreated uses the same conversion as IsMetadataCorrect, so freshly saved
                // metadata passes the date check.
                MetaData metadata = new MetaData {
                    Width = sourceImageParams.Width,
                    Height = sourceImageParams.Height,
                    DateCreated = TimeUtils.MilliTimeStampFromCompEra(File.GetLastWriteTime(filePath).AddHours(-TimeUtils.GetServerTimeZoneUtcOffset())),
                    SourceStorageId = sourceStorageId,
                    EditingEnabled = IsEditingEnabled(sourceFileFormat),
                    IsVector = ImageVObject.VectorContentSupported(sourceFileFormat, null),
                    PageCount = GetPageCount(sourceStorageId),
                    ShapeWidth = shapeSize.Width,
                    ShapeHeight = shapeSize.Height
                };
                
                metadata.SaveToFile(metadataPath);
                return metadata;
            }
            catch (Exception e) {
                File.Delete(metadataPath);
                string fName = Path.GetFileName(filePath);
                if (e is IOException || e is UnauthorizedAccessException) {
                    throw new CacheException($"Unable read {fName} file: {e.Message}", e);
                } else if (e is MediaCorruptedException) {
                    throw new CacheException($"File: {fName} is corrupted.", e);
                } else if (e is MediaUnsupportedException) {
                    throw new CacheException($"File: {fName} has unsupported media format.", e);
                } else if (e is GMException || e is ArgumentException) {
                    throw new CacheException($"File: {fName} resize error.", e);
                } else if (e is InvalidOperationException) {
                    // Here the message is the full type name of MetaData rather than a file
                    // description.
                    throw new CacheException(typeof(MetaData).FullName, e);
                } else {
                    throw;
                }
            }
        }

        /// <summary>
        /// True for formats other than PSD and Unknown that have no vector content.
        /// </summary>
        private static bool IsEditingEnabled(FileFormat format)
        {
            return format != FileFormat.Psd && format != FileFormat.Unknown &&
                   !ImageVObject.VectorContentSupported(format, null);
        }

        /// <summary>
        /// Both the source file and its cached copy must still exist.
        /// </summary>
        private static bool IsCached(string filePath, MetaData metadata)
        {
            return File.Exists(filePath) && FileCache.FileExists(metadata.SourceStorageId);
        }

        /// <summary>
        /// Returns the frame count for PDF content; any other format gives 0.
        /// </summary>
        private static int GetPageCount(string sourceStorageId)
        {
            using (var stream = FileCache.GetReadStream(sourceStorageId, false))
            {
                var format = ImageReader.RecognizeFormat(stream);
                if (format == FileFormat.Pdf)
                {
                    using (var pdfReader = new PdfReader(stream))
                    {
                        return pdfReader.Frames.Count;
                    }
                }
            }

            return 0;
        }
    }
}
