/*
 * Execute runs one upgrade step and returns a string, and NeedShrink exposes a shrink flag to the
 * caller.
 */
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using LinqToSql;
using System.Data.SqlClient;

namespace TalreRix.AgentBLL.DalServiceObjects
{
    public interface IOneStepUpgrader
    {
        string Execute();
        bool NeedShrink { get; }
    }
}
