/*
 * Supports checksum validation of revisions through reads and writes on the local revision store.
 * It picks the next revision to validate and saves its checksum and validation status. It flags a
 * corrupt or missing revision together with the later revisions that share its DatabaseId and
 * FileId, and tracks which checksums have been sent for the GalviRen upload location. Revision
 * rows go through the revisions repository from SettingsStorage, while revision-to-location rows
 * go through Rev2Locations. Multi-step changes share one Engine transaction, and revision Ids
 * collected as a comma-separated string are pasted into IN lists for the follow-up updates.
 */
namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using TalreRix.AgentBLL.DAL;
    using TalreRix.AgentBLL.DAL.Factories;
    using TalreRix.SharedLocalBLL;
    using TalreRix.SharedLocalBLL.DAL;
    using UmsForAgent;

    public class SdfChecksumWorker : ISdfChecksumWorker
    {
        /// <summary>
        /// Holds what settings.Revisions returned at construction; some methods use this field and
        /// others go through _Settings.Revisions.
        /// </summary>
        private readonly RevisionInfoRepository _Repository;

        private readonly SettingsStorage _Settings;

        public SdfChecksumWorker(SettingsStorage settings)
        {
            this._Settings = settings;
            this._Repository = settings.Revisions;
        }

        #region Methods: Public

        /// <summary>
        /// Returns first revision for which didn't calculate ChecksumEnc
        /// </summary>
        /// <returns>Null if undone revision not found</returns>
        public LocalRevisionInfo GetFirstRevisionWithoutChecksums()
        {
            // A candidate must have a completed backup, be not yet validated, and be online.
            var param = new Dictionary<string, object>();
            param.Add("r.BackupStatus", (byte)BackupStatus.Completed);
            param.Add("r.ValidationStatus", (byte)ValidationStatus.NotValidated);
            param.Add("r.Online", 1);

            // Asks for at most one row ordered by StartCreateTS, so the oldest candidate is
            // picked; a null or empty result gives null.
            var list = this._Repository.Select(1, JoinType.Left, param, "ORDER BY StartCreateTS");
            if (list == null || list.Count == 0)
            {
                return null;
            }

            return list[0];
        }

        /// <summary>
        /// Save information about revision checksum in Revisions storage
        /// </summary>
        /// <param name="revisionGuid">GUID of revision for which setting checksum</param>
        /// <param name="validationStatus">Result of creating checksum</param>
        /// <param name="checksum">Checksum result</param>
        public void SetRevisionChecksum(Guid revisionGuid, ValidationStatus validationStatus, long checksum)
        {
            // The checksum and the validation status are written together in a single update keyed
            // by the revision Guid.
            var param = new Dictionary<string, object>();
            param.Add("ChecksumEnc", checksum);
            param.Add("ValidationStatus", (byte)validationStatus);
            this._Repository.Update(revisionGuid, param);
        }

        /// <summary>
        /// Mark revision as corrupted
        /// </summary>
        /// <param name="revision">Revision for which knows that it's corrupted</param>
        public void MarkRevisionAndFollowedAsCorrupted(LocalRevisionInfo revision)
        {
            // Both updates share one transaction, so the revision flags and the sent marks on
            // their location rows change together.
            this._Settings.Engine.ExecuteInTransaction(transaction =>
            {
                // Matches the given revision by Guid plus every revision with a strictly later
                // StartCreateTS and the same DatabaseId and FileId. All of them get BackupStatus
                // Broken, ValidationStatus Corrupted and ChecksumEnc -1.
                var where = new SqlQueryPart("([StartCreateTS] > @Date AND [DatabaseId] = @DatabaseId AND [FileId] = @FileId) OR Guid = @Guid");
                where.AddParameter("Date", revision.StartCreateTS.Utc);
                where.AddParameter("DatabaseId", revision.DatabaseId);
                where.AddParameter("FileId", revision.FileId);
                where.AddParameter("Guid", revision.Guid);

                var param = new Dictionary<string, object>();
                param.Add("BackupStatus", (int)BackupStatus.Broken);
                param.Add("ValidationStatus", (byte)ValidationStatus.Corrupted);
                param.Add("ChecksumEnc", -1);
                this._Settings.Revisions.Update(where, param, transaction);

                //get revision Ids
                var wherePart = new SqlQueryPart("[StartCreateTS] > @Date AND [DatabaseId] = @DatabaseId AND [FileId] = @FileId");
                wherePart.AddParameter("Date", revision.StartCreateTS.Utc);
                wherePart.AddParameter("DatabaseId", revision.DatabaseId);
                wherePart.AddParameter("FileId", revision.FileId);
                var revisionIds = this._Settings.Revisions.GetRevisionIdStringByWhere(wherePart, transaction);

                // With no later revisions the Id string is empty and the location update is
                // skipped, because an empty IN list is not valid SQL.
                if (!string.IsNullOrEmpty(revisionIds))
                {
                    var sRevisionWhere = string.Format("RevisionId in ({0})", revisionIds);

                    var revParam = new Dictionary<string, object>();
                    revParam.Add("ChecksumWasSent", 1);
                    this._Settings.Rev2Locations.Update(new SqlQueryPart(sRevisionWhere), revParam, transaction);
                }

            });
        }

        /// <summary>
        /// Returns at most 1000 validated or corrupted revisions whose checksum was saved to the
        /// GalviRen location but has not yet been sent.
        /// </summary>
        public ChecksumInfo[] GetChecksumsForSending()
        {
            var galviRenId = this._Settings.UploadLocations.GetGalviRenLocationId();

            var where = new SqlQueryPart(@"
WHERE
[ValidationStatus] IN (@ValidationCorrupted, @ValidationSucessfully) AND
r2l.[ChecksumWasSent] = 0 AND r2l.LocationId = @LocationId and
r2l.Status = @UploadStatus
");

            where.AddParameter("ValidationCorrupted", ValidationStatus.Corrupted);
            where.AddParameter("ValidationSucessfully", ValidationStatus.Completed);
            where.AddParameter("LocationId", galviRenId);
            where.AddParameter("UploadStatus", UploadStatus.Saved);

            // Only location rows for the GalviRen location with status Saved and ChecksumWasSent 0
            // qualify. The 1000-row cap means a larger backlog is drained over repeated rounds of
            // sending and MarkChecksumsAsSent.
            var revisions = this._Repository.Select(1000, JoinType.Inner, where, string.Empty);

            var retVal = new ChecksumInfo[revisions.Count];

            for (int i = 0; i < revisions.Count; i++)
            {
                var revision = revisions[i];
                // Corrupted is true when the backup is Broken or validation found corruption, so
                // revisions flagged by MarkRevisionAndFollowedAsCorrupted report as corrupted and
                // carry ChecksumEnc -1.
                retVal[i] = new ChecksumInfo
                                {
                                    Checksum = revision.ChecksumEnc,
                                    RevisionId = revision.Guid,
                                    Corrupted = revision.BackupStatus == BackupStatus.Broken || revision.ValidationStatus == ValidationStatus.Corrupted
                                };
            }

            return retVal;
        }

        public void MarkChecksumsAsSent(Guid[] revisionGuids)
        {
            // Returning early on an empty array skips the transaction and keeps the trailing-comma
            // removal below from running on an empty builder.
            if (revisionGuids.Length == 0)
            {
                return;
            }

            var locationId = this._Settings.UploadLocations.GetGalviRenLocationId();

            this._Settings.Engine.ExecuteInTransaction(transaction =>
            {
                var strGuids = new StringBuilder();

                // Each Guid is quoted and followed by a comma, and the last comma is then cut,
                // e.g. two Guids give 'g1','g2'.
                foreach (var guid in revisionGuids)
                {
                    strGuids.AppendFormat("'{0}',", guid);
                }

                strGuids.Remove(strGuids.Length - 1, 1);

                var where = string.Format("Guid in ({0})", strGuids);
                var whereinRev = new SqlQueryPart(@where);
                // The Guids are first turned into revision Ids, because Rev2Locations rows refer
                // to revisions by RevisionId.
                var idsString = this._Settings.Revisions.GetRevisionIdStringByWhere(whereinRev, transaction);

                // Only the links to the GalviRen location are marked; the revision's links to
                // other locations keep their flag.
                var whereinRevLoc = new SqlQueryPart(string.Format("RevisionId in ({0}) and LocationId = @LocationId", idsString));
                whereinRevLoc.AddParameter("LocationId", locationId);

                var param = new Dictionary<string, object>();
                param.Add("ChecksumWasSent", true);
                this._Settings.Rev2Locations.Update(whereinRevLoc, param, transaction);
            });
        }

        public void MarkAsCorruptedInCloud(string corruptedRevisionIds, bool needUpload)
        {
            // Passes the arguments straight to the revision repository, which does the marking.
            this._Repository.MarkAsCorruptedInCloud(corruptedRevisionIds, needUpload);
        }

        public void MarkAsValidInCloud(string where)
        {
            this._Repository.MarkAsValidInCloud(where);
        }

        /// <summary>
        /// Mark that there is problem while register instance
        /// </summary>
        /// <param name="revisionGuid">GUID of revision for which setting checksum</param>
        public void MarkAsErrorOnValidation(Guid revisionGuid)
        {
            // With Online false and UnknownStatus, the revision no longer matches
            // GetFirstRevisionWithoutChecksums, so validation does not pick it again.
            var param = new Dictionary<string, object>();
            param.Add("Online", false);
            param.Add("ValidationStatus", (byte)ValidationStatus.UnknownStatus);
            this._Repository.Update(revisionGuid, param);
        }

        /// <summary>
        /// Mark revision as absent
        /// </summary>
        /// <param name="revision">Revision for which knows that it's corrupted</param>
        public void MarkRevisionAndFollowedAsAbsent(LocalRevisionInfo revision)
        {
            this._Settings.Engine.ExecuteInTransaction(transaction =>
            {
                // Unlike the corrupted case this uses >=, so the given revision itself is caught
                // by its timestamp without a Guid clause, along with any revision sharing that
                // timestamp.
                var where = new SqlQueryPart("[StartCreateTS] >= @Date AND [DatabaseId] = @DatabaseId AND [FileId] = @FileId");
                where.AddParameter("Date", revision.StartCreateTS.Utc);
                where.AddParameter("DatabaseId", revision.DatabaseId);
                where.AddParameter("FileId", revision.FileId);
                var revisionIdsString = this._Settings.Revisions.GetRevisionIdStringByWhere(where, transaction);

                var param = new Dictionary<string, object>();
                param.Add("Online", false);
                param.Add("ValidationStatus", (byte)ValidationStatus.UnknownStatus);

                // When no revision matches, revisionIdsString is empty, and "in ()" would be
                // invalid SQL, so nothing is updated.
                if (string.IsNullOrEmpty(revisionIdsString))
                    return;
                // Matched revisions go offline with UnknownStatus, and their location rows get
                // ChecksumWasSent 1, so GetChecksumsForSending no longer picks them.
                this._Settings.Revisions.Update(
                    new SqlQueryPart(string.Format("Id in ({0})", revisionIdsString)),
                    param,
                    transaction);

                var param2 = new Dictionary<string, object>();
                param2.Add("ChecksumWasSent", 1);
                this._Settings.Rev2Locations.Update(
                    new SqlQueryPart(string.Format("RevisionId in ({0})", revisionIdsString)),
                    param2,
                    transaction);
            });
        }
    
        public int GetMaxCpuUsage()
        {
            // The configured ValidationCPUUsage value is read again on every call.
            return _Settings.Configuration.ValidationCPUUsage.GetValue();
        }
        #endregion
    }
}
