namespace TalreRix.AgentBLL.BackupDB.Configurations
{
	/// <summary>
	/// Setting changed by the "setup:" command: setup:login:..., setup:password:..., setup:url:...
	/// </summary>
	public enum OptionForSetup
	{
		Login,
		Password,
		AuthUrl,
		AuthenticationServiceURL = AuthUrl
	}
}
