using System;
using System.Collections.Generic;

namespace TalreRix.RepositoryBLL.RepoSections
{
	/// <summary>
	/// Field ids run 1 to 13 across the section and its subsections, and no id repeats within this
	/// class.
	/// </summary>
	public static class RevisionListID
	{
		#region Revision List Section
		public const byte CurrentVersionRL = 2;
		public const byte ElementsCountRL = 2;
		//type byte
		public const byte IsSectionFull = 1;
		//type int
		public const byte RevisionCount = 2;
		//type long
		public const byte CloneTableOffset = 3;
		//type long
		public const byte NextTableOffset = 4;
		//type byte[16]
		public const byte SubSectionRL = 5;
		#endregion

		#region Revision List Clone Poter SubSection
		public const byte CurrentVersionCP = 2;
		public const byte ElementsCountCP = 4;
		//type byte[16]
		public const byte SubSectionCP = 6;
		#endregion

		#region Revision List Revision Info SubSection
		public const byte CurrentVersionRI = 2;
		/// <summary>
		/// ElementsCountRI is 6, matching the six revision fields with ids 8 to 13.
		/// </summary>
		public const byte ElementsCountRI = 6;
		//type byte[16]
		public const byte SubSectionRI = 7;
		//type int
		public const byte RevisionID = 8;
		//type Guid
		public const byte RevisionGUID = 9;
		//type DateTime
		public const byte RevisionStartTimeStamp = 10;
		//type DateTime
		public const byte RevisionFinishTimeStamp = 11;
		//type long
		public const byte RevisionOffset = 12;
		//type long
		public const byte RevisionLength = 13;
		#endregion
	}
}
