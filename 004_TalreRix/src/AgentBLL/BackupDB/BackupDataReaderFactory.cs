/*
 * Picks a reader for a stored revision by opening the repository only long enough to read that
 * revision's header. Full backups get BackupDataReader, which alone receives the restore flag;
 * every other backup type gets BackupStreamReader, which receives the backup type instead.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.BackupDB;

namespace TalreRix.AgentBLL.BackupDB
{
	public static class BackupDataReaderFactory
	{
		public static IBackupDataHandler GetReader(int revisionId, string storagePath, IErrorManager errorManager, string passPhrase, bool restore)
		{
			bool useChecksum;
			TalreRix.StorageSharedTypes.RevBackupType revBackupType;
			 // The viewer is disposed before the reader is built.
			 using (var repoView = new DbViewer(storagePath, errorManager))
            {
                var revision = repoView.GetRevision(revisionId);
                var revHeader = repoView.GetRevisionInfo(revision.Offset);
                useChecksum = revHeader.RevBackupType != TalreRix.StorageSharedTypes.RevBackupType.Full;
                revBackupType = revHeader.RevBackupType;
            }
			if (useChecksum)
			{
				return new BackupStreamReader(revisionId, storagePath, errorManager, passPhrase, revBackupType);
			}
			else
			{
				return new BackupDataReader(revisionId, storagePath, errorManager, passPhrase, restore);
			}
		}
	}
}
