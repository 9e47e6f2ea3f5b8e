namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Range of history a query asks for (HistoryRange.Type). Custom and Today use
    /// HistoryRange.LocalDate. The agent and the GUI name some ranges differently; such names
    /// share one value.
    /// </summary>
    [System.Serializable]
    public enum HistoryRangeType
    {
        Last24Hours = 0,
        Last7Days = 1,
        Last30Days = 2,
        Custom = 3,
        Today = 4,
        Yesterday = 5,
        LastThreeDays = 6,
        Full = 7,

        LastDay = Last24Hours,
        LastWeek = Last7Days,
        LastMonth = Last30Days,
        Month = Last30Days,
        CustomDay = Custom,
    }
}
