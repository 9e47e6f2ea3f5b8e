using System;

namespace TalreRix.SharedLocalBLL.BackupDB.Integrity
{
    /// <summary>
    /// Computes the two checksums of a stored revision: of the original backup data and of the
    /// data in the form it is stored or uploaded in (compressed and encrypted).
    /// </summary>
    public interface ICheckSumsCalculator : IDisposable
    {
        /// <summary>
        /// Reads the revision through; the checksums are ready afterwards.
        /// </summary>
        void Calculate();

        byte[] GetOriginalCheckSum();

        byte[] GetEncryptedCheckSum();
    }
}
