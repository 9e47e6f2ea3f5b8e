/*
 * Formats values for display: shortened paths, byte sizes, saved-space percentages, dates,
 * durations, times of day and an HTML description of a backup schedule. All members are static and
 * keep no state, and sizes use 1024-based units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool.Utils
{
    class DataFormater
    {
        const int I_1Kb = 1024;
        const int I_1Mb = 1024 * 1024;
        const int I_1Gb = 1024 * 1024 * 1024;

        /// <summary>
        /// Uses a backslash as the separator.
        /// </summary>
        public static string PathWithDotsImproved(string fullName, int length)
        {
            return PathWithDotsImproved(fullName, length, "\\");
        }

        /// <summary>
        /// Keeps the first segment and as many trailing segments as fit within length, putting
        /// "..." in place of the rest. The 5 matches the length of "..." with a one-character
        /// separator on each side.
        /// </summary>
        public static string PathWithDotsImproved(string fullName, int length, string separator)
        {
            if (fullName.Length <= length)
                return fullName;

            int iLast = fullName.LastIndexOf(separator);
            // The path is returned whole when it has fewer than three separators (tested here and
            // in the next two checks), or when its second-to-last separator is at most five
            // characters after the first.
            if (iLast == -1 || iLast == 0)
                return fullName;

            int iPrevLasr = fullName.LastIndexOf(separator, iLast - 1);
            if (iPrevLasr == -1)
                return fullName;

            int iFirst = fullName.IndexOf(separator);
            if (iFirst == iPrevLasr)
                return fullName;

            if (iPrevLasr <= iFirst + 5)
                return fullName;

            var strings = fullName.Split(new [] { separator }, StringSplitOptions.None);
            var firstLength = strings[0].Length;
            var lastLength = strings[strings.Length - 1].Length;

            // When even the first and last segments don't fit, only those two are kept, so the
            // result may still exceed length.
            if (firstLength + lastLength + 5 > length)
                return strings[0] + separator + "..." + separator + strings[strings.Length - 1];

            int temp = strings.Length - 1;

            // Walks backwards adding segments with their separators until the total passes length;
            // copying starts at temp + 1, so the segment that overflowed is dropped. For
            // C:\Data\Backups\Daily\db.bak (28 chars) and length 20, 2+6+5 fits, adding Daily
            // gives 19 and adding Backups gives 27, so the result is C:\...\Daily\db.bak.
            while (firstLength + lastLength + 5 <= length)
            {
                lastLength += strings[--temp].Length + 1;
            }

            string res = strings[0] + separator + "...";

            for (int i = temp + 1; i < strings.Length; i++)
                res += separator + strings[i];

            return res;
        }


        /// <summary>
        /// Divides by 1024 while the whole quotient is at least 1, up to TB, and shows the last
        /// quotient with two decimals. For example, 1536 gives "1.50 KB" and 1023 gives "1023.00
        /// B". Negative sizes are never scaled and stay in bytes.
        /// </summary>
        public static string GetFormatSize(long dataSize)
        {
            string[] file_size = { "B", "KB", "MB", "GB", "TB" };

            int i;
            double result = dataSize;
            for (i = 0; dataSize / I_1Kb > 0 && i < file_size.Length - 1; i++, dataSize /= I_1Kb)
            {
                result = ((double)dataSize / I_1Kb);
            }

            return string.Format("{0:0.00} {1}", result, file_size[i]);
        }

        /// <summary>
        /// Returns the percent saved: 100 minus revisionSize as a share of backupSize, so 25 and
        /// 100 give "75.00%". A zero in either argument gives 0, and an exact 100 becomes 99.99.
        /// </summary>
        public static string GetFormatRatio(long revisionSize, long backupSize)
        {
            double res;
            if (backupSize == 0 || revisionSize == 0)
                res = 0;
            else
                res = 100 - (double)revisionSize * 100 / backupSize;

            if (res == 100)
                res = 99.99;

            return string.Format("{0:f}%", res);
        }

        /// <summary>
        /// Uses the same 1024 steps as GetFormatSize but rounds to a whole number with Math.Round,
        /// which takes midpoints to the even neighbour. So 1536 gives "2 KB" and 2560 also gives "2
        /// KB".
        /// </summary>
        public static string GetFormatSizeWithRound(long dataSize)
        {
            string[] display = { "B", "KB", "MB", "GB", "TB" };
            int index;
            double size = Convert.ToDouble(dataSize);
            for (index = 0; (dataSize / I_1Kb) > 0; dataSize = dataSize / I_1Kb)
            {
                size = ((double)dataSize / I_1Kb);
                index++;
            }
            var intSize = (int)Math.Round(size);
            return string.Format("{0} {1}", intSize, (display[index]));
        }

        public static double GetRatio(long revisionSize, long backupSize)
        {
            double ratio;
            if (backupSize == 0 || revisionSize == 0)
                ratio = 0;
            else  ratio = 100 - (((double)revisionSize * 100) / (double)backupSize);
            if (ratio == 100)
                ratio = 99.99;
            return ratio;
        }

        public static string GetFormatDate(DateTime date)
        {
            return date.ToShortDateString() + " " + date.ToShortTimeString();
        }

        /// <summary>
        /// Uses the largest unit below the next threshold, so 90 seconds gives "1 min 30 sec". A
        /// day or more is rebuilt without fractional seconds and printed as TimeSpan text, such as
        /// "1.02:03:04".
        /// </summary>
        public static string GetFormatDuration(TimeSpan time)
        {
            if (time.TotalSeconds < 1)
                return "less 1 sec";

            if (time.TotalMinutes < 1)
                return string.Format("{0} sec", time.Seconds);

            if (time.TotalHours < 1)
                return string.Format("{0} min {1} sec", time.Minutes, time.Seconds);

            if (time.TotalDays < 1)
                return string.Format("{0} hour {1} min", time.Hours, time.Minutes);

            time = new TimeSpan(time.Days, time.Hours, time.Minutes, time.Seconds);
            return time.ToString();
        }

        public static string GetFormatRemainingTime(TimeSpan time)
        {
            // Minutes are truncated, so anything under 2 minutes reads "less than 1 minute". 1 h
            // 30 min gives "1 hour 30 minutes", and from one day on only total hours are shown, so
            // 30 hours gives "30 hours".
            if ((int)time.TotalMinutes <= 1)
                return "less than 1 minute";
            if ((int)time.TotalHours < 1)
                return String.Format("{0} minute{1}", time.Minutes, time.Minutes > 1 ? "s" : "");
            if ((int)time.TotalDays < 1)
			{
			    if (time.Minutes > 0)
					return String.Format("{0} hour{1} {2} minute{3}", time.Hours, time.Hours > 1 ? "s" : "", time.Minutes, time.Minutes > 1 ? "s" : "");
				else
					return String.Format("{0} hour{1}", time.Hours, time.Hours > 1 ? "s" : "");
			}
            else
            return String.Format("{0} hours", (int)time.TotalHours);
        }

        /// <summary>
        /// Adds time to today's midnight and shows the culture's short time, so spans of a day or
        /// more show only their time-of-day part. If the addition throws, the plain TimeSpan text
        /// is returned.
        /// </summary>
        public static string TimeSpanToString(TimeSpan time)
        {
            string result;
            try
            {
                DateTime dt = DateTime.Today;
                result = dt.Add(time).ToShortTimeString();
            }
            catch (Exception)
            {
                result = time.ToString();
            }
            return result;
        }

        /// <summary>
        /// Builds HTML naming the scheduled databases, how often they are backed up and to where,
        /// then which of them are uploaded. A null schedule or null database list gives an empty
        /// string.
        /// </summary>
        internal static string GetHTMLFormatScheduleInfo(ScheduleInfo schedule, DatabaseInfo[] databases)
        {            
            if (schedule == null || databases == null)
                return string.Empty;

            string[] databasesArray = new string[databases.Length];
            for (int i = 0; i < databases.Length; i++)
            {
                databasesArray[i] = string.Format("<nobr>{0}</nobr>", databases[i].Name);
            }

            System.Text.StringBuilder sb = new StringBuilder();

            // More than three names go in an indented block under the heading; up to three stay
            // inline.
            if (databases.Length > 3)
            {
                sb.AppendFormat("The following databases<br>");
                sb.AppendFormat("<div style='font-family:Tahoma;font-size:8.25pt;padding-left:35px;'>{0} </div>", string.Join(", ", databasesArray));
            }
            else
            {
                sb.AppendFormat("The following databases {0}<br>", string.Join(", ", databasesArray));
            }

            // Any type other than daily or custom is described as hourly, and custom shows its
            // count of times, such as "3 times a day".
            var sTime = ScheduleTime.LoadFromXml(schedule.Schedule);
            string scheduleType = string.Empty;

            if (sTime.Type == ScheduleTime.ScheduleType.Daily)
                scheduleType = "daily";
            else if (sTime.Type == ScheduleTime.ScheduleType.Custom)
                scheduleType = string.Format("{0} times a day", sTime.CustomTimes.Count);
            else
                scheduleType = "hourly";

            sb.AppendFormat("{0} backed up {1}", databases.Length == 1 ? "is" : "are", scheduleType);
            sb.Append("<br>");
            sb.AppendFormat("to the {0}", schedule.BackupRootPath);
            sb.Append("<br>");

            List<string> dbNames = new List<string>();

            // Only databases marked NeedUpload are listed here, with the same three-name layout
            // rule; the verb is "is" only for exactly one.
            for (int i = 0; i < databases.Length; i++)
            {
                if (databases[i].NeedUpload)
                {
                    dbNames.Add(string.Format("<nobr>{0}</nobr>", databases[i].Name));
                }
            }

            databasesArray = dbNames.ToArray();

            if (databasesArray.Length > 3)
            {
                sb.AppendFormat("The following databases<br>");
                sb.AppendFormat("<div style='font-family:Tahoma;font-size:8.25pt;padding-left:35px;'>{0} </div>", string.Join(", ", databasesArray));
            }
            else
            {
                sb.AppendFormat("The following databases {0}<br>", string.Join(", ", databasesArray));
            }

            sb.AppendFormat("{0} uploaded to the cloud", databasesArray.Length == 1 ? "is" : "are");
            var text2 = string.Format("<span style='font-family:Tahoma;font-size:8.25pt;padding-top:0px;'>{0}</span>", sb);
            var content = string.Format("<body style='margin-top:8px;'>{0}</body>", text2);

            return content;
        }
    }
}
