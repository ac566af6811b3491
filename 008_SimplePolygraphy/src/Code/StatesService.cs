/*
 * Stores and loads per-user design states, keeping each new save first in a temporary store and
 * writing it to a .st or .sto file on a background queue. SaveState checks the id, puts the state
 * into ITempStateStorage under a per-state write lock and queues SaveStateTask. That task backs up
 * the existing file, serializes the state through SaveStateSync and drops the temp copy, rolling
 * both back on failure. LoadState and GetStateFileBytes look in temporary storage before the disk,
 * so a just-saved state can be read before its file exists. Per-state locks are taken before the
 * user's folder lock, and GetStates reuses a StateInfo cache that saves and deletes invalidate.
 */
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.ExtensionMethods;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using NLog;
using SimplePolygraphy.Code.Controllers;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using SimplePolygraphy.Code.Serialization;


namespace SimplePolygraphy.Code
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    public class StatesService : IStatesService, IRollbackStateStorage
    {
        /// <summary>
        /// Shared by every instance and used only by GetStates to load uncached states in parallel;
        /// the scheduler is built with a concurrency level of 4.
        /// </summary>
        private static readonly TaskFactory _loadStateTaskFactory = new TaskFactory(
            new LimitedConcurrencyLevelTaskScheduler(4));

        private readonly Logger _logger = LogManager.GetLogger("StatesService");

        /// <summary>
        /// Extension of a file with overwrite backup.
        /// </summary>
        private const string BackupExtension = ".backup";

        /// <summary>
        /// Holds each state passed to SaveState until its background task has written it to disk;
        /// LoadState, GetStateFileBytes and StateExists consult it before the state files.
        /// </summary>
        private readonly ITempStateStorage _tempStateStorage;
        private readonly ProtectableFileStorage _protectableFileStorage;


        /// <summary>
        /// Plain and optimized state file extensions; FindStatePath and GetPossibleStatePaths try
        /// StateExtension first, so when both files exist the plain one is used.
        /// </summary>
        public const string StateExtension = "st";
        public const string OptimizedStateExtension = "sto"; // format with StateFileStorage

        /// <summary>
        /// One reader-writer lock per user and state pair, keyed by GetStateLockKey; entries are
        /// only added here, never removed, so every caller for the same pair shares one lock
        /// object.
        /// </summary>
        private readonly ConcurrentDictionary<string, ReaderWriterLockSlim> _stateLocks
            = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        /// <summary>
        /// Upper bound on the length of a state id, used both by the explicit length check and the
        /// regex in ValidateStateName.
        /// </summary>
        private readonly int _stateIdLengthLimit = 36;

        /// <summary>
        /// Background save tasks keyed by GetTaskId; SaveState and DeleteState cancel and wait for
        /// a pending task with the same key before acting, so an older save cannot overwrite a
        /// newer one.
        /// </summary>
        private readonly TaskQueue _saveStateTaskQueue = new TaskQueue();
        /// <summary>
        /// Guards QueueDelayedSaveStateTasks so that a second call throws instead of queuing the
        /// delayed states twice.
        /// </summary>
        private volatile bool _saveStateTasksQueued;

        /// <summary>
        /// Keyed by GetStateInfoCacheId; filled by GetStates and cleared for a state by
        /// SaveStateSync and DeleteState, so a listing never shows data older than the last write
        /// made through this class.
        /// </summary>
        protected readonly ConcurrentDictionary<string, StateInfo> _stateInfoCache = new ConcurrentDictionary<string, StateInfo>();
 
        private readonly StateFileSerializer _stateFileSerializer;
        private readonly IProductArtifactsHelper _artifactsHelper;
        public StatesService(StateFileSerializer stateFileSerializer, IProductArtifactsHelper artifactsHelper, ITempStateStorage tempStorage, ProtectableFileStorage protectableFileStorage)
        {
            _stateFileSerializer = stateFileSerializer;
            _artifactsHelper = artifactsHelper;
            _tempStateStorage = tempStorage;
            _protectableFileStorage = protectableFileStorage;
        }

        /// <summary>
        /// Starts one background pass that takes the delayed temp states, starts periodic clean-up
        /// of the protectable storage, and queues a save task for each userId/stateId pair found.
        /// Each task writes the temp state to its file with SaveStateSync, which takes the folder
        /// read lock but not the per-state lock, and then removes it from temp storage. The outer
        /// call returns as soon as the pass is started.
        /// </summary>
        public void QueueDelayedSaveStateTasks()
        {
            if (_saveStateTasksQueued)
            {
                _logger.ErrorExt("Save state tasks queued already", caller: "QueueDelayedSaveStateTasks");
                throw new InvalidOperationException("Save state tasks queued already");
            }
            _saveStateTasksQueued = true;
            Task.Factory.StartNew(() =>
                {
                    _logger.InfoExt("QueueDelayedSaveStateTasks start", caller: "QueueDelayedSaveStateTasks");
                    var delayedTempStates = _tempStateStorage.GetDelayedTempStates();
                    _logger.InfoExt(string.Format("QueueDelayedSaveStateTasks found {0} delayed temp states.", delayedTempStates.Length), caller: "QueueDelayedSaveStateTasks");

                    _logger.InfoExt("QueueDelayedSaveStateTasks InitializePeriodicCleanUp", caller: "QueueDelayedSaveStateTasks");

                    _protectableFileStorage.InitializePeriodicCleanUp();

                    foreach (var tempState in delayedTempStates)
                    {
                        // Each entry pairs a user id (Key) with a state id (Value).
                        var userId = tempState.Key;
                        var stateId = tempState.Value;
                        
                        _logger.InfoExt(
                            string.Format(
                                "QueueDelayedSaveStateTasks add save state task userId: {0} stateId {1} ", 
                                userId, 
                                stateId), 
                            caller: "QueueDelayedSaveStateTasks");

                        // Uses the same task id as SaveState, so a later SaveState for this pair
                        // cancels or waits for this task before queuing its own.
                        _saveStateTaskQueue.AddTask(GetTaskId(userId, stateId), () =>
                            {
                                _logger.InfoExt(string.Format("QueueDelayedSaveStateTasks Save state taks userId {0} stateId {1} start", userId, stateId),
                                    caller: "QueueDelayedSaveStateTasks");
                                try
                                {
                                    var state = _tempStateStorage.GetState(userId, stateId, false);

                                    // A missing temp state fails the task; the catch below logs it
                                    // and rethrows, and the state is left out of temp storage and
                                    // unsaved.
                                    if (state == null)
                                    {
                                        _logger.ErrorExt(
                                            string.Format(
                                                "State not found in temp state storage! userId = {0}, stateId = {1} Task.Id={2}",
                                                userId,
                                                stateId,
                                                Task.CurrentId),
                                            caller: "QueueDelayedSaveStateTasks");
                                        throw new Exception(
                                            string.Format(
                                                "State not found in temp state storage! userId = {0}, stateId = {1}",
                                                userId,
                                                stateId));
                                    }

                                    _logger.TraceExt(
                                        string.Format(
                                            "QueueSaveStateTask have got (userId={0}, stateId={1}) from TempStateStorage. Task.Id={2}",
                                            userId, stateId, Task.CurrentId),
                                        caller: "QueueDelayedSaveStateTasks");

                                    SaveStateSync(userId, stateId, state);

                                    _logger.TraceExt(
                                        string.Format(
                                            "QueueSaveStateTask will remove (userId={0}, stateId={1}) from TempStateStorage. Task.Id={2}",
                                            userId, stateId, Task.CurrentId),
                                        caller: "QueueDelayedSaveStateTasks");

                                    // Removal comes only after a successful write, so a failed
                                    // save leaves the temp copy in place.
                                    _tempStateStorage.RemoveState(userId, stateId, true);
                                }
                                catch (Exception ex)
                                {
                                    _logger.ErrorExt(ex,
                                        "Exception while executing Save state task for delayed state.",
                                        caller: "QueueDelayedSaveStateTasks");
                                    throw;
                                }
                                finally
                                {
                                    _logger.InfoExt(string.Format("QueueDelayedSaveStateTasks Save state taks userId {0} stateId {1} end", userId, stateId),
                                        caller: "QueueDelayedSaveStateTasks");
                                }
                            });
                    }

                    _logger.InfoExt("QueueDelayedSaveStateTasks end", caller: "QueueDelayedSaveStateTasks");
                });
        }

        /// <summary>
        /// Resolves which owner's state to load: the caller's own state if it exists in temp
        /// storage or on disk, otherwise the master user's state with the same id. For example,
        /// with userId "u1" and no such state for u1 but one for the master user, masterUserProduct
        /// is true and the master's state is returned. If neither exists, a 404 HTTP exception is
        /// thrown. When the caller is the master user, the flag is true as well.
        /// </summary>
        public SpState LoadState(string userId, string stateId, out bool masterUserProduct)
        {
            _logger.TraceExt(string.Format("userId={0}, stateId={1}, masterUserProduct=unassigned", userId, stateId), caller: "LoadState");
            if (!StateExists(userId, stateId))
            {
                if (!StateExists(SpConfiguration.Instance.MasterUserId, stateId))
                {
                    _logger.ErrorExt(
                        string.Format(
                            "State file not found! userId={0}, stateId={1}, masterUserProduct=true",
                            userId,
                            stateId), caller: "LoadState");
                    throw ControllerHelper.CreateHttpResponseException(
                        "The specified state file cannot be found.", HttpStatusCode.NotFound);
                }
                masterUserProduct = true;
                return LoadState(SpConfiguration.Instance.MasterUserId, stateId);
            }
            masterUserProduct = userId == SpConfiguration.Instance.MasterUserId;
            return LoadState(userId, stateId);
        }

        /// <summary>
        /// Takes the per-state read lock and then the user's folder read lock, in the same order as
        /// SaveStateTask, and releases both in reverse order in the finally block.
        /// </summary>
        public SpState LoadState(string userId, string stateId)
        {
            var stateLock = _stateLocks.GetOrAdd(GetStateLockKey(userId, stateId), new ReaderWriterLockSlim());
            stateLock.EnterReadLock();
            _logger.TraceExt(String.Format("Try to load state (userId={0}, stateId={1})", userId, stateId), caller: "LoadState");
            var folderLock = UserController.GetFolderLock(userId);
            folderLock.EnterReadLock();
            try
            {
                // A temp state is the newest version, since SaveState writes it before the file is
                // updated; if the temp store reports the state but returns null, the file on disk
                // is read instead.
                if (_tempStateStorage.StateExists(userId, stateId))
                {
                    var tempState = _tempStateStorage.GetState(userId, stateId, true);
                    if (tempState != null)
                        return tempState;
                }

                bool optimizedState;
                using (var stateStream = OpenStateStream(userId, stateId, out optimizedState))
                {
                    // Optimized (.sto) files need the configured StateFileStorage for
                    // deserialization; plain .st files get null.
                    var storage = optimizedState ? SpConfiguration.Instance.StateFileStorage : null;

                    return _stateFileSerializer.Deserialize(stateStream, storage, optimizedState);
                }
            }
            finally
            {
                folderLock.ExitReadLock();
                stateLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the temp storage's bytes when a temp state exists; otherwise the result of
        /// Md5Utils.ComputeFileId on the state file; null when neither exists. Only the per-state
        /// read lock is taken here, not the folder lock.
        /// </summary>
        public byte[] GetStateFileBytes(string userId, string stateId)
        {
            var stateLock = _stateLocks.GetOrAdd(GetStateLockKey(userId, stateId), new ReaderWriterLockSlim());
            stateLock.EnterReadLock();
            try
            {
                if (_tempStateStorage.StateExists(userId, stateId))
                    return _tempStateStorage.GetStateFileBytes(userId, stateId);

                bool optimized;
                var statePath = FindStatePath(userId, stateId, out optimized);
                if (statePath != null)
                {
                    return Md5Utils.ComputeFileId(statePath);
                }
            }
            finally 
            {
                stateLock.ExitReadLock();
            }
            return null;
        }
        
        /// <summary>
        /// Save state and returns stateId.
        /// </summary>
        /// <param name="userId">The first component of path where the state will be saved.</param>
        /// <param name="state">State instance.</param>
        /// <param name="stateId">Id of state. Used to overwrite the state if stateId specified.</param>
        public string SaveState(string userId, SpState state, string stateId = null)
        {
            _logger.TraceExt(string.Format("(userId={0}, state={1}, stateId={2}) Task.Id={3}", userId, state, stateId, Task.CurrentId), caller: "SaveState");

            // A new id from the model is still checked by ValidateStateName below, like an id
            // supplied by the caller.
            if (stateId == null)
                stateId = CustomersCanvas.Core.Model.State.GenerateId();

            // Validate stateId
            ValidateStateName(userId, stateId);

            string taskId = GetTaskId(userId, stateId);
            // Any queued or running save for the same state is cancelled or finished first, so the
            // write lock below is not contended by that task and its older data cannot land after
            // this call.
            _saveStateTaskQueue.CancelAndWait(taskId);

            ReaderWriterLockSlim stateLock =
                _stateLocks.GetOrAdd(GetStateLockKey(userId, stateId), new ReaderWriterLockSlim());

            stateLock.EnterWriteLock();

            string tempStateRollbackKey = null;

            try
            {
                // The previous temp copy is backed up so it can be restored if adding the new one
                // fails, or later if SaveStateTask fails to write the file.
                if (_tempStateStorage.StateExists(userId, stateId))
                    tempStateRollbackKey = _tempStateStorage.BackupState(userId, stateId);

                _tempStateStorage.AddState(userId, stateId, state);

                // The new content makes rendered hi-res output and proof images stale, so they are
                // removed before the save is queued.
                RemoveCachedStateArtifacts(userId, stateId, state); // Remove hires output and proof images from disk

                // The file write happens later on the queue; the caller gets the id at once and
                // sees the new state through temp storage until the task finishes.
                _saveStateTaskQueue.AddTask(taskId, () => SaveStateTask(userId, stateId, state, tempStateRollbackKey));
            }
            catch (Exception ex)
            {
                _logger.ErrorExt(string.Format("(userId={0}, stateId={1}) Task.Id={2} Failed to add state to TempStateStorage. Exception message={3}", userId, stateId, Task.CurrentId, ex.Message), caller: "SaveState");
                 
                if (tempStateRollbackKey != null)
                    _tempStateStorage.RollbackState(userId, stateId, tempStateRollbackKey);
                // Failures are restored to the previous temp copy and surfaced as an HTTP error; a
                // null rollback key means there was no earlier temp state to restore.
                throw ControllerHelper.CreateHttpResponseException(ex.Message);
            }
            finally
            {
                stateLock.ExitWriteLock();
            }

            return stateId;
        }

        /// <summary>
        /// Background half of SaveState. Holding the state write lock and then the folder write
        /// lock, it moves any existing file to a backup, writes the new file, and drops the temp
        /// copy. On error it restores the previous temp state and the backed-up file, logs the
        /// error and does not rethrow. The finally block deletes whichever backups still exist;
        /// after a rollback the file backup has been moved back, so its removal finds nothing.
        /// </summary>
        private void SaveStateTask(string userId, string stateId, SpState state, string tempStateRollbackKey)
        {
            var logMessageHeader = string.Format("(userId={0}, stateId={1}) Task.Id={2}", userId, stateId, Task.CurrentId);

            ReaderWriterLockSlim stateLock =
                _stateLocks.GetOrAdd(GetStateLockKey(userId, stateId), new ReaderWriterLockSlim());

            stateLock.EnterWriteLock();
            var folderLock = UserController.GetFolderLock(userId);
            folderLock.EnterWriteLock();

            string fileBackupId = null;
            try
            {
                _logger.TraceExt(string.Format("{0}", logMessageHeader), caller: "SaveStateTask");

                // Only the file on disk matters here (checkTempStorage is false), because the temp
                // copy always exists at this point.
                if (StateExists(userId, stateId, false))
                    fileBackupId = BackupState(userId, stateId);

                // useFolderLock is false because this method already holds the folder write lock.
                SaveStateSync(userId, stateId, state, false);

                _logger.TraceExt(string.Format("{0} will remove state from TempStateStorage", logMessageHeader), caller: "SaveStateTask");

                _tempStateStorage.RemoveState(userId, stateId, false);
            }
            catch (Exception ex)
            {
                _logger.ErrorExt(string.Format("{0} failed to save state. Exception message={1}", logMessageHeader, ex.Message), caller: "SaveStateTask");

                if (tempStateRollbackKey != null)
                    _tempStateStorage.RollbackState(userId, stateId, tempStateRollbackKey);

                if (fileBackupId != null)
                    RollbackState(userId, stateId, fileBackupId);
            }
            finally
            {
                if (tempStateRollbackKey != null)
                    _tempStateStorage.RemoveStateBackup(tempStateRollbackKey);
                if (fileBackupId != null)
                    RemoveStateBackup(fileBackupId);
                folderLock.ExitWriteLock();
                stateLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clears FileCache entries derived from this state: the exact hi-res and proof ids built
        /// from the state's product and rendering config, then every entry under the hi-res and
        /// proof storage prefixes, built with an empty name.
        /// </summary>
        private void RemoveCachedStateArtifacts(string userId, string stateId, CustomersCanvas.Core.Model.State state)
        {
            _logger.TraceExt(
                string.Format("userId={0}, stateId={1}, task.Id={2}", userId, stateId, Task.CurrentId),
                caller: "RemoveCachedStateArtifacts");

            foreach (var id in _artifactsHelper.CreateHiResOutputIds(userId, stateId, state.Product, state.RenderingConfig))
                FileCache.RemoveFile(id);
            foreach (var id in _artifactsHelper.CreateProofImageIds(userId, stateId, state.Product, state.RenderingConfig))
                FileCache.RemoveFile(id);
            FileCache.RemoveFilesWithPrefix(_artifactsHelper.GetHiresStorageId(userId, stateId, ""));
            FileCache.RemoveFilesWithPrefix(_artifactsHelper.GetProofStorageId(userId, stateId, ""));
        }


        /// <summary>
        /// Saves state SYNCHRONOUSLY.
        /// </summary>
        /// <param name="userId">The first component of path where the state will be saved.</param>
        /// <param name="state">State instance.</param>
        public string SaveStateSync(string userId, SpState state, bool useFolderLock = true)
        {
            // Convenience overload that always writes a new state under a freshly generated id and
            // returns that id; the id is not passed through ValidateStateName.
            string stateId = CustomersCanvas.Core.Model.State.GenerateId();
            SaveStateSync(userId, stateId, state, useFolderLock);
            return stateId;
        }

        /// <summary>
        /// Writes the state file directly, with no per-state lock and no temp storage. When
        /// StateFileStorageEnabled is set the state goes to a .sto file with the configured
        /// storage, otherwise to a .st file. File.Create replaces an existing file of the same
        /// extension. Callers that already hold the user's folder lock must pass useFolderLock
        /// false.
        /// </summary>
        public void SaveStateSync(string userId, string stateId, SpState state, bool useFolderLock = true)
        {
            _logger.TraceExt(string.Format("Save state sync (userId={0}, stateId={1}, useFolderLock={2}) Task.Id={3}", userId, stateId, useFolderLock, Task.CurrentId), caller: "SaveStateSync");

            var folderLock = UserController.GetFolderLock(userId);
            if (useFolderLock)
                folderLock.EnterReadLock();

            try
            {
                bool optimized = SpConfiguration.Instance.StateFileStorageEnabled;

                using (var stateStream = CreateStateStream(userId, stateId, optimized))
                {
                    var storage = optimized ? SpConfiguration.Instance.StateFileStorage : null;
                    _stateFileSerializer.Serialize(state, stateStream, storage);
                }
                StateInfo _;
                // The cached StateInfo is dropped after every write so GetStates reloads this
                // state on its next call.
                _stateInfoCache.TryRemove(GetStateInfoCacheId(userId, stateId), out _);
            }
            finally
            {
                if (useFolderLock)
                    folderLock.ExitReadLock();
            }

            _logger.TraceExt(string.Format("Save state sync (userId={0}, stateId={1}, useFolderLock={2}) was completed", userId, stateId, useFolderLock), caller: "SaveStateSync");
        }

        /// <summary>
        /// Blocks until every queued save task has completed.
        /// </summary>
        public void WaitAllSaveStateTasks()
        {
            _logger.TraceExt("Waiting while all tasks will be completed", caller: "WaitAllSaveStateTasks");
            _saveStateTaskQueue.WaitAll();
        }

        public void WaitAllSaveStateTasks(string userId)
        {
            _logger.TraceExt(string.Format("WaitAllSaveStateTasks was called with userId={0}", userId), caller: "WaitAllSaveStateTasks");
            // Task ids begin with the user id (see GetTaskId), so this waits for the tasks whose
            // id starts with the given userId.
            _saveStateTaskQueue.WaitAll(s => s.StartsWith(userId));
        }

        /// <summary>
        /// Checks if tempState or non-temp state file exist.
        /// </summary>
        /// <param name="userId">The first component of path where the state will be saved.</param>
        /// <param name="stateId">File name of the state file without extension.</param>
        /// <param name="checkTempStorage">Check temp state storage for temp state.</param>
        public bool StateExists(string userId, string stateId, bool checkTempStorage = true)
        {
            bool tempStateExists = false;
            if (checkTempStorage)
                tempStateExists = _tempStateStorage.StateExists(userId, stateId);
            // Either extension counts; File.Exists is checked for .st first and then .sto,
            // stopping at the first hit.
            return tempStateExists || GetPossibleStatePaths(userId, stateId).Any(File.Exists);
        }

        /// <summary>
        /// Moves the first existing state file (.st before .sto) aside and returns the backup path.
        /// Because the format string adds a dot before BackupExtension, which already starts with
        /// one, "abc.st" becomes "abc.st..backup"; RollbackState strips the same suffix. Throws
        /// when no state file exists.
        /// </summary>
        public string BackupState(string userId, string stateId)
        {
            _logger.TraceExt(string.Format("Backup state (userId={0}, stateId={1}) task.Id={2}", userId, stateId, Task.CurrentId), caller: "BackupState");
            var filePaths = GetPossibleStatePaths(userId, stateId);
            foreach (var filePath in filePaths)
            {
                if (File.Exists(filePath))
                {
                    var backupId = filePath + string.Format(".{0}", BackupExtension);

                    _logger.TraceExt(string.Format("Backup state(userId={0}, stateId={1}) task.Id={2} backup state to backupId={3}",
                        userId, stateId, Task.CurrentId, backupId), caller: "BackupState");

                    File.Move(filePath, backupId);
                    return backupId;
                }
            }

            _logger.WarnExt(string.Format("Failed to create backup for (userId={0}, stateId={1})", userId, stateId), caller: "BackupState");
            throw new Exception(string.Format("Failed to create backup for (userId={0}, stateId={1})", userId, stateId));
        }

        /// <summary>
        /// Moves stateBackup to the place where normal stateId should be.
        /// </summary>
        /// <param name="userId">The first component of path where the state will be saved.</param>
        /// <param name="stateId">File name of the state file without extension.</param>
        /// <param name="backupId">Name of file with backup to rollback.</param>
        public void RollbackState(string userId, string stateId, string backupId)
        {
            _logger.TraceExt(string.Format("Rollback state {0}, userId={1}, backupId={2}, task.Id={3}", stateId, userId, backupId, Task.CurrentId), caller: "RollbackState");

            // A missing backup is treated as an error rather than silently ignored, since the
            // state file may already have been replaced.
            if (!File.Exists(backupId))
            {
                _logger.ErrorExt(string.Format("Backup backupId={0} for (userId={1}, stateId={2}) does't exist", backupId, userId, stateId), caller: "RollbackState");
                throw new InvalidOperationException(string.Format("Backup backupId={0} for (userId={1}, stateId={2}) does't exist", backupId, userId, stateId));
            }
            // Recovers the original file name by removing the suffix added in BackupState; any
            // file already at that name, such as a partly written new one, is deleted first so
            // File.Move does not fail.
            var fileName = backupId.Replace(string.Format(".{0}", BackupExtension), "");
            if (File.Exists(fileName))
                File.Delete(fileName);
            File.Move(backupId, fileName);
        }

        /// <summary>
        /// Deleting a backup that no longer exists is a no-op, which SaveStateTask relies on after
        /// a rollback.
        /// </summary>
        public void RemoveStateBackup(string backupId)
        {
            _logger.TraceExt(String.Format("Remove state backup (backupId={0})", backupId), caller: "RemoveStateBackup");

            if (File.Exists(backupId))
                File.Delete(backupId);
        }

        /// <summary>
        /// Yields the .st path and then the .sto path; GetStatePath validates the id and can throw
        /// for either.
        /// </summary>
        private static IEnumerable<string> GetPossibleStatePaths(string userId, string stateId)
        {
            yield return GetStatePath(userId, stateId, StateExtension);
            yield return GetStatePath(userId, stateId, OptimizedStateExtension);
        }

        /// <summary>
        /// Throws StateServiceException when neither file exists; the caller owns the returned
        /// stream and must dispose it.
        /// </summary>
        private Stream OpenStateStream(string userId, string stateId, out bool optimizedState)
        {
            var filePath = FindStatePath(userId, stateId, out optimizedState);
            if (filePath != null)
                return File.OpenRead(filePath);

            this._logger.ErrorExt(
                string.Format("State {0} for user {1} not found!", stateId, userId),
                caller: "OpenStateStream");
            throw new StateServiceException(string.Format("State {0} for user {1} not found!", stateId, userId));
        }

        /// <summary>
        /// Checks .st before .sto and reports which one was found; returns null with optimizedState
        /// false when neither exists. For "abc", an existing abc.st is returned with optimizedState
        /// false even if abc.sto also exists.
        /// </summary>
        public static string FindStatePath(string userId, string stateId, out bool optimizedState)
        {
            var exts = new[] {StateExtension, OptimizedStateExtension};
            foreach (var ext in exts)
            {
                var path = GetStatePath(userId, stateId, ext);
                if (File.Exists(path))
                {
                    optimizedState = ext == OptimizedStateExtension;
                    return path;
                }
            }
            optimizedState = false;
            return null;
        }

        private Stream CreateStateStream(string userId, string stateId, bool optimized)
        {
            return File.Create(GetStatePath(userId, stateId, optimized ? OptimizedStateExtension : StateExtension));
        }

        /// <summary>
        /// Maps the flag to an extension: true gives "sto", false gives "st".
        /// </summary>
        public static string GetStatePath(string userId, string stateId, bool optimized = false)
        {
            return GetStatePath(userId, stateId, optimized ? OptimizedStateExtension : StateExtension);
        }

        /// <summary>
        /// Builds "&lt;state folder&gt;/&lt;stateId&gt;.&lt;extension&gt;" and rejects blank ids
        /// and any id whose combined path resolves outside the user's state folder. For example, a
        /// stateId of "../other/x" resolves above the folder and throws.
        /// </summary>
        public static string GetStatePath(string userId, string stateId, string extension)
        {
            string dir = UserDataPathResolver.GetStateFolderPath(userId);
            if (String.IsNullOrWhiteSpace(stateId))
                throw new ArgumentException("Parameter stateId cannot be null or an empty string.");
            string name = String.Format("{0}.{1}", stateId, extension);
            string path = Path.Combine(dir, name);
            if (!IsInsideFolder(dir, path))
                throw new ArgumentException("Parameter stateId is incorrect.");
            return path;
        }

        /// <summary>
        /// Both paths are made absolute before comparing, and an empty dir stands for the current
        /// directory. The trailing separator is appended so that a folder such as "/data/u1" does
        /// not accept "/data/u10/x.st" as inside it. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string dir, string path)
        {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lists .st and .sto files in the user's state folder and returns a StateInfo for each,
        /// reusing cached entries and loading the rest in parallel on the shared task factory.
        /// States whose Product is null are skipped and not cached. A state that fails to load is
        /// logged and left out instead of failing the call. Task.WaitAll blocks until every load is
        /// done; results are added under a lock, so their order is not fixed.
        /// </summary>
        public StateInfo[] GetStates(string userId)
        {
            var files = new DirectoryInfo(UserDataPathResolver.GetStateFolderPath(userId)).GetFilesByExtensions(
                String.Format(".{0}", StateExtension),
                String.Format(".{0}", OptimizedStateExtension));
            List<StateInfo> stateInfos = new List<StateInfo>();
            List<Task> tasks = new List<Task>();
            foreach (var stateFile in files)
            {
                var stateId = Path.GetFileNameWithoutExtension(stateFile.Name);
                var stateInfoCacheId = GetStateInfoCacheId(userId, stateId);
                StateInfo stateInfo;
                if (_stateInfoCache.TryGetValue(stateInfoCacheId, out stateInfo))
                {
                    lock (stateInfos)
                        stateInfos.Add(stateInfo);
                    continue;
                }

                tasks.Add(_loadStateTaskFactory.StartNew(
                        () =>
                        {
                            try
                            {
                                var loadedState = LoadState(userId, stateId);
                                if (loadedState.Product == null) 
                                    return;

                                // The time shown is the file's last write time in UTC, formatted
                                // with the general "g" pattern of the current culture.
                                StateInfo info = new StateInfo(stateId, stateFile.LastWriteTimeUtc.ToString("g"), loadedState.Product);

                                lock (stateInfos)
                                    stateInfos.Add(info);
                                // TryAdd keeps an entry another thread may have cached first.
                                _stateInfoCache.TryAdd(stateInfoCacheId, info);
                            }
                            catch (Exception ex)
                            {
                                _logger.ErrorExt(string.Format("GetStates(userId={0}): Failed to get states. Exception message={1}", userId, ex.Message), caller: "GetStates");
                            }
                        }));
            }

            Task.WaitAll(tasks.ToArray());
            return stateInfos.ToArray();
        }

        private static string GetStateInfoCacheId(string userId, string stateId)
        {
            // For example, user "u1" and state "abc" give "u1+abc".
            return string.Format("{0}+{1}", userId, stateId);
        }

        /// <summary>
        /// Drops the cached info, cancels any pending save, removes the temp state and then deletes
        /// the file under the state write lock. Returns true when a file was deleted. When no file
        /// exists it returns whether a temp state existed: a state only ever saved to temp storage
        /// gives true, a wholly unknown id gives false. Delete failures become an HTTP error.
        /// </summary>
        public bool DeleteState(string userId, string stateId)
        {
            StateInfo _;
            _stateInfoCache.TryRemove(GetStateInfoCacheId(userId, stateId), out _);
            _saveStateTaskQueue.CancelAndWait(GetTaskId(userId, stateId));
            var tempStateExists = _tempStateStorage.StateExists(userId, stateId);
            if (tempStateExists)
                _tempStateStorage.RemoveState(userId, stateId);
            bool optimized;
            var state = FindStatePath(userId, stateId, out optimized);
            if (state == null)
                return tempStateExists;

            FileInfo stateFile = new FileInfo(state);

            var stateLock = _stateLocks.GetOrAdd(GetStateLockKey(userId, stateId), new ReaderWriterLockSlim());
            stateLock.EnterWriteLock();
            _logger.TraceExt(string.Format("Try to delete state '{0}', userId={1}", stateId, userId), caller: "DeleteState");

            try
            {
                stateFile.Delete();
                return true;
            }
            catch (Exception ex)
            {
                _logger.ErrorExt(string.Format("Failed to delete state '{0}'. UserId={1}. Task.Id={2}. Exception message={3}", stateId, userId, Task.CurrentId, ex.Message), caller: "DeleteState");
                throw ControllerHelper.CreateHttpResponseException(ex.Message);
            }
            finally
            {
                stateLock.ExitWriteLock();
            }
        }

        private static string GetTaskId(string userId, string stateId)
        {
            // For example, user "u1" and state "abc" give "u1_abc.st"; SaveState, DeleteState and
            // the delayed pass all use this key, so their tasks for one state share an id.
            return string.Format("{0}_{1}.st", userId, stateId);
        }


        private static string GetStateLockKey(string userId, string stateId)
        {
            // For example, user "u1" and state "abc" give "u1_abc".
            return string.Format("{0}_{1}", userId, stateId);
        }

        /// <summary>
        /// Accepts 1 to 36 ASCII letters, digits, underscores and dashes. For example, "order-42_a"
        /// passes, while "a.b" or a 37-character id throws ValidationException. The extra check
        /// against Path.GetInvalidFileNameChars rejects any character the file system would refuse.
        /// </summary>
        private void ValidateStateName(string userId, string overwriteStateId)
        {
            if (string.IsNullOrEmpty(overwriteStateId))
                throw new ValidationException("State name cannot be empty");
            if (overwriteStateId.Length > _stateIdLengthLimit)
                throw new ValidationException(string.Format("State name length cannot be more than {0}", _stateIdLengthLimit));

            var stateNameRegex = string.Format("^[a-zA-Z\\d_\\-]{{1,{0}}}$", _stateIdLengthLimit);
            var stateNameMatch = Regex.Match(overwriteStateId, stateNameRegex);
            var pathChars = Path.GetInvalidFileNameChars();
            if (!stateNameMatch.Success || overwriteStateId.Any(c => pathChars.Contains(c)))
                throw new ValidationException("State name is incorrect. You must use only letters, numbers, underscores and dashes.");
        }
    }
}
