/*
 * Maps three status and range enums to the fixed English labels shown in the GUI, one switch per
 * enum. Any value outside the listed cases, including an integer cast into the enum, throws
 * NotImplementedException with that integer as its message, so each new enum member needs a
 * matching case here.
 */
using System;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool.Engine
{
	internal static class EnumConverter
	{
		public static string BackupStatusToString(BackupStatus status)
		{
			switch(status)
			{
				case BackupStatus.Wait: return "Wait";
				case BackupStatus.InProgress: return "In progress";
				case BackupStatus.Completed: return "Completed";
				case BackupStatus.Failed: return "Failed";
				// The message is the raw integer, e.g. a status cast from 7 throws with message
				// "7".
				default: throw new NotImplementedException(((int)status).ToString());
				}
		}

		public static string UploadStatusToString(UploadStatus status)
		{
			switch(status)
			{
				case UploadStatus.Pending: return "Pending";
				case UploadStatus.Processing: return "Processing";
				case UploadStatus.Completed: return "Completed";
				case UploadStatus.Delayed: return "Delayed";
				case UploadStatus.Skipped: return "Skipped";
				default: throw new NotImplementedException(((int)status).ToString());
				}
		}

		public static string HistoryRangeTypeToString(HistoryRangeType rangeType)
		{
			switch(rangeType)
			{
				case HistoryRangeType.LastDay: return "Last day";
				case HistoryRangeType.LastWeek: return "Last week";
				case HistoryRangeType.Full: return "Full";
				case HistoryRangeType.Today: return "Today";
				case HistoryRangeType.Yesterday: return "Yesterday";
				case HistoryRangeType.LastThreeDays: return "Last 3 days";
				case HistoryRangeType.Custom: return "Custom";
				default: throw new NotImplementedException(((int)rangeType).ToString());
			}
		}
	}
}
