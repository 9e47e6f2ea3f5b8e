namespace CloudBLL.BLL
{
	/// <summary>
	/// What a download of a revision brings: the whole chain the revision needs, only the revision
	/// itself, or one of the special forms below. Kept as an int in download task settings; Unknown
	/// there means Default. The scheduled restore downloads OnlyChunks into a folder, which is
	/// the downloader's Auto form.
	/// </summary>
	public enum RevRetrievingMode
	{
		Unknown = 0,
		AllNecessary = 1,
		OnlyCurrent = 2,
		OnlyChunks = 3,
		DataWithFileNames = 4,
		NewSingleFile = 5,
		ByRevisionId = 6,

		Auto = OnlyChunks,
		Default = AllNecessary,
		WholeFull = AllNecessary,
		OneRevision = OnlyCurrent
	}
}
