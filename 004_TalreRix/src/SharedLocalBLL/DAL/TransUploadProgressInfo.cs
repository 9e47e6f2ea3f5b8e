/*
 * Serializable snapshot of one upload's progress: status, percent, start and end times, speed,
 * bytes sent against an approximate total, waiting time and revision.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class TransUploadProgressInfo
    {
        public UploadProgressStatus Status;
        public int Percent;
        public DateTime StartUploadTime;
        public DateTime EndUploadTime;
        public int CurrentSpeed;
        public long UploadedByteCount;
        public long ApproximateTotalByteCount;
        public TimeSpan WaitingTime;
        public TransRevisionInfo Revision;
    }
}
