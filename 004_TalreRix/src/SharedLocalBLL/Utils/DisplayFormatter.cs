using System;

namespace TalreRix.SharedLocalBLL.Utils
{
    /// <summary>
    /// Texts the settings classes show to the user. They are the same as the GUI's DataFormater
    /// gives, which the library cannot reach.
    /// </summary>
    public static class DisplayFormatter
    {
        /// <summary>
        /// Size in B, KB, MB, GB or TB with two decimals and a dot as separator, e.g. "1.50 KB".
        /// </summary>
        public static string GetFormatSize(long dataSize)
        {
            string[] display = { "B", "KB", "MB", "GB", "TB" };
            int index = 0;
            double size = 0;
            if (dataSize < 1024)
                size = dataSize;
            else
                for (index = 0; (dataSize / 1024) > 0; dataSize = dataSize / 1024)
                {
                    size = ((double)dataSize / 1024);
                    index++;
                }
            return string.Format("{0:0.00} {1}", size, (display[index])).Replace(',', '.');
        }

        /// <summary>
        /// Time of day in the short time format of the culture, e.g. "14:30".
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
    }
}
