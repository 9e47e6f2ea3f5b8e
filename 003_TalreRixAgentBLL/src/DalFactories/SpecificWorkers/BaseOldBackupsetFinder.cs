/*
 * Finds what lies behind the last N backup sets of a database. The cutoff is the Nth newest
 * completed AllFragments revision, and the finder returns either files whose newest revision is
 * older than the cutoff or the older revisions themselves. Subclasses decide which revisions form
 * a backup set: the local finder keeps locally online revisions with no join, and the FTP finder
 * keeps revisions uploaded to one location through an inner join. The local finder also supplies
 * the condition that marks a revision as still uploading. Both public methods find the cutoff and
 * read the older rows in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;


namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    public abstract class BaseOldBackupsetFinder
    {
        private readonly SyncCeEngine _Connection;
        private readonly RevisionInfoDbFactory _RevisionFactory;

        public BaseOldBackupsetFinder(SyncCeEngine connection, RevisionInfoDbFactory revisionFactory)
        {
            _Connection = connection;
            _RevisionFactory = revisionFactory;            
        }

        /// <summary>
        /// Example: with backupsetCount 3 and matching AllFragments revisions on days 12, 9, 5 and
        /// 1, the cutoff is day 5. A file whose newest revision in the set is from day 2 is
        /// returned, and one with a revision on day 6 is not. The result is empty when fewer than
        /// backupsetCount such revisions exist.
        /// </summary>
        public List<RevFileInfoForDeletion> GetOldBackupsetFiles(int scheduleGroupId, int databaseId, int backupsetCount)
        {
            var files = new List<RevFileInfoForDeletion>();

            _Connection.ExecuteInTransaction(transaction =>
            {
                var queryDetails = CreateStartBackupsetQuery(scheduleGroupId, databaseId, true);
                var revision = GetBackupsetStart(backupsetCount, queryDetails, transaction);
                if (revision == null) 
                    return;

                // On FtpOldBackupsetFinder this throws NotSupportedException, so there the method
                // completes only when no cutoff is found.
                var blockRevCondition = this.GetBlockRevCondition();
                // This filter is built without the storage-type filter, so revisions of every
                // storage type count toward a file's newest date.
                var backupsetCondition = CreateStartBackupsetQuery(scheduleGroupId, databaseId, false).Clause;

                // The left joins keep revisions that have no upload rows. For those, the blocking
                // condition compares against NULL, is not true, and adds 0 to UploadingRevCount.
                var query = new SqlQueryPart(string.Format(@"
select
	  r.FileId, 
	  f.FileName,
	  Max(StartCreateTS) as LastDate,
      sum (case when {0} then 1 else 0 end) as UploadingRevCount
from revisions r
left join Revision2UploadLocations r2l on r2l.RevisionId = r.Id
left join UploadLocations l on r2l.LocationId = l.id
inner join Files f on r.FileId = f.Id
where {1}
group by r.FileId, f.FileName
having Max(StartCreateTS) < @Date
order by LastDate
", blockRevCondition.Text, backupsetCondition.Text));
                
                query.AddParameter("Date", revision.StartCreateTS.Utc);
                
                // Both clause texts are embedded in the query above, so all three parameter sets
                // must be applied to this one command.
                using (var cmd = _Connection.CreateCommand(transaction, query.Text))
                {
                    query.ApplyParametersToCmd(cmd);
                    blockRevCondition.ApplyParametersToCmd(cmd);
                    backupsetCondition.ApplyParametersToCmd(cmd);

                    using (var reader = _RevisionFactory.TryExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            int count = Convert.ToInt32(reader["UploadingRevCount"]);

                            // A file with even one blocking revision is skipped entirely, even
                            // when its newest revision is older than the cutoff.
                            if (count <= 0)
                            {
                                files.Add(new RevFileInfoForDeletion(
                                    Convert.ToInt32(reader["FileId"]),
                                    Convert.ToString(reader["FileName"])));
                            }
                        }
                    }
                }
            });

            return files;
        }


        protected abstract SqlQueryPart GetBlockRevCondition();
        /// <summary>
        /// Pairs a filter with the join the revision factory must use, because filters that
        /// reference r2l need the upload-location join.
        /// </summary>
        protected class FirstRevQueryDetails
        {
            public readonly SqlQueryPart Clause;
            public readonly JoinType JoinType;

            public FirstRevQueryDetails(SqlQueryPart clause, JoinType joinType)
            {
                JoinType = joinType;
                Clause = clause;
            }
        }
        protected abstract FirstRevQueryDetails CreateStartBackupsetQuery(int scheduleGroupId, int databaseId, bool onlyNotDeduplicated);
        
        /// <summary>
        /// Selects up to backupsetCount rows newest first and takes the last one, which is the
        /// oldest of the N newest. Fewer rows means there are not enough backup sets for anything
        /// to count as old.
        /// </summary>
        private LocalRevisionInfo GetBackupsetStart(int backupsetCount, FirstRevQueryDetails queryDetails, SqlCeTransaction transaction)
        {
            var revisions = _RevisionFactory.Select(backupsetCount, queryDetails.JoinType, queryDetails.Clause, "StartCreateTS desc", transaction);

            if (revisions == null || revisions.Count < backupsetCount)
                return null;
            return revisions[backupsetCount - 1];
        }

        protected SqlQueryPart GetBackupsetCondition(int scheduleGroupId, int databaseId, bool onlyNotDeduplicated)
        {
            var clause = new SqlQueryPart(@"
	r.DatabaseId = @DatabaseId
	and r.BackupStatus = @BackupStatusCompleted
");
            clause.AddParameter("@DatabaseId", databaseId);
            clause.AddParameter("@BackupStatusCompleted", BackupStatus.Completed.GetHashCode());

            // A group id of 0 or less drops the Maker filter, so revisions from all schedules of
            // the database are considered.
            if (scheduleGroupId > 0)
            {
                clause.Text += @"
	and r.Maker = @GroupId
";
                clause.AddParameter("@GroupId", scheduleGroupId);
            }

            // Only the cutoff lookup passes true; the queries that read older rows pass false.
            if (onlyNotDeduplicated)
            {
                clause.Text += "	and r.RevStorageType = @AllFragments\r\n";
                clause.AddParameter("@AllFragments", RevStorageType.AllFragments.GetHashCode());
            }

            return clause;
        }

        /// <summary>
        /// Returns null, not an empty list, when there are too few backup sets. Otherwise it
        /// returns revisions older than the cutoff, oldest first, with count passed to Select as
        /// the row count; the strict comparison excludes the cutoff revision itself.
        /// </summary>
        public List<LocalRevisionInfo> GetOldBackupsetRevisions(int count, int scheduleGroupId, int databaseId, int backupsetCount)
        {
            List<LocalRevisionInfo> revisions = null;

            _Connection.ExecuteInTransaction(transaction =>
            {
                var queryDetails = CreateStartBackupsetQuery(scheduleGroupId, databaseId, true);
                var revision = GetBackupsetStart(backupsetCount, queryDetails, transaction);
                if (revision == null)
                    return;

                // A fresh clause is built here because its text is extended below, and reusing
                // queryDetails would also keep the AllFragments filter.
                var blockRevQueryDetails = CreateStartBackupsetQuery(scheduleGroupId, databaseId, false);
                var clause = blockRevQueryDetails.Clause;
                clause.Text += @"
	and r.StartCreateTS < @Date";
                clause.AddParameter("Date", revision.StartCreateTS.Utc);

                revisions = _RevisionFactory.Select(count,
                    blockRevQueryDetails.JoinType,
                    clause, "StartCreateTS", transaction);
            });

            return revisions;            
        }
    }

    public class LocalOldBackupsetFinder : BaseOldBackupsetFinder
    {
        public bool ValidateIntegrity;

        public LocalOldBackupsetFinder(SyncCeEngine connection, RevisionInfoDbFactory revisionFactory, bool validateIntegrity) : base(connection, revisionFactory)
        {
            ValidateIntegrity = validateIntegrity;
        }

        /// <summary>
        /// A revision blocks deletion when its upload was not skipped and either it is not
        /// completed while CloudExpirationDate has not yet passed, or, with ValidateIntegrity on,
        /// its checksum was not sent to a cloud location. Example: a pending upload expiring
        /// tomorrow blocks, and the same upload expired yesterday does not.
        /// </summary>
        protected override SqlQueryPart GetBlockRevCondition()
        {
            string checksumPart;
            if (ValidateIntegrity)
            {
                checksumPart = "or (r2l.ChecksumWasSent = 0 and l.type = @StorageTypeCloud)";
            }
            else
            {
                checksumPart = string.Empty;
            }
            
            var clause = new SqlQueryPart(string.Format(@"r2l.Status <> @UploadSkipped and
				(
					(r2l.Status <> @UploadCompleted and r2l.CloudExpirationDate >= getdate())
					{0}
				)", checksumPart));

            clause.AddParameter("UploadSkipped", UploadStatus.Skipped);
            clause.AddParameter("UploadCompleted", UploadStatus.Completed);

            if (!string.IsNullOrEmpty(checksumPart))
            {
                clause.AddParameter("StorageTypeCloud", UploadStorageType.Cloud);
            }
            return clause;
        }

        protected override FirstRevQueryDetails CreateStartBackupsetQuery(int scheduleGroupId, int databaseId, bool onlyNotDeduplicated)
        {
            var clause = GetBackupsetCondition(scheduleGroupId, databaseId, onlyNotDeduplicated);
            // Only revisions still online locally form backup sets here.
            clause.Text += @" and r.Online = 1";

            return new FirstRevQueryDetails(clause, JoinType.None);
        }
    }

    public class FtpOldBackupsetFinder : BaseOldBackupsetFinder
    {
        private readonly int LocationId;

        public FtpOldBackupsetFinder(SyncCeEngine connection, RevisionInfoDbFactory revisionFactory, int locationId) : base(connection, revisionFactory)
        {
            LocationId = locationId;
        }

        protected override SqlQueryPart GetBlockRevCondition()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only revisions uploaded successfully to this finder's location and still online there
        /// count; the inner join drops revisions that have no upload row.
        /// </summary>
        protected override FirstRevQueryDetails CreateStartBackupsetQuery(int scheduleGroupId, int databaseId, bool onlyNotDeduplicated)
        {
            var clause = GetBackupsetCondition(scheduleGroupId, databaseId, onlyNotDeduplicated);

            clause.Text += @"
	and r2l.LocationId = @LocationId
	and r2l.Status = @Uploaded
	and r2l.Online = 1
";
            clause.AddParameter("LocationId", LocationId);
            clause.AddParameter("Uploaded", UploadStatus.Completed.GetHashCode());
            return new FirstRevQueryDetails(clause, JoinType.Inner);
        }
    }


}
