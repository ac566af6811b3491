/*
 * Contract for loading, saving, checking, listing and deleting a user's states, and for reading a
 * state's raw file bytes. Saving comes in a plain form and a Sync form. Callers can wait for
 * pending save tasks across all users or for one user.
 */
using SimplePolygraphy.Code.Serialization.LongTimeStorage;

namespace SimplePolygraphy.Code
{
    public interface IStatesService
    {
        void QueueDelayedSaveStateTasks();
        SpState LoadState(string userId, string stateId);
        SpState LoadState(string userId, string stateId, out bool masterUserProduct);
        string SaveState(string userId, SpState state, string stateId = null);
        void SaveStateSync(string userId, string statesId, SpState state, bool useFolderLock = true);
        void WaitAllSaveStateTasks();
        void WaitAllSaveStateTasks(string userId);
        byte[] GetStateFileBytes(string userId, string itemStateId);
        StateInfo[] GetStates(string userId);
        bool DeleteState(string userId, string stateId);
        bool StateExists(string userId, string stateId, bool checkTempStorage = true);
    }
}
