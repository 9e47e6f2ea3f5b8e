/*
 * Models when a job runs: once a day at a set time, repeatedly from a start time with a fixed
 * step, or at a custom list of times. Each kind is limited to the weekdays allowed by the
 * DaysOfWeek bit mask. ToXml and LoadFromXml store the model as a small XML document, which
 * ScheduleInfo keeps as text. GetNextTimeForExecute picks the next run after a given moment,
 * stepping over disallowed days through GoTo. For recurring schedules it aligns to the step grid
 * through GetPrevTime, GetPrevStartDate and GetNextStartDate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.DAL
{
	/// <summary>
	/// описывает расписание запуска работы:
	/// - однократный запуск в день = день недели + время
	/// - запуск с шагом = день недели + время + шаг
	/// - запуск в определеные промежутки = день недели + список времени запуска
	/// </summary>
	public class ScheduleTime
	{
		/// <summary>
		/// Written to and read from the "version" attribute, defaulting to 1 when absent.
		/// </summary>
		public int Version = 1;

		public enum ScheduleType
		{
			OnceDay = 0,
			Recurrent,  // каждый день в заданное время
			Custom,		// в определенные дни и время

			/// <summary>
			/// Aliases share their target's value, so they serialize and switch exactly like
			/// OnceDay or Recurrent.
			/// </summary>
			Daily = OnceDay,
			OnceADay = OnceDay,
			Periodically = Recurrent,
			EveryHour = Recurrent,
		}
		/// <summary>
		/// тип расписания: Once = 0 = "время запуска"
		/// </summary>
		public ScheduleType Type;
		/// <summary>
		/// время запуска
		/// type = Recurrent/OnceDay
		/// </summary>
		public TimeSpan Time;
		/// <summary>
		/// шаг запуска
		/// type = Recurrent
		/// </summary>
		public TimeSpan Step;
		/// <summary>
		/// если расписание содержит произвольные времена запуска,
		///  то этот список содержит перечень времен, в которые запускается работа
		/// type = Custom
		/// </summary>
		public readonly List<TimeSpan> CustomTimes;
		/// <summary>
		/// Времена выгрузки - неизвестно, зачем... Есть возможность продолжить историю...
		/// </summary>
		public readonly List<TimeSpan> UploadTimes;
		/// <summary>
		/// Каждый бит означает день недели
		/// </summary>
		public byte DaysOfWeek = 0x7F; // b1111111;

		public ScheduleTime()
		{
			CustomTimes = new List<TimeSpan>();
			UploadTimes = new List<TimeSpan>();
		}

		/// <summary>
		/// Builds a Recurrent schedule; CustomTimes and UploadTimes start empty from the default
		/// constructor.
		/// </summary>
		public ScheduleTime(TimeSpan startTime, TimeSpan interval, byte daysOfWeek)
			: this()
		{
			DaysOfWeek = daysOfWeek;
			Step = interval;
			Time = startTime;
			Type = ScheduleType.Recurrent;
		}

		public bool Compare(ScheduleTime scheduleTime)
		{
			// DaysOfWeek, UploadTimes and Version are not compared.
			if (Type != scheduleTime.Type)
				return false;
			if (Time != scheduleTime.Time)
				return false;
			if (Step != scheduleTime.Step)
				return false;
			if (CustomTimes.Count != scheduleTime.CustomTimes.Count)
				return false;
			// Sorting both lists in place makes the comparison ignore order and leaves both
			// instances' CustomTimes sorted afterwards.
			CustomTimes.Sort();
			scheduleTime.CustomTimes.Sort();
			for (var i = 0; i < CustomTimes.Count; i++)
				if (CustomTimes[i] != scheduleTime.CustomTimes[i])
					return false;
			return true;
		}

		public void CopyTo(ScheduleTime scheduleTime)
		{
			// DaysOfWeek, UploadTimes and Version of the target stay unchanged.
			scheduleTime.Type = Type;
			scheduleTime.Time = Time;
			scheduleTime.Step = Step;
			scheduleTime.CustomTimes.Clear();
			if (CustomTimes.Count > 0)
				scheduleTime.CustomTimes.AddRange(CustomTimes);
		}

		public string ToXml()
		{
			return ToXml(this);
		}

		public static string ToXml(ScheduleTime schedule)
		{
			var converter = new TimeSpanConverter();
			var builder = new StringBuilder();

			using (var sw = new StringWriter(builder))
			{
				using (var w = new XmlTextWriter(sw))
				{
					// Produces root/schedule with type, version and daysofweek attributes. Then
					// comes a time element plus a step for Recurrent, or a times list for Custom,
					// and always an uploadtimes list; TimeSpans are written as invariant strings
					// such as "01:30:00".
					w.WriteStartElement("root");

					w.WriteStartElement("schedule");
					w.WriteAttributeString("type", ScheduleTypeToString(schedule.Type));
					w.WriteAttributeString("version", schedule.Version.ToString());
					w.WriteAttributeString("daysofweek", schedule.DaysOfWeek.ToString());
					if (schedule.Type != ScheduleType.Custom)
					{
						w.WriteStartElement("time");
						w.WriteAttributeString("value", converter.ConvertToInvariantString(schedule.Time));
						w.WriteEndElement();

						if (schedule.Type == ScheduleType.Recurrent)
						{
							w.WriteStartElement("step");
							w.WriteAttributeString("value", converter.ConvertToInvariantString(schedule.Step));
							w.WriteEndElement();
						}
					}
					else
					{
						w.WriteStartElement("times");
						foreach (var time in schedule.CustomTimes)
						{
							w.WriteStartElement("time");
							w.WriteAttributeString("value", converter.ConvertToInvariantString(time));
							w.WriteEndElement();
						}
						w.WriteEndElement();
					}
					w.WriteStartElement("uploadtimes");
					foreach (var time in schedule.UploadTimes)
					{
						w.WriteStartElement("time");
						w.WriteAttributeString("value", converter.ConvertToInvariantString(time));
						w.WriteEndElement();
					}
					w.WriteEndElement();
					w.WriteEndElement();

					w.WriteEndElement();
				}
				// The builder is read after the XML writer's using block has closed it, so all
				// written elements are in the text.
				return builder.ToString();
			}
		}

		public static ScheduleTime LoadFromXml(string xml)
		{
			var converter = new TimeSpanConverter();
			var result = new ScheduleTime();
			var doc = new XmlDocument();
			// Clearing XmlResolver stops the document from resolving external resources while
			// loading.
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			var root = doc.SelectSingleNode("/root/schedule");
			result.Version = XmlWorker.GetAttributeInt(root, "version", 1);
			// A missing attribute gives all seven days (127); a value above 255 makes
			// Convert.ToByte throw OverflowException.
			result.DaysOfWeek = Convert.ToByte(XmlWorker.GetAttributeInt(root, "daysofweek", 127));
			// A missing type attribute reaches ScheduleTypeFromString as an empty string and
			// throws NotImplementedException.
			result.Type = ScheduleTypeFromString(XmlWorker.GetAttributeString(root, "type", string.Empty));
			if (result.Type != ScheduleType.Custom)
			{
				var timeNode = root.SelectSingleNode("./time");
				result.Time = (TimeSpan)converter.ConvertFromInvariantString(XmlWorker.GetAttributeString(timeNode, "value", string.Empty));
				if (result.Type == ScheduleType.Recurrent)
				{
					var stepNode = root.SelectSingleNode("./step");
					result.Step = (TimeSpan)converter.ConvertFromInvariantString(XmlWorker.GetAttributeString(stepNode, "value", string.Empty));
				}
			}
			else
			{
				foreach (XmlNode node in root.SelectNodes("./times/time"))
				{
					var customTime = (TimeSpan)converter.ConvertFromInvariantString(XmlWorker.GetAttributeString(node, "value", string.Empty));
					result.CustomTimes.Add(customTime);
				}
			}
			foreach (XmlNode node in root.SelectNodes("./uploadtimes/time"))
			{
				var uploadTime = (TimeSpan)converter.ConvertFromInvariantString(XmlWorker.GetAttributeString(node, "value", string.Empty));
				result.UploadTimes.Add(uploadTime);
			}
			return result;
		}

		private static string ScheduleTypeToString(ScheduleType type)
		{
			switch (type)
			{
				case ScheduleType.OnceDay:
					return "onceDay";
				case ScheduleType.Recurrent:
					return "everyHour";
				case ScheduleType.Custom:
					return "custom";
				default:
					throw new NotImplementedException(((int)type).ToString());
			}
		}

		private static ScheduleType ScheduleTypeFromString(string type)
		{
			// Lowercasing makes the match case-insensitive, so the camel-case names from
			// ScheduleTypeToString read back; Recurrent travels as "everyHour".
			type = type.ToLowerInvariant();
			switch (type)
			{
				case "onceday":
					return ScheduleType.OnceDay;
				case "everyhour":
					return ScheduleType.Recurrent;
				case "custom":
					return ScheduleType.Custom;
			}
			throw new NotImplementedException(type);
		}

		private DateTime GoToNextDay(DateTime date)
		{
			return GoTo(date, 1);
		}

		private DateTime GoToPrevDay(DateTime date)
		{
			return GoTo(date, -1);
		}

		/// <summary>
		/// Moves at least one day in the given direction and keeps going until
		/// DayOfWeekUtils.IsThatDay accepts the weekday; the time of day is preserved.
		/// </summary>
		private DateTime GoTo(DateTime date, int days)
		{
			bool thatDay;
			do
			{
				date = date.AddDays(days);
				thatDay = DayOfWeekUtils.IsThatDay(DaysOfWeek, date.DayOfWeek);
			}
			while (!thatDay);
			return date;
		}

		/// <summary>
		/// определить следующее время запуска
		/// </summary>
		/// <param name="curDate">время, относительно которого необходимо определить следующее время запуска</param>
		/// <returns></returns>
		public DateTime GetNextTimeForExecute(DateTime curDate)
		{
			return GetNextTimeForExecute(curDate, null);
		}

		/// <summary>
		/// определить следующее время запуска
		/// </summary>
		/// <param name="curDate">время, относительно которого необходимо определить следующее время запуска</param>
		/// <param name="startPoint">правило, по которому запускалась сессия резервного копировании, к которой относится расписание на вход, например, после Full обычно запускается Diff. Отличие будет в том, что первый Diff запустится сразу, если на момент запуска Full расписание требует, чтобы вторая задача запустилась сразу же</param>
		/// <returns></returns>
		public DateTime GetNextTimeForExecute(DateTime curDate, ScheduleTime startPoint)
		{
			switch (this.Type)
			{
				case ScheduleType.OnceDay:
					// On a disallowed day the search restarts at midnight of the next allowed day,
					// so that day's Time is still reachable.
					if (!DayOfWeekUtils.IsThatDay(DaysOfWeek, curDate.DayOfWeek))
					{
						var temp = GoToNextDay(curDate);
						curDate = temp.Date;
					}

					// A moment exactly at Time returns that moment. For example, with all days
					// allowed and Time 02:00, Monday 03:00 gives Tuesday 02:00 and Monday 01:00
					// gives Monday 02:00.
					if (curDate.TimeOfDay > this.Time)
					{
						var date = GoToNextDay(curDate.Date);
						return date.Add(this.Time);
					}
					else
					{
						var date = curDate.Date;
						return date.Add(this.Time);
					}
				case ScheduleType.Recurrent:
					// A zero or negative Step would never advance the loop below, so it is
					// rejected up front.
					if (this.Step.TotalMilliseconds <= 0)
						throw new ArgumentException("Step=" + this.Step);
					DateTime prevTime;
					// With a start point, the step grid is anchored on the start point's last run
					// before curDate instead of this schedule's own.
					if (startPoint == null)
						prevTime = GetPrevTime(curDate);
					else
						prevTime = startPoint.GetPrevTime(curDate);
					// Steps forward from the last slot until reaching curDate or later. Example
					// with Time 08:00, Step 4h, all days and curDate 13:00: GetPrevTime gives
					// 12:00 and one step gives 16:00. Since the next day's 08:00 start is later,
					// 16:00 is returned.
					do
					{
						prevTime = prevTime.Add(this.Step);
					}
					while (prevTime < curDate);
					// Without a start point, a fresh daily start that comes before the next grid
					// slot wins.
					if (startPoint == null)
					{
						var nextTime = GetNextStartDate(curDate);
						if (nextTime < prevTime)
							return nextTime;
					}
					return prevTime;
				case ScheduleType.Custom:
					// Moves to the start of the next allowed day, so an earlier
					// custom time on that day can still be picked.
					if (!DayOfWeekUtils.IsThatDay(DaysOfWeek, curDate.DayOfWeek))
					{
						curDate = GoToNextDay(curDate).Date;
					}
					// Sorts CustomTimes in place; an empty list makes the next line throw
					// ArgumentOutOfRangeException.
					CustomTimes.Sort();

					var last = CustomTimes[CustomTimes.Count - 1];
					// Past the last time of the day, the run moves to the first time of the next
					// allowed day. Otherwise the first time at or after curDate's time of day is
					// taken; times 06:00 and 18:00 from 12:00 give 18:00 the same day.
					if (curDate.TimeOfDay > last)
					{
						var date = GoToNextDay(curDate.Date);
						return date.Add(CustomTimes[0]);
					}
					foreach (var time in CustomTimes)
						if (curDate.TimeOfDay <= time)
						{
							var date = curDate.Date;
							return date.Add(time);
						}
					throw new ArgumentException("custom times");
				default:
					throw new NotImplementedException(((int)this.Type).ToString());
			}
		}

		private DateTime GetPrevTime(DateTime curDate)
		{
			// Finds the latest daily start before curDate. For a Recurrent schedule it then walks
			// forward by Step, stopping at the slot whose next step would reach or pass curDate.
			var prevTime = GetPrevStartDate(curDate);
			if (this.Type == ScheduleType.Recurrent)
			{
				var tempTime = prevTime;
				while (true)
				{
					tempTime = prevTime.Add(this.Step);
					if (tempTime >= curDate)
					{
						break;
					}
					prevTime = tempTime;
				}
			}
			return prevTime;
		}

		private DateTime GetNextStartDate(DateTime curDate)
		{
			// An equal time of day counts as today; a disallowed day or a Time already passed
			// moves to the next allowed day.
			if (!DayOfWeekUtils.IsThatDay(DaysOfWeek, curDate.DayOfWeek) || Time < curDate.TimeOfDay)
				curDate = GoToNextDay(curDate);

			return curDate.Date.Add(this.Time);
		}

		private DateTime GetPrevStartDate(DateTime curDate)
		{
			// Mirror of GetNextStartDate: a disallowed day or a Time not yet reached moves back to
			// the previous allowed day.
			if (!DayOfWeekUtils.IsThatDay(DaysOfWeek, curDate.DayOfWeek) || Time > curDate.TimeOfDay)
				curDate = GoToPrevDay(curDate);
			return curDate.Date.Add(this.Time);
		}

        public TimeSpan[] GetExecutionTimesForDay()
        {
            switch (this.Type)
            {
                case ScheduleType.OnceDay:
                    return new[] { this.Time };
                case ScheduleType.Recurrent:
                    // Lists Time, Time+Step and so on while under 24 hours; Time 22:00 with Step
                    // 1h gives 22:00 and 23:00. Step must be positive for the loop to end.
                    var result = new List<TimeSpan>();
                    var time = this.Time;
                    while (time.TotalHours < 24)
                    {
                        result.Add(time);
                        time = time.Add(this.Step);
                    }
                    result.Sort();
                    return result.ToArray();
                case ScheduleType.Custom:
                    // Sorts CustomTimes in place and returns an array copy of it.
                    CustomTimes.Sort();
                    return CustomTimes.ToArray();
                default:
                    throw new NotImplementedException(((int)this.Type).ToString());
            }
        }

		public override string ToString()
		{
			return string.Format("начиная {0} с шагом {1}, дни недели: {2}[msg]", Time, Step, DayOfWeekUtils.GetDaysPeriodText(DaysOfWeek));
		}

	}
}
