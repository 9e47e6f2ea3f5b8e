namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// How the agent is deactivated. With the default (0) only the cloud account link is dropped;
    /// AgentDelete also removes the agent's data from the account first.
    /// </summary>
    [System.Serializable]
    public enum DeactivationMethod
    {
        AgentDelete = 1
    }
}
