using System;

namespace TalreRix.AgentBLL.BackupDB
{
    /// <summary>
    /// Progress of a backup, restore or merge: the number of bytes passed so far.
    /// </summary>
    public class OperationEventArgs : EventArgs
    {
        public long ProcessedDataLength { get; private set; }

        public OperationEventArgs(long processedDataLength)
        {
            ProcessedDataLength = processedDataLength;
        }
    }
}
