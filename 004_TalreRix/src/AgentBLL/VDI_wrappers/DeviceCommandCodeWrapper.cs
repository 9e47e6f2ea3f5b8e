/*
 * Mirrors the device command codes by number, from one to fifteen, so a reflected command code can
 * be cast straight to this enum.
 */
namespace TalreRix.AgentBLL.VDI_wrappers
{
    public enum DeviceCommandCodeWrapper
    {
        Read = 1,
        Write = 2,
        ClearError = 3,
        Rewind = 4,
        WriteMark = 5,
        SkipMarks = 6,
        SkipBlocks = 7,
        Load = 8,
        GetPosition = 9,
        SetPosition = 10,
        Discard = 11,
        Flush = 12,
        Snapshot = 13,
        PrepareToFreeze = 14,
        MountSnapshot = 15,
    }
}
