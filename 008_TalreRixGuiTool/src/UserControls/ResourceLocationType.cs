namespace TalreRix.GuiTool.UserControls
{
    /// <summary>
    /// EntryAssembly is zero, which is the default value.
    /// </summary>
    public enum ResourceLocationType
    {
        EntryAssembly,
        ExecutingAssembly,
    }
}
