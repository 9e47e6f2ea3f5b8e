/*
 * Supplies the script that upgrades storage to a given version.
 */
namespace TalreRix.AgentBLL.DAL
{
    public interface IUpgradeScriptStorage
    {
        string GetScriptUpgradingTo(int version);
    }
}
