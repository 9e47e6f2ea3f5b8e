/*
 * Carries a revision, a list of revisions for skipping and a next full revision. FindSkippingRev
 * returns true at the first listed revision with the given backup type, and false when none
 * matches or the list is null.
 */
using System.Collections.Generic;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading
{
    public class SkipPrepareResult
    {
        public LocalRevisionInfo Revision;
        public List<LocalRevisionInfo> RevisionsForSkipping;

        public LocalRevisionInfo NextFullRevision;

        public bool FindSkippingRev(RevBackupType backupType)
        {
            if (RevisionsForSkipping != null)
                foreach (var info in RevisionsForSkipping)
                {
                    if (info.RevBackupType == backupType)
                    {
                        return true;
                    }
                }

            return false;
        }
    }
}
