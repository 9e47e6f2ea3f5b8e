/*
 * Declares a disposable source of revision files on disk. It keeps last-write dates per server and
 * database, which callers can update or reset, and lets the restore task be swapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.SharedLocalBLL.DAL;
using CloudBLL.BLL;
using RepositoryCode;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public interface IFileSystemDigger : IDisposable
    {
        List<FileInfo> GetRevisionFiles();
        void UpdateLastFileWriteTimeUtc(string sqlServerName, string databaseName, DateTime date);
        void ResetDates();
        void UpdateTask(ScheduledRestoreTask task);
    }
}
