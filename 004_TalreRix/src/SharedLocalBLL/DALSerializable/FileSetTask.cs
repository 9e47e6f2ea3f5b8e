/*
 * Serializable settings for a file set backup: compression, passphrase, expiry, template, and how
 * often to rescan.
 */
using System;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class FileSetTask
    {
        public int Id;
        public bool Compress;
        public string Passphrase;
        public int ExpireAfterDays;
        public string Template;
        public int RescanPeriod;
        public PeriodType RescanPeriodType;

        /// <summary>
        /// Only Hours and Minutes are supported, and other types throw NotSupportedException.
        /// Example: RescanPeriod 30 with Minutes gives 00:30:00.
        /// </summary>
        public TimeSpan GetRescanPeriod()
        {
            switch (RescanPeriodType)
            {
                case PeriodType.Hours:
                    return TimeSpan.FromHours(RescanPeriod);
                case PeriodType.Minutes:
                    return TimeSpan.FromMinutes(RescanPeriod);
                default:
                    throw new NotSupportedException(RescanPeriodType.ToString());
            }
        }
    }

    
}
