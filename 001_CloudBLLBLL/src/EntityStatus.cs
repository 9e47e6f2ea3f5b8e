namespace CloudBLL.BLL
{
	/// <summary>
	/// State of the agent's registration in the cloud account. Kept as an int in the account state
	/// file.
	/// </summary>
	public enum EntityStatus
	{
		NotActivated = 0,
		Pending = 1,
		Deleted = 2
	}
}
