/*
 * Contracts for temporary state storage. ITempStateStorage adds, reads, removes and checks states
 * per user and state id, returns their raw bytes and lists delayed states as key-value pairs. It
 * also inherits file protection flags and the backup and rollback contract.
 */
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using System.Collections.Generic;

namespace SimplePolygraphy.Code
{
    public interface ITempStateStorage : IFileProtectionProvider, IRollbackStateStorage
    {
        KeyValuePair<string, string>[] GetDelayedTempStates();

        string AddState(string userId, string stateId, SpState state);

        SpState GetState(string userId, string stateId, bool validate = false);

        void RemoveState(string userId, string stateId, bool userFolderReadLock = true);

        bool StateExists(string userId, string stateId);

        byte[] GetStateFileBytes(string userId, string stateId);
    }

    /// <summary>
    /// Marks files by id as protected or unprotected, and reports that flag.
    /// </summary>
    public interface IFileProtectionProvider
    {
        void SetProtection(string fileId, bool value);

        bool IsProtected(string fileId);
    }
}
