namespace TalreRix.RepositoryBLL.RepoSections
{
	public static class ChainsTableID
	{
		#region Chain Table Section
		public const byte CurrentVersion = 1;
		/// <summary>
		/// ElementsCount is 6, matching field ids 2 to 7. SectionCH, id 1, marks the section
		/// itself.
		/// </summary>
		public const byte ElementsCount = 6;
		//type byte[16]
		public const byte SectionCH = 1;
		//type byte
		public const byte SectionID = 2;
		//type int
		public const byte RevisionID = 3;
		//type byte
		public const byte Operation = 4;
		//type int
		public const byte OriginalFragmentID = 5;
		//type int
		public const byte StoredFragmentID = 6;
		//type int
		public const byte Length = 7;
		#endregion
	}
}
