using CloudBLL.BLL;

namespace TalreRix.GuiTool.ServiceObjects
{
    /// <summary>
    /// Limits of the account's current plan that the schedule wizard checks. Zero means no limit.
    /// </summary>
    public class AppState
    {
        public long MaxSqlServerCount;
        public long MaxDbCount;
        /// <summary>
        /// Uploads allowed per FrequencyMeasure (an hour or a day).
        /// </summary>
        public int MaxRevFrequency;
        public QuotaSizeType FrequencyMeasure;
    }
}
