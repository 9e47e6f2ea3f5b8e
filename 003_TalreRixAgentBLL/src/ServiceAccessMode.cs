/*
 * Agent state enums. Empty and NoReason alias None; Maintenance and Safe alias the full names;
 * Unknown is the zero default.
 */
namespace TalreRix.AgentBLL
{
    public enum LockFailReason
    {
        None,
        LockedByAnotherThread,
        DbIsNowBackingUp,

        Empty = None,
        NoReason = None
    }

    public enum ServiceAccessMode
    {
        Unknown,
        Ready,
        OnMaintenance,
        SafeMode,

        Maintenance = OnMaintenance,
        Safe = SafeMode
    }

    public enum ThreadType
    {
        Backup,
        Verification,
        Upload,
        Deletion,
        Retrieve
    }
}
