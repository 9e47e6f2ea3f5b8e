using System;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.SharedLocalBLL.Restoring
{
    /// <summary>
    /// One revision of a restore chain and how far its restore got.
    /// </summary>
    public class RestoreTaskItem
    {
        public RevHeader Header { get; set; }

        public UniversalTaskStatus Status { get; set; }

        public DateTime DateStartedUtc { get; set; }
    }
}
