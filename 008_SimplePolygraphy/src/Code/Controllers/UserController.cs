/*
 * Exposes an API call that merges one user's stored data into another's: the source user's state
 * files and image files are moved into the destination user's folders, and the source user folder
 * is then removed. A shared table of per-user ReaderWriterLockSlim objects guards each user's
 * folders, and other code can take the same lock through GetFolderLock. The request is checked and
 * then run through ControllerHelper.GetOrAddLongRunningTask. The private MergeUsers waits for
 * pending state saves and holds the source's write lock while MoveFolder moves files across
 * recursively.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using NLog;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;

namespace SimplePolygraphy.Code.Controllers
{
    [ApiKeyAuthorizationFilter]
    [RoutePrefix("api/User")]
    public class UserController : ApiController
    {
        public class MergeUsersData
        {
            public string source;

            public string destination;
        }
        private static readonly Logger _logger = LogManager.GetLogger("UserController");

        /// <summary>
        /// There is one lock per user id, created on first request. Because GetOrAdd is keyed by
        /// the exact id string, every caller for the same id gets the same stored lock instance.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> _lockDictionary = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        /// <summary>
        /// Gets a lock object for save state folder and user images folder.
        /// </summary>
        /// <param name="userId"></param>
        public static ReaderWriterLockSlim GetFolderLock(string userId)
        {
            return _lockDictionary.GetOrAdd(userId, key => new ReaderWriterLockSlim());
        }

        private readonly IStatesService _statesService;

        public UserController(IStatesService statesService)
        {
            _statesService = statesService;
        }

        [HttpPost]
        public Task<HttpResponseMessage> MergeUsers(MergeUsersData data)
        {
            // Each of these checks throws a 400 response before any work is queued.
            if (data == null)
            {
                throw ControllerHelper.CreateHttpResponseException("Parameter data cannot be null", HttpStatusCode.BadRequest);
            }
            if (string.IsNullOrWhiteSpace(data.source))
            {
                throw ControllerHelper.CreateHttpResponseException("Source user id cannot be null or an empty string", HttpStatusCode.BadRequest);
            }
            if (string.IsNullOrWhiteSpace(data.destination))
            {
                throw ControllerHelper.CreateHttpResponseException("Destination user id cannot be null or an empty string", HttpStatusCode.BadRequest);
            }

            // The validated request object is the key for the long-running task, and the delegate
            // returns 200 OK once the merge returns.
            return ControllerHelper.GetOrAddLongRunningTask(
                data,
                () =>
                {
                    MergeUsers(data.source, data.destination, _statesService);

                    return new HttpResponseMessage(HttpStatusCode.OK);
                });
        }

        private static void MergeUsers(string source, string destination, IStatesService statesService)
        {
            _logger.Trace("MergeUsers(source={0}, destination={1})", source, destination);

            if (source == destination)
            {
                // Nothing to do.
                return;
            }

            // Pending save tasks for the source are awaited first. Only then is the source's write
            // lock taken, and it is held for the whole move and delete.
            statesService.WaitAllSaveStateTasks(source);
            var folderLock = GetFolderLock(source);
            folderLock.EnterWriteLock();
            try
            {
                var userFolderPath = UserDataPathResolver.GetUserFolderPath(source);

                // A source with no user folder has nothing to merge. The early return still passes
                // through finally, which releases the lock.
                if (!Directory.Exists(userFolderPath))
                {
                    return;
                }

                // The state and image folders are moved in parallel. State files keep their names
                // unless they collide, while image files always get a unique name in the
                // destination.
                var tasks = new[]
                    {
                        Task.Factory.StartNew(() => MoveFolder(UserDataPathResolver.GetStateFolderPath(source), UserDataPathResolver.GetStateFolderPath(destination), false)),
                        Task.Factory.StartNew(() => MoveFolder(UserDataPathResolver.GetImageFolderPath(source), UserDataPathResolver.GetImageFolderPath(destination), true))
                    };
                try
                {
                    // The source user folder is deleted only after both moves finish. If either
                    // task fails, WaitAll throws, the folder is left in place and the caller gets
                    // a 500 response.
                    Task.WaitAll(tasks);

                    _logger.Trace("MergeUsers: delete source user folder {0}.", userFolderPath);
                    Directory.Delete(UserDataPathResolver.GetUserFolderPath(source), true);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Unable to merge user {0} to {1}", source, destination);
                    throw ControllerHelper.CreateHttpResponseException(
                        String.Format("Unable to merge user {0} to {1}", source, destination),
                        HttpStatusCode.InternalServerError);
                }
            }
            finally
            {
                folderLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Moves every file of a folder into the destination, creating the destination if needed.
        /// It then recurses into subfolders, except the image metadata folder, and finally deletes
        /// the source folder with anything left in it, including that metadata folder. Any failure
        /// is logged and rethrown, leaving files that were already moved where they are.
        /// </summary>
        private static void MoveFolder(string sourceFolderPath, string destinationFolderPath, bool useUniqueFileNames)
        {
            _logger.Trace("MoveFolder(sourceFolderPath={0}, destinationFolderPath={1}, useUniqueFileNames={2})", sourceFolderPath, destinationFolderPath, useUniqueFileNames);

            var sourceFolder = new DirectoryInfo(sourceFolderPath);
            if (!sourceFolder.Exists)
            {
                return;    // Nothing to do.
            }
            try
            {
                var destinationFolder = new DirectoryInfo(destinationFolderPath);
                if (!destinationFolder.Exists)
                {
                    Directory.CreateDirectory(destinationFolderPath);
                }

                _logger.Trace("MoveFolder: start moving...");
                foreach (var sourceFile in sourceFolder.EnumerateFiles())
                {
                    string destinationFilePath;
                    if (useUniqueFileNames)
                    {
                        destinationFilePath = SimplePolygraphy.Controllers.ImagePickerController.GetUniqueFilePath(destinationFolder.FullName, sourceFile.Name);
                    }
                    else
                    {
                        destinationFilePath = Path.Combine(destinationFolder.FullName, sourceFile.Name);
                        if (File.Exists(destinationFilePath))
                        {
                            // Two state files with the same name shouldn't be; the source's one is kept under a unique name.
                            destinationFilePath = SimplePolygraphy.Controllers.ImagePickerController.GetUniqueFilePath(destinationFolder.FullName, sourceFile.Name);
                        }
                    }
                    sourceFile.MoveTo(destinationFilePath);
                }
                foreach (var sourceSubFolder in sourceFolder.EnumerateDirectories())
                {
                    if (sourceSubFolder.Name != ImagePicker.Cache.MetadataDirectoryName)    // Image metadata is kept by file name, which the move may change: it is made again.
                    {
                        // Subfolders are merged recursively with the same naming rule, so a
                        // subfolder present for both users is filled rather than replaced.
                        MoveFolder(sourceSubFolder.FullName, Path.Combine(destinationFolder.FullName, sourceSubFolder.Name), useUniqueFileNames);
                    }
                }
                _logger.Trace("MoveFolder: finish moving...");

                _logger.Trace("MoveFolder: delete source folder {0}.", sourceFolderPath);
                sourceFolder.Delete(true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to move folder {0} to {1}", sourceFolderPath, destinationFolderPath);
                throw;
            }
        }
    }

}
