/*
 * Serializable record of one version of a file, linked by FileId, with its change time and its
 * sync start and finish times.
 */
using System;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class FileSetVersion
    {
        public int Id;
        public FileSetVersionStatus Status;
        public int FileId;

        public DateTime DateChanged;
        public DateTime SyncStarted;
        public DateTime SyncFinished;
    }
}
