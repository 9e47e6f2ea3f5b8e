namespace CloudBLL.BLL
{
	/// <summary>
	/// How a revision is kept in the cloud. AllFragments and Differential keep the numbers of
	/// TalreRix.StorageSharedTypes.RevStorageType (AllFragments, ChangedFragments), which the local
	/// database keeps.
	/// </summary>
	public enum RevStorageType
	{
		Unknown = 0,
		AllFragments = 1,
		Differential = 2,
		SingleFile = 4,
		Striped = 5,
		Deduplication = 6,
		Metadb = 7
	}
}
