/*
 * Immutable holder for a recommendation about the next backup: file name, storage type, backup
 * type, a skip flag and a log message.
 */
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Scheduling
{
    public class NewBackupRecommendation
    {
        public readonly string FileName;
        public readonly RevStorageType StorageType;
        public readonly RevBackupType BackupType;
        public readonly bool MustBeSkipped;
        public readonly string LogMessage;

        public NewBackupRecommendation(string fileName, RevStorageType storageType, RevBackupType backupType, bool mustBeSkipped, string logMessage)
        {
            FileName = fileName;
            StorageType = storageType;
            BackupType = backupType;
            MustBeSkipped = mustBeSkipped;
            LogMessage = logMessage;
        }

        public bool StartNewBackupset
        {
            // It is true exactly when LogMessage is neither null nor empty.
            get { return !string.IsNullOrEmpty(LogMessage); }
        }
    }
}
