/*
 * Turns raw values into short display text: long paths lose middle folders to three dots, byte
 * counts get a binary unit, compression ratios become percentages, and dates and time spans become
 * readable strings. The methods are static and independent of each other; GetFormatRatio formats
 * the value from GetRatio, and the two-argument path overload passes the platform's directory
 * separator to the three-argument one.
 */
using System;
using System.IO;

namespace TalreRix.GuiTool.Utils
{
    public class DataFormater
    {
        /// <summary>
        /// Сокращает строку в двух местах - первый период, последний пеиод. Заменяет середину строки на 3 точки.
        /// Формат пути : [1 период]\...\[N-1][ период][N][ период]
        /// Предполагает что на входе была строка полного пути к файлу или папке.
        /// </summary>
        /// <param name="fullName"> Полный путь какого-либо файла или папки</param>
        /// <param name="length"> Наибольшая длина строки </param>
        public static string PathWithDotsImproved(string fullName, int length)
        {
            return PathWithDotsImproved(fullName, length,
                                        Path.DirectorySeparatorChar.ToString());
        }

        public static string PathWithDotsImproved(string fullName,	int length, string separator)
        {
            if (fullName.Length <= length)
                return fullName;            
            // Paths with no separator, with one only at position 0, or with just one or two
            // separators have nothing to elide, so they come back whole even when they are longer
            // than length.
            int lastPeriodPos = fullName.LastIndexOf(separator);
            if (lastPeriodPos == -1 || lastPeriodPos == 0)
                return fullName;      
            int preLastPeriodPos = fullName.LastIndexOf(separator, lastPeriodPos - 1);
            if (preLastPeriodPos == -1)
                return fullName;             
            int firstPeriodPos = fullName.IndexOf(separator);             
            if (firstPeriodPos == preLastPeriodPos)
                return fullName;      
            // A gap of five characters or less before the second-to-last separator is also left as
            // it is.
            if (preLastPeriodPos <= firstPeriodPos + 5)
                return fullName;           
            string[] nodes = fullName.Split(new string[] { separator }, StringSplitOptions.None);
            int startNodeLength = nodes[0].Length;
            int endNodeLength = nodes[nodes.Length - 1].Length;
            // The 5 counts two one-character separators and three dots. When the first and last
            // parts alone don't fit, first\...\last is returned even if it is still longer than
            // length.
            if ((startNodeLength + endNodeLength) + 5 > length)
                return nodes[0] + separator + "..." + separator + nodes[nodes.Length - 1]; 
            int lastNode = nodes.Length - 1;
            // Grows the kept tail leftward one part at a time, adding 1 for each separator, until
            // it overflows; the part that overflowed is then left out, because output starts at
            // lastNode + 1. Example: C:\Users\Name\Documents\Projects\file.txt at length 25 gives
            // a tail of 8, then 17 (2+17+5=24 fits), then 27 (too long), so the result is
            // C:\...\Projects\file.txt.
            while ((startNodeLength + endNodeLength) + 5 <= length)
                endNodeLength = endNodeLength + nodes[--lastNode].Length + 1;            
            string resStr = nodes[0] + separator + "..."; 
            for (int indexNode = lastNode + 1; indexNode < nodes.Length; indexNode++)
                resStr = resStr + separator + nodes[indexNode];
          return resStr;         
        }

        //Создает строку с размером файла с соотвествующим мерным показателем и с округлением
        public static string GetFormatSize(long dataSize)
        {
            string[] display = { "B", "KB", "MB", "GB", "TB" };
            int index     = 0;
            double size   = 0;
            if (dataSize < 1024)
                size = dataSize;
            else
                for (index = 0; (dataSize / 1024) > 0; dataSize = dataSize / 1024)
                {
                    size = ((double)dataSize / 1024);
                    index++;
                }
            // The 0.00 format uses the current culture's decimal mark, and Replace turns a decimal
            // comma into a dot.
            return string.Format("{0:0.00} {1}", size, (display[index])).Replace(',','.');
        }

        public static string GetFormatSizeWithRound(long dataSize)
        {
            string[] display = { "B", "KB", "MB", "GB", "TB" };
            int index;
            double size = Convert.ToDouble(dataSize);
            for (index = 0; (dataSize / 1024) > 0; dataSize = dataSize / 1024)
            {
                size = ((double)dataSize / 1024);
                index++;
            }
            // Math.Round sends halves to the even neighbour, so 2560 bytes (2.5 KB) prints 2 KB
            // and 3584 bytes (3.5 KB) prints 4 KB.
            var intSize = (int)Math.Round(size);
            return string.Format("{0} {1}", intSize, (display[index]));
        }

        public static string GetFormatRatio(long revisionSize, long backupSize)
        {
            return String.Format("{0:f}%", GetRatio(revisionSize, backupSize));
        }

        public static double GetRatio(long revisionSize, long backupSize)
        {
            double ratio;
            // A zero on either side gives 0 instead of dividing. Otherwise the result is the
            // percent saved, so a revision of 25 against a backup of 100 gives 75.
            if (backupSize == 0 || revisionSize == 0)
                ratio = 0;
            else  ratio = 100 - (((double)revisionSize * 100) / (double)backupSize);
            // An exact 100 appears when a tiny revision's share is lost in double precision next
            // to 100. It is shown as 99.99 instead.
            if (ratio == 100)
                ratio = 99.99;
            return ratio;
        }

        //Создает строку формата локализовання даты для показа в гриде
        public static string GetFormatDate(DateTime date)
        {
            // Catches default(DateTime), whose year is 1, and shows it as an empty cell.
            if (date.Year < 1000)
                return String.Empty;
            return date.ToShortDateString() + " " + date.ToShortTimeString();
        }

        public static string GetFormatDuration(TimeSpan time)
        {
            // Each total is truncated by the int cast, so 90 seconds prints 1 min 30 sec.
            if ((int)time.TotalSeconds < 1)
                return "less 1 sec";
            if ((int)time.TotalMinutes < 1)
                return String.Format("{0} sec", time.Seconds);
            if ((int)time.TotalHours < 1)
                return String.Format("{0} min {1} sec", time.Minutes,time.Seconds);
            if ((int)time.TotalDays < 1)
                return String.Format("{0} hour {1} min", time.Hours, time.Minutes);
            // Rebuilding the span drops the milliseconds, so ToString prints d.hh:mm:ss, for
            // example 1.02:03:04.
            time = new TimeSpan(time.Days, time.Hours, time.Minutes, time.Seconds);
            return time.ToString();
        }
        
        public static string GetFormatRemainingTime(TimeSpan time)
        {
            // Truncation together with <= sends anything under two minutes here, 1 min 59 s
            // included.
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

        public static string TimeSpanToString(TimeSpan time)
        {
            string result;
            try
            {
                DateTime dt = DateTime.Today;
                // Adds the span to today's midnight and prints its short clock time in the current
                // culture, so 25 hours shows as 1:00. If the addition throws, the span's own text
                // is used instead.
                result = dt.Add(time).ToShortTimeString();
            }
            catch (Exception)
            {
                result = time.ToString();
            }
            return result;
        }
    }
}
