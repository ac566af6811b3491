/*
 * Web API endpoints for a user's saved states, guarded by the API key filter. Patch, GetStates,
 * Delete and GetTags delegate to the injected IStatesService. PostState and DownloadState also
 * resolve file paths through static StatesService methods and touch the file system directly.
 * DownloadState holds the user's folder read lock from before it resolves the path until the
 * response is disposed.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Model;
using NLog;
using SimplePolygraphy.Code.StateManagment;
using CustomersCanvas.Core.ExtensionMethods;



namespace SimplePolygraphy.Code.Controllers
{
    [ApiKeyAuthorizationFilter]
    public class StatesController : ApiController
    {
        private readonly IStatesService _statesService;
        private readonly Logger _logger = LogManager.GetLogger("StatesService");

        public StatesController(IStatesService statesService)
        {
            _statesService = statesService;
        }
        
        [HttpPatch]
        public async Task Patch(string userId, string stateId, [FromBody]IStatePatchCommand command)
        {
            var state = _statesService.LoadState(userId, stateId);
            _logger.TraceExt($"Patch state! userId = {userId}, stateId = {stateId}");
            // Load, patch, then save under the same id; if the command throws, SaveState is not
            // reached and the stored state stays as it was.
            await command.Patch(state);
            _statesService.SaveState(userId, state, stateId);
        }

        [HttpGet]
        public StateInfo[] GetStates(string userId)
        {
            return _statesService.GetStates(userId);
        }
        
        [HttpDelete]
        public bool Delete(string userId, string stateId, [FromBody]string data)
        {
            return _statesService.DeleteState(userId, stateId);
        }
        
        [HttpPost]
        public void PostState(string userId, [FromBody] DtoCopyStateParams dtoCopyStateParams, string stateId = null)
        {
            // Source user precedence: CopyFrom.UserId, then CopyFromUser, then the route user, so
            // with both null the copy stays within userId; CopyFrom itself is dereferenced here
            // and must be present.
            var copyFromUserId = dtoCopyStateParams.CopyFrom.UserId ?? dtoCopyStateParams.CopyFromUser ?? userId;
            var copyFromStateId = dtoCopyStateParams.CopyFrom.StateId ?? stateId;
            var overwrite = dtoCopyStateParams.Overwrite;

            if (!_statesService.StateExists(copyFromUserId, copyFromStateId))
            {
                throw ControllerHelper.CreateHttpResponseException($"Source file \"{copyFromStateId}\" not found!", HttpStatusCode.NotFound);
            }
            // The target id defaults to the source id, e.g. stateId null and CopyFrom.StateId "a"
            // copies into userId's "a".
            var targetStateId = stateId ?? copyFromStateId;
            // The existence checks run before any file is touched, so a missing source gives 404
            // and a clash without overwrite gives 400.
            if (!dtoCopyStateParams.Overwrite && _statesService.StateExists(userId, targetStateId))
            {
                throw ControllerHelper.CreateHttpResponseException($"The state \"{targetStateId}\" already exists.", HttpStatusCode.BadRequest);
            }
            // The source's optimized flag picks the destination path, so the copy keeps the same
            // stored form.
            var srcPath = StatesService.FindStatePath(copyFromUserId, copyFromStateId, out var optimized);
            var dstPath = StatesService.GetStatePath(userId, targetStateId, optimized);
            _logger.TraceExt($"Copy state '{copyFromStateId}' from user '{copyFromUserId}' to user '{userId}' with stateId '{stateId}'; overwrite = '{overwrite}'");
            // Equal paths mean copying a file onto itself; deleting first would remove the source.
            if (srcPath != dstPath)
            {
                // As a save replaces it: the target's cached info goes, and its file in either form.
                _statesService.DeleteState(userId, targetStateId);
            }
            File.Copy(srcPath, dstPath, overwrite);
        }

        [HttpGet]
        public HttpResponseMessage DownloadState(string userId, string stateId)
        {
            var fileLock = UserController.GetFolderLock(userId);
            var enterReadLockEvent = new AutoResetEvent(false);
            var exitReadLockEvent = new AutoResetEvent(false);
            // Lock entry and exit both run on this one task thread, which waits between them; the
            // request thread only signals the events.
            Task.Run(() =>
            {
                fileLock.EnterReadLock();
                enterReadLockEvent.Set();
                exitReadLockEvent.WaitOne();
                fileLock.ExitReadLock();
            });
            // Path resolution and the existence check happen only after the read lock is held.
            enterReadLockEvent.WaitOne();
            var path = StatesService.FindStatePath(userId, stateId, out _);
            var fileName = Path.GetFileName(path);
            if (!File.Exists(path))
            {
                // The lock must be released before throwing, or the task would wait forever while
                // still holding it.
                exitReadLockEvent.Set();
                throw ControllerHelper.CreateHttpResponseException("File not found!", HttpStatusCode.NotFound);
            }

            // The MIME type comes from stateId's extension; the read lock is released only when
            // the response is disposed, so holders of the same lock's write side wait until
            // streaming ends.
            return ControllerHelper.StreamToResponse(
                File.OpenRead(path), 
                MimeMapping.GetMimeMapping(stateId), 
                fileName, onResponseDispose: () =>
                {
                  exitReadLockEvent.Set();
                });
        }

        [HttpGet]
        [Route("api/users/{userId}/states/{stateId}/tags")]
        public HttpResponseMessage GetTags(string userId, string stateId)
        {
            var state = _statesService.LoadState(userId, stateId);
            // A product without the user tag key yields a JSON null.
            var tags = state.Product.Tags.ContainsKey(ModelComponent.UserTagKey) ? state.Product.Tags[ModelComponent.UserTagKey] : null;
            return ControllerHelper.ToJsonResponse(tags);
        }
    }
}
