/*
 * Carries one event record and converts it to and from TransEventsInfo and SerializableEventsInfo,
 * while display text comes from EventIdInformer. Date is sent as a UTC time plus its offset in
 * ticks and is rebuilt from that pair. Neither conversion constructor sets Revision, so callers
 * must assign it before asking for messages that read revision fields.
 */
using System;
using TalreRix.RepositoryBLL.Utils;  

namespace TalreRix.SharedLocalBLL.DAL
{
    public class EventsInfo
    {
        public int Id;
        public int RevisionId;
        public string Message;
        public EventId EventId;
        public ActionType Action;
        public EventsType Severity;
        public DateTimeController Date;
        public int Crc32;

        public LocalRevisionInfo Revision;

        public EventsInfo()
        {
            // Date is set by every constructor, so ConvertForSerialize can read Date.Utc and
            // Date.UtcOffset directly.
            Date = new DateTimeController();
        }

        public EventsInfo(TransEventsInfo eventInfo)
        {
            Id = eventInfo.Id;
            RevisionId = eventInfo.RevisionId;
            Message = eventInfo.Message;
            // The int-to-enum cast accepts any integer, including values with no named EventId;
            // those fall to the generic error text in EventIdInformer.
            EventId = (EventId) eventInfo.EventId;
            Action = eventInfo.Action;
            Severity = eventInfo.EventType;
            Date = new DateTimeController(eventInfo.Date, eventInfo.TimeZoneOffset);
            Crc32 = eventInfo.Crc32;
        }

        /// <summary>
        /// Rebuilds from the form the GUI receives (EventListQueryResult), which carries no event id:
        /// EventId stays 0.
        /// </summary>
        public EventsInfo(SerializableEventsInfo eventInfo)
        {
            Id = eventInfo.Id;
            RevisionId = eventInfo.RevisionId;
            Message = eventInfo.Message;
            Action = eventInfo.Action;
            Severity = eventInfo.EventType;
            Date = new DateTimeController(eventInfo.Date, eventInfo.TimeZoneOffset);
            Crc32 = eventInfo.Crc32;
        }

        public TransEventsInfo ConvertForSerialize()
        {
            var transInfo = new TransEventsInfo
            {
                Id = Id,
                RevisionId = RevisionId,
                Message = Message,
                EventId = (Int32) EventId,
                Action = Action,
                EventType = Severity,
                Date = Date.Utc,
                TimeZoneOffset = Date.UtcOffset.Ticks,
                Crc32 = Crc32
            };

            return transInfo;
        }

        public string GetEventMessage()
        {
            return EventIdInformer.GetEventMessage(this);
        }
    }
}
