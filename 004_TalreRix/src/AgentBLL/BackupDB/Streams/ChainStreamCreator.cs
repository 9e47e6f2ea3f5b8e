/*
 * Static factory methods that each wrap a readable or writable stream in one layer of a processing
 * chain: QuickLZ compression, encryption with a CryptoKey, or a writer into the repository. The
 * caller builds the chain by passing the result of one call as the inner stream of the next.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB.Streams
{
    public class ChainStreamCreator
    {
        #region Reading Streams

        public static IReadableStream GetCompressReadingStream(IReadableStream stream)
        {
            return new CompressReadingStream(stream);
        }

        #endregion

        #region Writing Streams


        public static IWritableStream GetCompressWritingStream(IErrorManager errorManager, IWritableStream stream)
        {
            // The writer always compresses, and its QuickLZ instance is created with
            // multithreading enabled.
            return new CompressWritingStream(errorManager, stream, CompressOperation.Compress, true);
        }

        #endregion

        #region Both Streams

        public static IReadableStream GetCryptoReadingStream(IReadableStream stream, CryptoKey key)
        {
            return new CryptoReadingStream(stream, key);
        }

        public static IWritableStream GetCryptoWritingStream(IWritableStream stream, CryptoKey key, IErrorManager errorManager)
        {
            return new CryptoWritingStream(stream, key, CryptoOperation.Encrypt, errorManager);
        }

        /// <summary>
        /// SaveDestinationType.Revision
        /// </summary>
        public static IWritableStream GetSavingStream(string storagePath, string virtualDeviceName, RevBackupType revBackupType, IErrorManager errorManager)
        {
            // The stream writes into the repository at storagePath under the given virtual device
            // name and backup type.
            return new RepoWritingStream(storagePath, virtualDeviceName, revBackupType, errorManager);
        }

        #endregion
    }
}
