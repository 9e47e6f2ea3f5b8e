/*
 * Collects the revisions that go with a chosen revision of a database and returns them oldest
 * first. The chain is built in instance fields (the list, CurrentRev and LocationId) that each
 * GetRevisionChain call resets, so one instance must not build two chains at once. For a WholeFull
 * request on a revision that is not AllFragments, Body calls RunQuery in a fixed order: the newest
 * Differential at or before the wanted revision, then AllFragments, Transaction and CopyOnlyFull
 * revisions after CurrentRev. CanDownloadRevisionSet builds that chain and reports the first
 * revision not uploaded.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using RevBackupType = CloudBLL.BLL.RevBackupType;
using RevStorageType = CloudBLL.BLL.RevStorageType;
using RevRetrievingMode = CloudBLL.BLL.RevRetrievingMode;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;
namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    public class RevChainCreator
    {
        private readonly SettingsStorage _Settings;

        public RevChainCreator(SettingsStorage settings)
        {
            _Settings = settings;
            _RevisionsDbFactory = _Settings.Revisions;
        }

        private List<LocalRevisionInfo> Revisions;
        private LocalRevisionInfo CurrentRev;
        private int LocationId;

        public List<LocalRevisionInfo> GetRevisionChain(System.Guid revisionId, int locationId, RevRetrievingMode downloadMode)
        {
            Revisions = new List<LocalRevisionInfo>();
            LocationId = locationId;

            Body(revisionId, downloadMode);
            
            // RunQuery adds each step's rows newest first, so this sort puts the whole chain in
            // ascending UTC start time.
            Revisions.Sort((x, y) => x.StartCreateTS.Utc.CompareTo(y.StartCreateTS.Utc));
            return Revisions;
        }

        public string CanDownloadRevisionSet(System.Guid revisionId, int locationId)
        {
            var chain = GetRevisionChain(revisionId, locationId, RevRetrievingMode.WholeFull);

            // Because the chain is sorted, this finds the oldest revision whose first
            // upload-location entry is missing or not Completed. An empty chain yields an empty
            // string.
            var tmp = chain.Where(x => x.UploadLocations == null 
                || x.UploadLocations.Length == 0 
                || x.UploadLocations[0].UploadStatus != UploadStatus.Completed).FirstOrDefault();
            
            if (tmp != null)
            {
                return string.Format(
                    "Full backup set cannot be downloaded: the {0} backup created on {1} does not exist on the server.",
                    StorageSharedEnumConvertor.RevBackupTypeToString(tmp.RevBackupType).ToLower(), 
                    tmp.StartCreateTS.Local);
            }

            return string.Empty;
        }

        private void Body(System.Guid revisionId, RevRetrievingMode downloadMode)
        {
            CurrentRev = null;

            _Settings.Engine.ExecuteInTransaction(transaction =>
            {
                // The left join and the is null branch keep the revision even when it has no
                // upload-location row.
                var condition = new SqlQueryPart("Guid = @RevisionId and (r2l.LocationId = @LocationId or r2l.LocationId is null)");
                condition.AddParameter("RevisionId", revisionId);
                condition.AddParameter("LocationId", LocationId);

                var wanted = _RevisionsDbFactory.SelectOne(transaction, JoinType.Left, condition, string.Empty);
                if (wanted == null)
                    return;

                // Any mode other than WholeFull, or an AllFragments revision, needs only the
                // revision itself.
                if (downloadMode != RevRetrievingMode.WholeFull || (wanted.RevStorageType == StorageSharedTypes.RevStorageType.AllFragments))
                {
                    Revisions.Add(wanted);
                }
                else
                {
                    //NOTE part of the header of the run sql query method                
                    string condPart = string.Format("and RevStorageType = {0}", RevStorageType.Differential.GetHashCode());
                    if (!RunQuery(true, wanted, null, condPart, transaction))
                        return;

                    // No Differential was found at or before the wanted revision, so the chain
                    // stays empty.
                    if (CurrentRev == null)
                        return;

                    condPart = string.Format("and r.RevStorageType = {0}", RevStorageType.AllFragments.GetHashCode());
                    // From here each step passes CurrentRev's date as a lower bound, so it only
                    // sees revisions after the one the previous step ended on.
                    if (!RunQuery(false, wanted, CurrentRev.StartCreateTS.Utc, condPart, transaction))
                        return;

                    condPart = string.Format("and r.RevBackupType = {0}", RevBackupType.Transaction.GetHashCode());
                    if (!RunQuery(true, wanted, CurrentRev.StartCreateTS.Utc, condPart, transaction))
                        return;

                    condPart = string.Format("and RevBackupType = {0}", RevBackupType.CopyOnlyFull.GetHashCode());
                    if (!RunQuery(false, wanted, CurrentRev.StartCreateTS.Utc, condPart, transaction))
                        return;
                }
            });
        }

        
        /// <summary>
        /// THE QUERY STARTS WITH ****  r.DatabaseId = @DatabaseId   ****
        /// result returns if need to continue
        /// </summary>
        private bool RunQuery(bool onlyFirst, LocalRevisionInfo wantedRev, System.DateTime? startDate, 
            string condition, IDbTransaction transaction)
        {
            
            var query = new SqlQueryPart(string.Format(@"
	r.DatabaseId = @DatabaseId
	{0}
and r.StartCreateTS <= @Date2
and r.BackupStatus in (@Active)
", condition));


            query.AddParameter("@DatabaseId", wantedRev.DatabaseId);
            query.AddParameter("@Active", BackupStatus.Completed.GetHashCode());
            query.AddParameter("@Date2", wantedRev.StartCreateTS.Utc);

            // startDate only switches the lower bound on; the bound's value is read from
            // CurrentRev.
            if (startDate.HasValue)
            {
                query.AddParameter("Date1", CurrentRev.StartCreateTS.Utc);
                query.Text += @"
and r.StartCreateTS > @Date1";
            }

            // A location id of 0 or less leaves the location unfiltered here, although Body's
            // lookup of the wanted revision always filters on it.
            if (LocationId > 0)
            {
                query.AddParameter("LocationId", LocationId);
                query.Text += @"
and (r2l.LocationId = @LocationId or r2l.LocationId is null)";
            }

            // onlyFirst asks for a single row, the newest; otherwise 0 is passed as the row count.
            var revs = _RevisionsDbFactory.Select(onlyFirst ? 1 : 0, JoinType.Left,
                query, "StartCreateTS desc", transaction);

            if (revs != null && revs.Count > 0)
            {
                Revisions.AddRange(revs);
                // Rows come newest first, so CurrentRev becomes the oldest revision this step
                // found. An empty result leaves CurrentRev unchanged.
                CurrentRev = revs[revs.Count - 1];
            }

            // Reaching the wanted revision ends the chain, and Body then returns without running
            // the remaining steps.
            if (CurrentRev != null && CurrentRev.Guid == wantedRev.Guid)
                return false;//we are done

            return true;//continue looking for older revs
        }

        private RevisionInfoDbFactory _RevisionsDbFactory;
    }

}
