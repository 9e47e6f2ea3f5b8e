/*
 * Encryption on the read side. Read pulls plain data from the inner stream, encrypts it through
 * CryptoManager and hands out ciphertext. Ciphertext beyond the caller's count is cached for later
 * calls. Plain bytes gather in _BufferData, and only whole cipher blocks are encrypted until the
 * shared chain state marks the final block. A trailing partial block is carried into the next
 * Read.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Azure.Streams
{

    public class ReadAndEncryptStream : BaseStream
    {
        private BaseStream _BaseStream;
        private byte[] _ReadData;

        private CryptoManager _Cryptor;
        private byte[] _BufferData;
        private MemoryStream _BufferStream;
        /// <summary>
        /// Count of plain bytes waiting in _BufferData.
        /// </summary>
        private int _BufferDataOffset;

        private byte[] _EncryptData;
        private MemoryStream _EncryptStream;


        public ReadAndEncryptStream(BaseStream stream, CryptoKey key, LogStreamChainState state)
            : base(state)
        {
            _BaseStream = stream;

            _Cryptor = new CryptoManager(key);
            _BufferData = new byte[_Cryptor.MaxSizeProcessedData];
            _BufferStream = new MemoryStream(_BufferData);

            _EncryptData = new byte[_Cryptor.MaxSizeProcessedData];
            _EncryptStream = new MemoryStream(_EncryptData);

            _ReadData = new byte[_Cryptor.MaxSizeProcessedData];
        }

        #region CanSeek
        public override bool CanSeek
        {
            get { return false; }
        }
        #endregion CanSeek


        #region Read
        public override int Read(byte[] buffer, int offset, int count)
        {
            int readCount = 0;
            // Cached ciphertext is returned before any new plain data is read.
            if (_EncryptStream.Position > 0)
                return ReadDataFromEncryptedStream(buffer, offset, count);

            _ReadData = MemoryWorker.ExpandBuffer(_ReadData, count, false);
            // Reads up to one buffer's worth of plain data, regardless of count.
            readCount = _BaseStream.Read(_ReadData, 0, _BufferData.Length);
            _EncryptData = MemoryWorker.ExpandBuffer(_EncryptData, count * 2, false);
            // A fresh stream at position zero; the cache is empty on this path.
            _EncryptStream = new MemoryStream(_EncryptData);
            Encrypt(_ReadData, 0, readCount);
            return ReadDataFromEncryptedStream(buffer, offset, count);

        }

        /// <summary>
        /// Copies plain data into _BufferData. A piece that fits goes to WriteBuffer. Each time the
        /// buffer fills, the whole buffer is encrypted as non-final and emptied before the rest is
        /// copied.
        /// </summary>
        private void Encrypt(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int dataLenForCopy = _BufferData.Length - _BufferDataOffset;
                if (dataLenForCopy >= count)
                {
                    Buffer.BlockCopy(buffer, offset, _BufferData, _BufferDataOffset, count);
                    _BufferDataOffset += count;
                    WriteBuffer();
                    count = 0;
                    break;
                }
                else
                {
                    Buffer.BlockCopy(buffer, offset, _BufferData, _BufferDataOffset, dataLenForCopy);
                    _Cryptor.Encrypt(_BufferData, 0, _BufferData.Length, false);
                    bool flushFlag = State.FinalBlock;

                    // The final-block flag is held false while this full buffer's ciphertext is
                    // written, and restored afterwards.
                    State.FinalBlock = false;
                    _EncryptStream.Write(_Cryptor.ProcessedData, 0, (int)_Cryptor.ProcessedCount);
                    State.FinalBlock = flushFlag;

                    Array.Clear(_BufferData, 0, _BufferData.Length);
                    _BufferDataOffset = 0;
                    offset += dataLenForCopy;
                    count -= dataLenForCopy;
                }
            }
        }

        /// <summary>
        /// Example with 16-byte blocks: 100 waiting bytes without the final block encrypt 96 and
        /// keep 4 at the front; with the final block set, all 100 are encrypted as final.
        /// </summary>
        private void WriteBuffer()
        {
            int overplus;
            int WriteCount;
            if (!State.FinalBlock)
            {
                // A zero block size means no remainder is held back.
                overplus = _Cryptor.BlockSize > 0 ? _BufferDataOffset % _Cryptor.BlockSize : 0;
                WriteCount = _BufferDataOffset - overplus;
            }
            else
            {
                overplus = 0;
                WriteCount = _BufferDataOffset;
            }
            _Cryptor.Encrypt(_BufferData, 0, WriteCount, State.FinalBlock);
            _EncryptStream.Write(_Cryptor.ProcessedData, 0, (int)_Cryptor.ProcessedCount);
            Buffer.BlockCopy(_BufferData, WriteCount, _BufferData, 0, overplus);
            _BufferDataOffset = overplus;
        }

        /// <summary>
        /// Returns the smaller of the cached count and count, then moves the rest to the front; for
        /// example, 300 cached bytes and count 256 return 256 and keep 44.
        /// </summary>
        private int ReadDataFromEncryptedStream(byte[] buffer, int offset, int count)
        {
            int readCount = Math.Min((int)_EncryptStream.Position, count);
            Buffer.BlockCopy(_EncryptData, 0, buffer, offset, readCount);
            int overplusInCache = (int)_EncryptStream.Position - readCount;
            if (overplusInCache > 0)
                Buffer.BlockCopy(_EncryptData, readCount, _EncryptData, 0, overplusInCache);
            _EncryptStream.Position = overplusInCache;
            return readCount;
        }
        #endregion Read
    }
}
