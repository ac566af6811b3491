/*
 * Contract for backing up and restoring states: BackupState returns a key that RollbackState and
 * RemoveStateBackup later take.
 */
namespace SimplePolygraphy.Code
{
    public interface IRollbackStateStorage
    {
        string BackupState(string userId, string stateId);
        void RollbackState(string userId, string stateId, string rollbackKey);
        void RemoveStateBackup(string rollbackKey);
    }
}
