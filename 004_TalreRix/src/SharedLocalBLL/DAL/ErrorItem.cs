/*
 * Serializable record of a recurring error: code, message, severity, area, affected databases,
 * last UTC time, count and a Crc32 field. GetMessage falls back to text looked up from the code.
 * AreaToString gives a prefix naming the area.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class ErrorItem
	{
		public int ErrorCode;
		public string Message;
		public EventsType Severity;
		public ActionType Area;
		public String[] Databases;
		public DateTime LastDateUtc;
		public int Count;
		public int Crc32;

		/// <summary>
		/// A non-empty Message wins. When it is null or empty, ErrorCode is cast to EventId and
		/// EventIdInformer supplies the text.
		/// </summary>
		public string GetMessage()
		{
			if (!String.IsNullOrEmpty(Message))
				return Message;

			return EventIdInformer.GetEventMessage((EventId) ErrorCode);
		}

		public string AreaToString()
		{
			switch(Area)
			{
				case ActionType.Backup:
					return "Backup: ";

				case ActionType.Upload:
					return "Upload: ";

				// Server-side integrity shares the local integrity prefix, and any area not listed
				// gives an empty prefix.
				case ActionType.Integrity:
					return "Integrity verification: ";

				case ActionType.IntegrityOnServer:
					return "Integrity verification: ";

				case ActionType.UploadFiles:
                case ActionType.UploadFilesScan:
					return "File Backup: ";

				case ActionType.DownloadFiles:
					return "File Backup Download: ";

				case ActionType.ScheduledRestore:
					return "Scheduled restore: ";

				default:
					return string.Empty;
			}
		}
	}
}
