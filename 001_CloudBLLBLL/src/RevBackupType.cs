namespace CloudBLL.BLL
{
	/// <summary>
	/// Backup type of a revision as the cloud service reports it. The numbers of the common types
	/// are those of TalreRix.StorageSharedTypes.RevBackupType, which the local database keeps.
	/// </summary>
	public enum RevBackupType
	{
		Unknown = 0,
		Full = 1,
		Differential = 2,
		Log = 3,
		CopyOnlyFull = 4,

		Incremental = Differential,
		Transaction = Log
	}
}
