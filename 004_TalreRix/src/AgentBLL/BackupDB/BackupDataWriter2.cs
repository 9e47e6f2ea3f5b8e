/*
 * Variant of BackupDataWriter that drives a MultiThreadProcessor and casts to it in every
 * override, so it works only with that processor. The pipeline starts before the writing stream.
 * Both ending and rollback go through EndProcess_Body, which lets the base finish only when the
 * pipeline's own ending returns true and otherwise rolls back the revision.
 */
using System;
using TalreRix.AgentBLL.BackupDB.BackupDataWriters;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB
{
	public class BackupDataWriter2 : BackupDataWriter
	{
		internal BackupDataWriter2(BackupDataWriters.BaseProcessor processor, string storagePath, IErrorManager errorManager,
			string passPhrase, ChainNode chainNodes,
			RevBackupType revBackupType,
			string virtualDeviceName, Guid revisionGuid)
			: base(processor, storagePath, errorManager, passPhrase, chainNodes, revBackupType, virtualDeviceName, revisionGuid)
		{
		}



		public override void StartProcess()
		{
			if (_ErrorManager.HasErrors) return;
			try
			{
				((MultiThreadProcessor)DataProcessor).StartProcess();
				if (_RepoWritingStream != null)
				{
					_RepoWritingStream.StartProccess(_RevisionGuid);
				}
			}
			catch (Exception e)
			{
				_ErrorManager.AddError(e);
				Dispose();
			}
		}

		public override void EndProcess()
		{
			EndProcess_Body(false);
		}


		public override void RollBackLastRevision()
		{
			EndProcess_Body(true);
		}

		private void EndProcess_Body(bool forceRollback)
		{
			if (((MultiThreadProcessor)DataProcessor).EndProcess_Body(forceRollback))
			{
					base.EndProcess();
			}
			else
			{
				if (_RepoWritingStream != null)
				{
					_RepoWritingStream.RollBackRevision();
				}
			}
		}

		public override void Dispose()
		{
			try
			{
				((MultiThreadProcessor)DataProcessor).Dispose();
			}
			finally
			{
				base.Dispose();
			}
		}


	}
}
