namespace TalreRix.GuiTool.CheckUpdates
{
    public enum EUpdateCheckType
    {
        NoCheck = 0,
        AskBeforeCheck = 1,
        SilentCheck = 2
    }

    /// <summary>
    /// Every value except OnStart is the interval in days.
    /// </summary>
    public enum ECheckUpdateFrequency
    {
        OnStart = 0,
        Daily = 1,
        Weekly = 7,
        Biweekly = 14,
        Monthly = 30,
        // Checks on every call, whatever the date of the last check.
        EveryTime = -1
    }
}
