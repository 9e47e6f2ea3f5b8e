/*
 * Describes a queued task: its status, its kind, its UTC start and finish times, and a read-only
 * result log string.
 */
using System;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface IBaseTask
    {
        UniversalTaskStatus Status { get; set;}
        DateTime DateStartedUtc { get; set; }
        DateTime DateFinishedUtc { get; set; }
        UniversalTaskType Type { get; set; }

        //json serialized state
        string ResultLogMessage2 { get;}
    }
}
