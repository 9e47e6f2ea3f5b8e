/*
 * Declares upgrade support for a SQL Server CE store: an upgrade script per target version,
 * special upgraders, and a callback type that receives a transaction.
 */
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DalServiceObjects;

namespace TalreRix.AgentBLL.DAL
{
    public delegate void MethodWithTransaction(SqlCeTransaction transaction);

    public interface IUpgradeStorage
    {
        string GetScriptUpgradingTo(int version);
        IOneStepUpgrader GetSpecialUpgrader(SqlCeConnection connection, int toVersion);
    }
}
