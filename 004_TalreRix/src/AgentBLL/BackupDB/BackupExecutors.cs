/*
 * Declares the choice between sequential and parallel backup and the contract an executor exposes:
 * start on a list of named devices, end, and report completion.
 */
using System.Collections.Generic;
using TalreRix.AgentBLL.BackupDB.Streams;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB
{
    public enum BackupStrategy
    {
        Sequential,
        Parallel
    }

    public interface IBackupExecutor
    {
        void Start(List<string> deviceNames);
        void End();
        bool IsCompleted { get; }
    }
}
