/*
 * Finds the local revisions, among the given Guids, whose upload to some location is not finished.
 */
namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    using TalreRix.AgentBLL.DAL;
    using TalreRix.AgentBLL.DAL.Factories;
    using TalreRix.AgentBLL.DalFactories;
    using TalreRix.SharedLocalBLL;
    using TalreRix.SharedLocalBLL.DAL;
    using System;
    using System.Collections.Generic;

    public class UploadingRevisionsGetter : IUploadingRevisionsGetter
    {
        private SettingsStorage _Settings;

        public UploadingRevisionsGetter(SettingsStorage settings)
        {
            this._Settings = settings;
        }

        public List<LocalRevisionInfo> GetUploadingRevisions(IEnumerable<Guid> revisionIds)
        {
            string Guids = BaseDbFactory.GuidsToString(revisionIds);
            // An empty set of Guids returns an empty list without querying.
            if (string.IsNullOrEmpty(Guids))
            {
                return new List<LocalRevisionInfo>();
            }
            // Excludes links that are Completed or Canceled; the parameter named Skipped holds
            // UploadStatus.Canceled.
            string sWhere = string.Format("Guid in ({0}) AND r2l.Status NOT IN (@Completed, @Skipped)", Guids);
            SqlQueryPart where = new SqlQueryPart(sWhere);
            where.AddParameter("Completed", UploadStatus.Completed);
            where.AddParameter("Skipped", UploadStatus.Canceled);
            return this._Settings.Revisions.Select(0, JoinType.Left, where, string.Empty);
        }
    }
}
