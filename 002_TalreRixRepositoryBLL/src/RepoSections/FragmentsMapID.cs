namespace TalreRix.RepositoryBLL.RepoSections
{
	public static class FragmentsMapID
	{
		#region Fragments Map Section
		public const byte CurrentVersionFM = 1;
		/// <summary>
		/// ElementsCountFM is 5, matching the five per-section markers with ids 2 to 6.
		/// </summary>
		public const byte ElementsCountFM = 5;
		//type byte[16]
		public const byte SectionFM = 1;
		#endregion

		#region Fragments Map SubSection

		public const byte CurrentVersionSE = 1;
		/// <summary>
		/// ElementsCountSE is 1, matching the single FragmentID field of an entry.
		/// </summary>
		public const byte ElementsCountSE = 1;
		//type byte[16]
		public const byte SectionMetadata = 2;
		//type byte[16]
		public const byte SectionData = 3;
		//type byte[16]
		public const byte SectionFileStreamMetadata = 4;
		//type byte[16]
		public const byte SectionFileStream = 5;
		//type byte[16]
		public const byte SectionLogAndMetadata = 6;
		//type int
		public const byte FragmentID = 7;
		//type byte[]
		public const byte SubSectionSE = 8;
		#endregion
	}
}
