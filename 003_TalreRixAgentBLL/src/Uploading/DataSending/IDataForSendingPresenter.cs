/*
 * Declares a disposable chunk source that reports the next section, block id, fragment id and data
 * length. SavePoint and RestorePoint mark a position and return to it.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    public interface IDataForSendingPresenter : IDisposable
    {
        BackupSectionType NextSection { get; }
        TransmittedSectionType NextTransSection { get; }
        int BlockId { get; }
        int FragmentId { get; }
        byte[] GetNextChunk();
        int DataLength { get; }
        bool NeedFix { get; }
        void SavePoint();

        void RestorePoint();
    }
}
