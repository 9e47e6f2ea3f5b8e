using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.StorageSharedTypes;
using TalreRix.AgentBLL.BackupDB;

namespace TalreRix.SharedLocalBLL.BackupDB.Integrity
{
    /// <summary>
    /// Selects a checksum calculator depending on the revision storage type
    /// and the compression type of the revision.
    /// </summary>
    public static class CheckSumsCalculatorFactory
    {
        /// <summary>
        /// Stream revisions are handed to the stream calculators without maxCpuUsage, so only file
        /// revisions are throttled.
        /// </summary>
        public static ICheckSumsCalculator GetCalculator(int revisionId, string storagePath, IErrorManager errorManager,
                                                         string passPhrase, RevHeader revHeader, int maxCpuUsage)
        {
            // stream revisions have a checksums inside header
            if (revHeader.RevStorageType == RevStorageType.Stream)
            {
                // select calculator depending on compression type
                switch (revHeader.CompressionType)
                {
                    // The QuickLZ case passes the compression type to the stream calculator.
                    case StreamCompressionType.QuickLz:
                        return new StreamCheckSumCalculator(revisionId, storagePath, errorManager, passPhrase, revHeader.RevBackupType, revHeader.CompressionType);

                    // Every compression type other than QuickLZ is treated as Gzip.
                    default: // Gzip
                        return new StreamChecksumCalculator_Gzip(revisionId, storagePath, errorManager, passPhrase, revHeader.RevBackupType);
                }
                
            }

            // file revisions should be calculated
            return new FullRevisionCheckSumCalculator(revisionId, storagePath, errorManager, passPhrase, maxCpuUsage);
        }
    }
}
