/*
 * Serializable event record holding its identity, revision, message, action and type, its date
 * with a separate time zone offset, a count and a CRC32 value.
 */
using System;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class SerializableEventsInfo
	{
        public int Id;
        public int RevisionId;
		public string Message;
		public ActionType Action;
		public EventsType EventType;
		public DateTime Date;
		public long TimeZoneOffset;
        public int Count;
        public int Crc32;
    }
}
