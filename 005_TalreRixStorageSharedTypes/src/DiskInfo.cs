/*
 * Immutable pair of a repository id and a disk id.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class DiskInfo
    {
        public readonly Guid DiskID;
        public readonly Guid RepositoryID;

        /// <summary>
        /// Takes the repository id first, the reverse of the field order.
        /// </summary>
        public DiskInfo(Guid repositoryID, Guid diskID)
        {
            DiskID = diskID;
            RepositoryID = repositoryID;
        }
    }
}
