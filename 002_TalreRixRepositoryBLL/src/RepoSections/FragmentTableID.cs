namespace TalreRix.RepositoryBLL.RepoSections
{
	public static class FragmentTableID
	{
		#region Fragment Table Section
		public const byte CurrentVersionFR = 1;
		/// <summary>
		/// ElementsCountFR is 4, matching field ids 1 to 4. SectionFR marks the section itself.
		/// </summary>
		public const byte ElementsCountFR = 4;
		//type byte
		public const byte ID = 1;
		//type byte
		public const byte SectionID = 2;
		//type int
		public const byte BlockID = 3;
		//type int
		public const byte PrecLength = 4;
		//type byte[16]
		public const byte SectionFR = 5;
		#endregion
	}
}
