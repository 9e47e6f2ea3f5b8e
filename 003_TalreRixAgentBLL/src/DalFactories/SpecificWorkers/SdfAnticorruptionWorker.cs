/*
 * Handles revisions found corrupted in the local store. MarkCorruptedRevisionsAsOffline works in
 * one transaction. It logs an event, takes the corrupted revision and later revisions of the same
 * file offline, and resets the link status on the first Ums upload location for later revisions of
 * other files of the same database. After the transaction it forces the next revision to be full
 * and sets the GUI state. GetCorruptedRevisionsForDeletion picks the earliest corrupted online
 * revision for each instance and database pair.
 */
namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    using TalreRix.AgentBLL.DAL;
    using TalreRix.AgentBLL.DAL.Factories;
    using TalreRix.AgentBLL.DalFactories;
    using TalreRix.RepositoryBLL;
    using TalreRix.SharedLocalBLL.DAL;
    using TalreRix.SharedLocalBLL.Downloading;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Linq;

    public class SdfAnticorruptionWorker : ISdfAnticorruptionWorker
    {
        private readonly RevisionInfoRepository _Repository;
        private SettingsStorage _Settings;

        public SdfAnticorruptionWorker(SettingsStorage settings)
        {
            this._Repository = settings.Revisions;
            this._Settings = settings;
        }

        public void MarkCorruptedRevisionsAsOffline(LocalRevisionInfo revisionInfo)
        {
            this._Settings.Engine.ExecuteInTransaction(delegate (SqlCeTransaction transaction) {
                this._Settings.Events.RegisterEventDeleteCorruptedRevisions(revisionInfo, transaction);
                Dictionary<string, object> rowData = new Dictionary<string, object>();
                rowData.Add("Online", false);
                // Using >= includes the corrupted revision itself along with every later revision
                // of the same file and database.
                SqlQueryPart query = new SqlQueryPart("[StartCreateTS] >= @Date AND [FileId] = @FileId AND [DatabaseId] = @DatabaseId");
                query.AddParameter("Date", revisionInfo.StartCreateTS.Utc);
                query.AddParameter("FileId", revisionInfo.FileId);
                query.AddParameter("DatabaseId", revisionInfo.DatabaseId);
                this._Repository.Update(query, rowData, transaction);
                // Later revisions of other files in the same database are not taken offline; only
                // their link rows to the Ums location are changed below.
                SqlQueryPart query2 = new SqlQueryPart("[StartCreateTS] >= @Date AND [FileId] <> @FileId AND [DatabaseId] = @DatabaseId");
                query2.AddParameter("Date", revisionInfo.StartCreateTS.Utc);
                query2.AddParameter("FileId", revisionInfo.FileId);
                query2.AddParameter("DatabaseId", revisionInfo.DatabaseId);
                Dictionary<int, BaseUploadStorage> Locations = this._Settings.UploadLocations.GetUploadLocations(transaction);
                // Stays 0 when no Ums location exists, which skips the link update; otherwise it
                // holds the first Ums location met while enumerating.
                int Id = 0;
                foreach (BaseUploadStorage item in Locations.Values) {
                    if (item.Type == UploadStorageType.Ums) {
                        Id = item.Id;
                        break;
                    }
                }
                if (Id > 0) {
                    // The returned string is spliced into an IN list; an empty result leaves the
                    // link rows untouched.
                    string revstr = this._Repository.GetRevisionIdStringByWhere(query2, transaction);
                    if (!string.IsNullOrEmpty(revstr)) {
                        SqlQueryPart rev2Lquery = new SqlQueryPart(string.Format("RevisionId in ({0}) and LocationId = @LocationId", revstr));
                        rev2Lquery.AddParameter("LocationId", Id);
                        Dictionary<string, object> rev2LrowData = new Dictionary<string, object>();
                        rev2LrowData.Add("Status", (byte)0);
                        this._Settings.Rev2Locations.Update(rev2Lquery, rev2LrowData, transaction);
                    }
                }
            });
            // Runs after ExecuteInTransaction returns, outside the transaction above.
            this._Settings.Schedules.SetNextRevMustBeFull(revisionInfo.DatabaseId, true);
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.RevReplicationStopped);
        }

        /// <summary>
        /// Returns null, not an empty list, when no corrupted online revision has a StartCreateTS.
        /// Rows are in ascending StartCreateTS order, so the first one kept for each Instance and
        /// Database pair is the earliest. For example, corrupted rows C(db2, 09:00), A(db1, 10:00),
        /// B(db1, 11:00) yield [C, A].
        /// </summary>
        public List<LocalRevisionInfo> GetCorruptedRevisionsForDeletion()
        {
            Dictionary<string, object> arguments = new Dictionary<string, object>();
            arguments.Add("r.Online", 1);
            arguments.Add("ValidationStatus", (byte)ValidationStatus.Corrupted);
            List<LocalRevisionInfo> CorruptedRevisions = this._Repository.Select(0, JoinType.Left, arguments, "ORDER BY [StartCreateTS]");
            List<LocalRevisionInfo> revisionsToDelete = null;
            foreach (LocalRevisionInfo revision in CorruptedRevisions) {
                if (!revision.StartCreateTS.IsNull) {
                    if (revisionsToDelete == null)
                        revisionsToDelete = new List<LocalRevisionInfo>();
                    bool alreadyListed = false;
                    foreach (LocalRevisionInfo listed in revisionsToDelete) {
                        // Instance and Database are compared with ==.
                        if (listed.Instance == revision.Instance && listed.Database == revision.Database) {
                            alreadyListed = true;
                            break;
                        }
                    }
                    if (!alreadyListed)
                        revisionsToDelete.Add(revision);
                }
            }
            return revisionsToDelete;
        }
    }
}
