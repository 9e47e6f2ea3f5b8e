/*
 * Chooses the writer for a backup operation. Log and differential backups go to BackupLogWriter. A
 * full backup goes to BackupDataWriter2 with the pipelined processor when the EnableBackupPipeline
 * registry flag is set, and to BackupDataWriter with the synchronous processor otherwise. Any
 * other operation type throws NotSupportedException.
 */
using System;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.RepositoryBLL;
using TalreRix.AgentBLL.BackupDB.BackupDataWriters;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.BackupDB;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB
{
	public static class BackupDataWriterFactory
	{

		/// <summary>
		/// For system backup!
		/// </summary>
		public static IBackupDataHandler GetWriter(string storagePath, IErrorManager errorManager, string passPhrase, ChainNode chainNodes, Guid revisionGuid)
		{
			// System backups are written as full backups with no virtual device name.
			return GetWriter(storagePath, errorManager, passPhrase, chainNodes, OperationType.Backup, string.Empty, revisionGuid);
		}

		public static IBackupDataHandler GetWriter(string storagePath, IErrorManager errorManager, string passPhrase, 
			ChainNode chainNodes, OperationType backupType, string virtualDeviceName, Guid revisionGuid)
		{
			switch (backupType)
			{
				case OperationType.BackupTransactionLog:
				case OperationType.BackupDifferential:
						return new BackupLogWriter(storagePath, errorManager, virtualDeviceName, passPhrase, chainNodes,
							revisionGuid);
				case OperationType.Backup:
					{
						// The Backup case always records the revision as Full, whichever processor
						// is used.
						RevBackupType rbf = RevBackupType.Full;
						if (RegistryWorker.Instance.InternalVariables.EnableBackupPipeline)
						{

							var mtProcessor = new MultiThreadProcessor(errorManager);
							return new BackupDataWriter2(mtProcessor, storagePath, errorManager, passPhrase, chainNodes,
							rbf, virtualDeviceName, revisionGuid);
						}
						else
						{
							var sync = new SyncProcessor(errorManager);
							return new BackupDataWriter(sync, storagePath, errorManager, passPhrase, chainNodes,
							rbf, virtualDeviceName, revisionGuid);
						}
					}
				default:
					throw new NotSupportedException(backupType.ToString());

			}
		}
	}


}
