/*
 * Serializable snapshot of an upload: its status, percent done, start and end times, current
 * speed, bytes uploaded against the estimated total, waiting time and the revision being uploaded.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL
{
	[Serializable]
	public class UploadProgressInfo
	{
		public UploadProgressStatus Status;
		public int Percent;
		public DateTime StartUploadTime;
		public DateTime EndUploadTime;
		public int CurrentSpeed;
		public long UploadedByteCount;
		public long ApproximateTotalByteCount;
		public TimeSpan WaitingTime;
		public SerializableLocalRevisionInfo Revision;
    }
}
