using TalreRix.SharedLocalBLL;

namespace TalreRix.AgentBLL.DalServiceObjects
{
    /// <summary>
    /// Ids of the ConfigurationItems rows that the upgrade scripts and upgraders write directly.
    /// </summary>
    public enum ScriptParameters
    {
        CurrentVersion = ConfigItems.I_KEY_FORMAT_VERSION
    }

    public enum ConfigItem
    {
        ProductState = ConfigItems.I_KEY_PRODUCT_INFO
    }

    public enum AgentConfigListTypes
    {
        GalviRenPassword = ConfigItems.I_KEY_PASSWORD
    }
}
