/*
 * Serializable totals of success events, warnings and errors, with no logic of its own.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class EventsSummary
	{
		public int TotalSuccessEventsCount;
		public int TotalWarningCount;
		public int TotalErrorCount;
	}
}
