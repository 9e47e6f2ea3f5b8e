/*
 * Turns a set of revision Guids into the matching LocalRevisionInfo list for uploading revisions.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using LinqToSql;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    public interface IUploadingRevisionsGetter
    {
        List<LocalRevisionInfo> GetUploadingRevisions(IEnumerable<Guid> revisionIds);
    }
}
