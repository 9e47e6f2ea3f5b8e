/*
 * Stores a set of weekdays as a bit mask in one byte, where bit n stands for DayOfWeek value n, so
 * Sunday is 0x01 and Saturday is 0x40. Helpers convert between masks and DayOfWeek arrays, set or
 * clear one day, test membership, and walk the week in the current culture's order.
 * GetDaysPeriodText combines these to build text such as Mon-Wed, Fri.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TalreRix.SharedLocalBLL.Utils
{
    public static class DayOfWeekUtils
    {
        /// <summary>
        /// All seven day bits set.
        /// </summary>
        public const byte B_EVERYDAYS = 0x7F;

        public static DayOfWeek[] DaysOfWeekFromByte(byte value)
        {
            var days = new List<DayOfWeek>();
            // For example, 0x41 yields Sunday and Saturday.
            for (int i = 0; i < 8; i++)
            {
                if ((value & 0x01) != 0)
                    days.Add((DayOfWeek)i);
                value = (byte)(value >> 1);
            }
            return days.ToArray();
        }

        public static byte DayOfWeekToByte(DayOfWeek day)
        {
           return (byte)(1 << (int)day);
        }

        public static byte DayOfWeekToByte(DayOfWeek[] days)
        {
            int code = 0;
            foreach (var day in days)
            {
                code = code | DayOfWeekToByte(day);
            }
            return (byte)code;
        }

        public static bool IsEveryDays(byte code)
        {
            // Any mask of 0x7F or above counts as every day, 0x80 included.
            return code >= 0x7F;
        }

        public static byte IncludeDay(byte source, DayOfWeek day)
        {
            byte dayCode = DayOfWeekToByte(day);
            return (byte)(source | dayCode);
        }

        public static byte ExcludeDay(byte source, DayOfWeek day)
        {
            byte dayCode = DayOfWeekToByte(day);
            // Inverting the single bit and ANDing it with source clears only that day.
            dayCode = (byte)(~dayCode);
            return (byte)(source & dayCode);
        }

        public static bool IsThatDay(byte mask, DayOfWeek dayOfWeek)
        {
            if (IsEveryDays(mask))
                return true;
            byte dayCode = DayOfWeekToByte(dayOfWeek);
            bool result = ((mask & dayCode) != 0);
            return result;
        }

        public static DayOfWeek GetFirstDay(byte value)
        {
            // Walks the week in culture order, so with Monday first the mask 0x41 returns
            // Saturday, not Sunday.
            var days = GetListDayOfWeek();
            foreach (var day in days)
            {
                if (IsThatDay(value, day))
                    return day;
            }
            // An empty mask has no set day, so the culture's first weekday is returned.
            return CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
        }

        public static DayOfWeek[] GetListDayOfWeek()
        {
            var result = new List<DayOfWeek>();
            DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            var days = (DayOfWeek[]) Enum.GetValues(typeof (DayOfWeek));
            // Enum.GetValues lists Sunday through Saturday. Rotating from the culture's first day
            // and wrapping at 7 gives Mon through Sun when Monday is first.
            int i = Array.IndexOf(days, firstDay);
            for (int j = 0; j < days.Length; j++)
            {
                int pos = i + j;
                if (pos >= days.Length)
                    pos = pos - days.Length;
                var day = days[pos];
                result.Add(day);
            }
            return result.ToArray();
        }

        public static string GetDaysPeriodText(byte daysOfWeekMask)
        {
            if (IsEveryDays(daysOfWeekMask))
                return "day";

            var days = DaysOfWeekFromByte(daysOfWeekMask);
            // A single day prints its full invariant name, such as Monday; several days print
            // abbreviations.
            if (days.Length == 1)
                return CultureInfo.InvariantCulture.DateTimeFormat.DayNames[(int)days[0]];

            var result = string.Empty;
            int j = 0;
            const int COUNT = 7;

            days = GetListDayOfWeek();

            // Scans the culture-ordered week for runs of consecutive set days. A run of one prints
            // Mon, a run of two prints Mon, Tue, and three or more print Mon-Wed; a range that
            // follows earlier text is joined with a bare comma, as in Mon,Wed-Fri. With Monday
            // first, mask 0x2E gives Mon-Wed, Fri. Runs don't wrap past the end of the week, so
            // Sat, Sun and Mon give Mon, Sat, Sun.
            for (; j < COUNT; j++)
            {
                DayOfWeek currDay = days[j];
                if (IsThatDay(daysOfWeekMask, currDay))
                {
                    var firstItemIndex = j;
                    while (j < COUNT && IsThatDay(daysOfWeekMask, days[j]))
                        j++;
                    int sumLength = j - firstItemIndex;
                    switch (sumLength)
                    {
                        case 0:
                            break;
                        case 1:
                            result = AddItemText(result, currDay);
                            break;
                        case 2:
                            {
                                var text1 = GetTextValue(days[firstItemIndex]);
                                var text2 = GetTextValue(days[j - 1]);
                                if (result.Length > 0)
                                    result += ", ";
                                result = result + text1 + ", " + text2;
                                break;
                            }
                        default:
                            {
                                var text1 = GetTextValue(days[firstItemIndex]);
                                var text2 = GetTextValue(days[j - 1]);
                                if (result.Length > 0)
                                    result += ",";
                                result = result + text1 + "-" + text2;
                                break;
                            }
                    }
                }
            }

            return result;
        }

        private static string AddItemText(string text, DayOfWeek day)
        {
            string item = GetTextValue(day);
            if (text.Length > 0)
                text += ", ";
            text += item;
            return text;
        }
        
        private static string GetTextValue(DayOfWeek day)
        {
            string item = GetShortDayName(day);
            return item;
        }

        public static string GetShortDayName(DayOfWeek day)
        {
            // Invariant abbreviations indexed by DayOfWeek value, so the text is the same in every
            // culture.
            var days = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames;
            return days[(int)day];
        }
    }
}
