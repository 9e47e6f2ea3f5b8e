/*
 * Serializable record of one logged event: its message, ids, action and event type, linked
 * revision, date with time-zone offset and a CRC-32 value.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	/// <summary>
	/// Информация о событии
	/// </summary>
	[Serializable]
	public class TransEventsInfo
	{
		public int Id;
		public int RevisionId;
		public string Message;
		public int EventId;
		public ActionType Action;
		public EventsType EventType;
		public DateTime Date;
		public long TimeZoneOffset;
		public int Crc32;
	}
}
