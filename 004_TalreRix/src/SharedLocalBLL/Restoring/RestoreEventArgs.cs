using System;

namespace TalreRix.SharedLocalBLL.Restoring
{
    /// <summary>
    /// Progress of a restore over all the revisions of the chain: the bytes restored so far out
    /// of the total backup size.
    /// </summary>
    public class RestoreEventArgs : EventArgs
    {
        public long TotalDataLength { get; private set; }

        public long ProcessedDataLength { get; private set; }

        public RestoreEventArgs(long totalDataLength, long processedDataLength)
        {
            TotalDataLength = totalDataLength;
            ProcessedDataLength = processedDataLength;
        }
    }
}
