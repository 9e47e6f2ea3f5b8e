/*
 * Declares two enums of fixed numeric codes: operation completion results and device commands
 * numbered consecutively from 1 to 15.
 */
namespace TalreRix.VirtualDeviceInterface
{
    public enum CompletionCode
    {
        /// <summary>
        /// Implicitly 0, being first without an explicit value.
        /// </summary>
        Success,
        NotSupported = 50,
        HandleEof = 38,
        DiskFull = 112
    }

    public enum DeviceCommandCode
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
        MountSnapshot = 14,
        PrepareToFreeze = 15
    }
}
