/*
 * Holds one moment as local time, UTC time and the UTC offset between them. It is built either
 * from a local time using the machine's time zone or from a UTC time plus an explicit offset.
 * DateTime.MinValue passed as a local time marks the value as null and leaves all three fields at
 * their defaults.
 */
using System;

namespace TalreRix.RepositoryBLL.Utils
{
    public class DateTimeController
    {
        DateTime _Local;
        DateTime _Utc;
        TimeSpan _UtcOffset;

        public readonly bool IsNull;

        public DateTime Local
        {
            get { return _Local; }
        }

        public DateTime Utc
        {
            get { return _Utc; }
        }

        public TimeSpan UtcOffset
        {
            get { return _UtcOffset; }
        }

        public DateTimeController(DateTime localTime)
        {
            if (localTime == DateTime.MinValue)
            {
                IsNull = true;
                return;
            }
            _Local = localTime;
            // The offset is taken at the given moment, so any daylight saving in force at that
            // time is applied.
            _UtcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(_Local);
            _Utc = _Local.ToUniversalTime();
        }

        public DateTimeController(DateTime utcTime, long utcOffset)
            :this(utcTime, new TimeSpan(utcOffset))
        {
        }

        public DateTimeController(DateTime utcTime, TimeSpan utcOffset)
        {
            _Utc = utcTime;
            _UtcOffset = utcOffset;
            // IsNull stays false on this path, even for a MinValue UTC time.
            _Local = GetLocalDateTime(_Utc, _UtcOffset.Ticks);
        }

        public DateTimeController()
            :this(DateTime.MinValue)
        {
            IsNull = true;
        }

        public static DateTime GetLocalDateTime(DateTime utcDateTime, long timeZoneOffset)
        {
            // Adding a negative offset to a time on the first possible day would fall below
            // DateTime.MinValue and throw, so that case returns MinValue instead. MinValue with a
            // -3 h offset gives MinValue.
            if (utcDateTime.Date == DateTime.MinValue.Date && timeZoneOffset < 0)
                return DateTime.MinValue;
            var offset = new TimeSpan(timeZoneOffset);
            return utcDateTime + offset;
        }

        public static DateTime GetLocalDateTime(DateTime utcDateTime)
        {
            // Uses the offset in force now, not the one at utcDateTime, so across a daylight
            // saving change the result can differ by the size of the shift.
            var utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            return GetLocalDateTime(utcDateTime, utcOffset.Ticks);
        }

        public static string GetLocalDateTimeString(DateTime utcDateTime)
        {
            var cntr = new DateTimeController(utcDateTime.ToLocalTime());
            return cntr.ToLongString();
        }

        public string ToLongString()
        {
            // The sign is + only for a positive offset: +3 h gives UTC+3, +5:30 gives UTC+5:30,
            // and zero gives UTC-0.
            var sign = _UtcOffset.TotalSeconds > 0 ? "+" : "-";
            var minutes = _UtcOffset.Minutes == 0 ? Math.Abs(_UtcOffset.Hours).ToString() : string.Format("{0}:{1:D2}", Math.Abs(_UtcOffset.Hours), Math.Abs(_UtcOffset.Minutes));
            var result = string.Format("{0} {1} (UTC{2}{3})", _Local.ToShortDateString(), _Local.ToShortTimeString(), sign, minutes);
            return result;
        }
    }
}
