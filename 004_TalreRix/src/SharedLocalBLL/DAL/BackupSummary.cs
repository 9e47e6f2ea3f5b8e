/*
 * Serializable set of two int revision counts and two long size totals, with no logic of its own.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class BackupSummary
	{
		public int TotalRevisionCount;
		public int TotalUploadRevisionCount;
		public long TotalRevisionsSize;
		public long TotalBackupsSize;
	}
}
