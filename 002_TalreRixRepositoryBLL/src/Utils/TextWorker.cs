using System;
using System.Collections.Generic;
using System.Text;

namespace TalreRix.RepositoryBLL.Utils
{
	public class TextWorker
	{
		public static string DayCountToString(int days)
		{
			return days == 1 ? "1 day" : string.Format("{0} days", days);
		}

		public static string ActivationCountMessage(int activatedCount, long canActivateCount)
		{
			// A limit of zero or less leaves out the "of N allowed" part.
			var msg = canActivateCount <= 0
				? string.Format("You have activated {0} GalviRen Backup agents.", activatedCount)
				: string.Format("You have activated {0} of the {1} allowed GalviRen Backup agents.", activatedCount, canActivateCount);

			return msg;
		}

		/// <summary>
		/// This function should be used, when date and time needed. For example: Console.WriteLine("{0} - {1:g}", DateTime.Now, "Hello World!");
		/// </summary>
		/// <param name="format">Format of input string</param>
		/// <param name="args">Additional output info. </param>
		/// <returns></returns>
		public static string FormatWithDate(string format, params object[] args)
		{
			return FormatWithDate(System.DateTime.Now, format, args);
		}

		/// <summary>
		/// This function should be used, when date and time needed. For example: Console.WriteLine("{0} - {1:g}", DateTime.Now, "Hello World!");
		/// </summary>
		/// <param name="date">Date to be printed</param>
		/// <param name="format">Format of input string</param>
		/// <param name="args">Additional output info. </param>
		/// <returns>string like FormatWithDate("Execute query {0}", "ResumeMaintenance", DateTime.Now)</returns>
		public static string FormatWithDate(DateTime date, string format, params object[] args)
		{
			// The date and time use the current culture. The result always ends with
			// Environment.NewLine.
			return date.ToShortDateString() + " " + date.ToLongTimeString() + ": " + String.Format(format, args) + Environment.NewLine;
		}

		/// <summary>
		/// Shortens a backslash path to fit the pixel width by swapping middle segments for "...".
		/// The first and last segments always stay.
		/// </summary>
		public static string GetPathWithDots(System.Drawing.Font font, string path,
			int widthInPixels)
		{
			var _s = System.Windows.Forms.TextRenderer.MeasureText(path, font);
			if (_s.Width <= widthInPixels)
			{
				return path;
			}
			string splitter = @"\";
			List<string> singlePaths = new List<string>(path.Split(new[] { splitter }, StringSplitOptions.None));
			string res = path;
			// For example, a\b\c\d\e becomes a\b\...\d\e, then a\b\...\e, then a\...\e.
			while (singlePaths.Count > 2)
			{
				int point_i = singlePaths.Count / 2;
				singlePaths[point_i] = "...";

				res = string.Join(splitter, singlePaths.ToArray());
				_s = System.Windows.Forms.TextRenderer.MeasureText(res, font);

				if (_s.Width <= widthInPixels)
				{
					return res;
				}
				singlePaths.RemoveAt(point_i);
			}

			// The result can still be too wide. A path with two or fewer segments comes back
			// unchanged.
			return res;
		}

		/// <summary>
		/// For example, 2h 5m gives "2h 05m", 20m gives "20m", 10m 7s gives "10m 07s", and 45s
		/// gives "45s".
		/// </summary>
		public static string SpanToText(TimeSpan timeSpan)
		{
			string res;

			if (timeSpan.Days > 0)
			{
				// TotalHours is rounded, so 1 day 3h 40m gives "28h".
				res = System.Convert.ToInt32(timeSpan.TotalHours).ToString() + "h";
			}
			else if (timeSpan.Hours > 0)
			{
				if (timeSpan.Minutes == 0)
				{
					res = timeSpan.Hours.ToString() + "h";
				}
				else
				{
					res = string.Format("{0}h {1:D2}m", timeSpan.Hours, timeSpan.Minutes);
				}
			}
			else if (timeSpan.Minutes > 15)
			{
				// Seconds are dropped once the span is over 15 minutes.
				res = timeSpan.Minutes.ToString() + "m";
			}
			else if (timeSpan.Minutes == 0)
			{
				res = timeSpan.Seconds.ToString() + "s";
			}
			else
			{
				res = string.Format("{0}m {1:D2}s", timeSpan.Minutes, timeSpan.Seconds);
			}

			return res;
		}

		public static string AddAsTabbed(string text)
		{
			StringBuilder sb = new StringBuilder();
			var lines = text.Trim().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var line in lines)
			{
				if (line == null) continue;
				// Trim also removes the \r of CRLF input. A line of only spaces becomes a lone
				// tab.
				string als = "\t" + line.Trim();
				if (als.Length == 0) continue;
				sb.AppendLine(als);
			}
			return sb.ToString();
		}
	}
}
