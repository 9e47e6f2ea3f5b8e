using System.Collections.Generic;

namespace TalreRix.RepositoryBLL.RepoSections
{
	public static class HashListID
	{
		#region Hash List Section
		public const byte CurrentVersionHL = 1;
		/// <summary>
		/// ElementsCountHL is 5, matching the five per-section markers with ids 2 to 6.
		/// </summary>
		public const byte ElementsCountHL = 5;
		//type byte[16]
		public const byte SectionHL = 1;
		#endregion

		#region Hash List SubSection
		public const byte CurrentVersionSE = 1;
		/// <summary>
		/// ElementsCountSE is 2, for Hash and FragmentID. In this class FragmentID is id 8, not 7
		/// as in FragmentsMapID.
		/// </summary>
		public const byte ElementsCountSE = 2;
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
		//type byte[]
		public const byte Hash = 7;
		//type byte[]
		public const byte FragmentID = 8;
		//type byte
		public const byte SubSectionSE = 9;
		#endregion
	}
}
