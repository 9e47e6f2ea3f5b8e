/*
 * Holds each incoming chunk back by one Write, so the base decryptor receives the last chunk only
 * from FlushData, after State.FinalBlock is set. Callers must call FlushData after their final
 * Write.
 */
namespace TalreRix.SharedLocalBLL.Azure.Streams
{
    #region

    using RepositoryBLL.Utils;
    using SharedLocalBLL.BackupDB.Streams;
    using SharedLocalBLL.Crypting;
    using System;

    #endregion

    public class AzureDecryptAndWriteStream : DecryptAndWriteStream
    {
        #region Constructors and Destructors

        public AzureDecryptAndWriteStream(BaseStream stream, CryptoKey key, LogStreamChainState state)
            : base(stream, key, state)
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Number of valid bytes in _lastPortion; the buffer itself may be longer.
        /// </summary>
        private int _count;
        private byte[] _lastPortion;

        #endregion

        #region Public Methods

        public override void FlushData()
        {
            if (_lastPortion != null)
            {
                State.FinalBlock = true;
                base.Write(_lastPortion, 0, _count);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Returning early keeps the held chunk from being pushed out, so it still counts as
            // the final one.
            if (count == 0)
            {
                return;
            }
            // Only the previous chunk is forwarded now; the new one is held back.
            if (_lastPortion != null)
            {
                base.Write(_lastPortion, 0, _count);
            }

            _lastPortion = MemoryWorker.ExpandBuffer(_lastPortion, count, false);
            Buffer.BlockCopy(buffer, offset, _lastPortion, 0, count);
            _count = count;
        }

        #endregion
    }
}
