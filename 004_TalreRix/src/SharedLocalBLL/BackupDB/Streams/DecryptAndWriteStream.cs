/*
 * Decryption on the write side. Ciphertext written in any chunk size gathers in _InputData. Each
 * complete run of cipher blocks is decrypted through CryptoManager and passed to the inner stream,
 * while a partial block waits for the next Write. Decryption is final only when the chain state
 * marks the final block and no partial block is left. FlushData throws if ciphertext is still
 * waiting, and Close, Dispose and StartProccess are forwarded to the inner stream.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    public class DecryptAndWriteStream : BaseStream
    {
        private BaseStream _BaseStream;
        private CryptoManager _Cryptor;
        private int BufferSize;
        private MemoryStream _BufferStream;
        private byte[] _InputData;

        /// <summary>
        /// Bytes waiting in _InputData, tracked by the position of the MemoryStream laid over it.
        /// </summary>
        private int InputDataLength
        {
            get
            {
                if (_BufferStream != null)
                    return (int)_BufferStream.Position;
                else
                    return 0;
            }
        }

        public DecryptAndWriteStream(BaseStream stream, CryptoKey key, LogStreamChainState state)
            : base(state)
        {
            _BaseStream = stream;
            _Cryptor = new CryptoManager(key);
        }

        /// <summary>
        /// Replaces the buffer with one of exactly bufferSize bytes, copying waiting bytes across
        /// and restoring the position so they stay ahead of new data.
        /// </summary>
        private void AllocMemory(int bufferSize)
        {
            BufferSize = bufferSize;
            int beforeInputDataLength = InputDataLength;
            byte[] BkBuffer = new byte[BufferSize];
            if (_BufferStream != null && _BufferStream.Position > 0)
            {
                Buffer.BlockCopy(_InputData, 0, BkBuffer, 0, beforeInputDataLength);
            }
            _InputData = BkBuffer;
            _BufferStream = new MemoryStream(_InputData);
            _BufferStream.Position = beforeInputDataLength;
        }


        public override void Write(byte[] buffer, int offset, int count)
        {
            int beforeInputDataLength = InputDataLength;
            int allLength = beforeInputDataLength + count;
            // Grows only when the waiting bytes plus the new bytes exceed the buffer.
            if (_InputData == null || _InputData.Length < allLength)
                AllocMemory(allLength);
            _BufferStream.Write(buffer, offset, count);
            beforeInputDataLength = InputDataLength;
            // Example with 16-byte blocks: 40 waiting bytes decrypt 32 and keep 8 at the front;
            // fewer than 16 bytes decrypt nothing.
            int overplus = beforeInputDataLength % _Cryptor.BlockSize;
            int endReadDataPosition = beforeInputDataLength - overplus;
            if (endReadDataPosition > 0)
            {
                bool finalProcessing = overplus == 0 && State.FinalBlock;
                _Cryptor.Decrypt(_InputData, 0, endReadDataPosition, finalProcessing);
                int countForWrite = (int)_Cryptor.ProcessedCount;
                _BaseStream.Write(_Cryptor.ProcessedData, 0, countForWrite);
                if (overplus > 0)
                    Buffer.BlockCopy(_InputData, countForWrite, _InputData, 0, overplus);
            }
            _BufferStream.Position = overplus;
        }

        public override void Close()
        {
            if (_BaseStream != null)
                _BaseStream.Close();
        }

        #region CanSeek
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        #endregion CanSeek

        #region Read
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        #endregion Read

        public override void StartProccess()
        {
            if (_BaseStream != null)
                _BaseStream.StartProccess();
        }

        public override void AfterWrite(BackupSectionType sectionType)
        {
            // Metadata sections leave the current section in the chain state unchanged.
            if (sectionType != BackupSectionType.Metadata)
                State.CurrentSection = sectionType;
        }

        public override void Dispose()
        {
            MemoryWorker.Dispose<BaseStream>(ref _BaseStream);
        }

        /// <summary>
        /// Leftover bytes mean the ciphertext did not end on a block boundary.
        /// </summary>
        public override void FlushData()
        {
            if (InputDataLength > 0)
            {
                throw new Exception(string.Format("rest data length = {0}", InputDataLength));
            }
        }
    }
}
