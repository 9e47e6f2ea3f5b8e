/*
 * Maps RevBackupType values to display names; any value outside the three cases, including
 * undefined numbers, gives "Unknown".
 */
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL
{
    public static class StorageSharedEnumConvertor
    {
        public static string RevBackupTypeToString(RevBackupType revBackupType)
        {
            switch (revBackupType)
            {
                case RevBackupType.Full: return "Full";
                case RevBackupType.Differential: return "Differential"; 
                case RevBackupType.TransactionLog: return "Transaction log"; 
            }
            return "Unknown";
        }
    }
}
