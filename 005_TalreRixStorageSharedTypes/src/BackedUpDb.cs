/*
 * Record of one backed-up database on a server instance, with its upload start and end times and
 * its revision.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class BackedUpDb
    {
        public Guid AgentID;
        public int DatabaseId;
        public string ServerInstance;
        public string DatabaseName;
        public string Edition;
        public string Version;
        public DateTime BackupUploadStarted;
        public DateTime BackupUploadEnded;
        public Guid RevisionId;

        /// <summary>
        /// Joins instance and database with a dot, e.g. "SRV\SQL1" and "Sales" give
        /// "SRV\SQL1.Sales".
        /// </summary>
        public string FullName
        {
            get { return ServerInstance + "." + DatabaseName; }
        }
    }
}
