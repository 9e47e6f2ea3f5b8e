/*
 * Encrypting or decrypting layer over another BaseStream, driven by a CryptoManager built from the
 * key; the mode chosen at construction must be supported by the inner stream. Writes collect data
 * in a buffer of MaxSizeProcessedData bytes, pass down whole cipher blocks, and keep the unaligned
 * tail until the next write or FlushData. Reads fetch block-rounded amounts from the inner stream,
 * decrypt them and keep any surplus for the next Read. The FinalBlock flag of the shared chain
 * state tells the cryptor when the last chunk is being processed.
 */
using System;
using System.Security.Cryptography;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Пример использования:
    /// 1. Запись в файл
    /// memstream([]) - fileStream(...)
    /// 2. Чтение из файла
    /// streamReading(memstream[]) - fileStream(...)
    /// 3.
    /// CryptStream1(streamReading(memstream[])) - fileStream(...)
    /// 4.
    /// streamWriting(CryptStream2(memstream[])) - fileStream(...)
    /// </summary>
    public class CryptingStream : BaseStream
    {
        #region Fields

        private BaseStream _BaseStream = null;
        private CryptoStreamMode _transformMode;
        private SharedLocalBLL.Crypting.CryptoManager _Cryptor;
        /// <summary>
        /// расшифрованные данные
        /// </summary>
        private byte[] _BufferData;
        /// <summary>
        /// расшифрованные данные параблоком, т.к. всегда выделяется 512 байт параблока
        /// </summary>
        private int _BufferDataOffset;

        /// <summary>
        /// шифрованные данные (для чтения)
        /// </summary>
        private byte[] _EncryptedData;
        /// <summary>
        /// расшифрованные данные (для чтения)
        /// </summary>
        byte[] _DecryptedData;
        /// <summary>
        /// кусок расшифрованных данных, не выданный процессу чтения
        /// </summary>
        int _DecryptedDataLen;

        #endregion

        #region Constructor

        public CryptingStream(BaseStream stream, CryptoKey key, CryptoStreamMode mode, LogStreamChainState state)
            : base(state)
        {
            _BaseStream = stream;
            _transformMode = mode;

            _Cryptor = new CryptoManager(key);

            _BufferData = new byte[_Cryptor.MaxSizeProcessedData];

            // A null inner stream skips the mode check. Writes then encrypt without passing the
            // output anywhere, and Read throws.
            if (_BaseStream != null)
            {
                switch (_transformMode)
                {
                    case CryptoStreamMode.Read:
                        if (!_BaseStream.CanRead)
                        {
                            throw new ArgumentException("Argument_StreamNotReadable");
                        }
                        break;

                    case CryptoStreamMode.Write:
                        if (!_BaseStream.CanWrite)
                        {
                            throw new ArgumentException("Argument_StreamNotWritable");
                        }
                        break;

                    default:
                        throw new ArgumentException("Argument_InvalidValue");
                }
            }
        }

        #endregion

        #region methods

        public override void Close()
        {
            if (_BaseStream != null)
            {
                _BaseStream.Close();
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Reading

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The inner stream is read only when the buffered decrypted bytes cannot cover count;
            // otherwise the request is served from the buffer alone.
            if (count > _DecryptedDataLen)
            {
                int needCount = count - _DecryptedDataLen;
                int len = needCount;
                // The shortfall is rounded up to whole cipher blocks. For example, with a 16-byte
                // block, a need of 20 bytes reads 32.
                if (len % _Cryptor.BlockSize != 0)
                {
                    len += _Cryptor.BlockSize - (len % _Cryptor.BlockSize);
                }
                //выделение памяти под данные при первом чтении и только больше
                if (_EncryptedData == null || _EncryptedData.Length < len)
                {
                    _EncryptedData = new byte[len];
                }
                if (_BaseStream == null) throw new Exception("BaseStream");
                //читаем шифрованные данные
                int encryptedLen = _BaseStream.Read(_EncryptedData, 0, len);
                // At the end of the inner stream, 0 is returned only when nothing decrypted is
                // left; otherwise the remaining bytes are handed out below.
                if (encryptedLen <= 0)
                {
                    if (_DecryptedDataLen == 0)
                    {
                        return 0;
                    }
                }
                else
                {
                    //расшифровываем в _Cryptor.ProcessedData, _Cryptor.ProcessedCount
                    _Cryptor.Decrypt(_EncryptedData, 0, encryptedLen, State.FinalBlock);
                    int decryptedLen = (int)_Cryptor.ProcessedCount;
                    //выделение памяти под данные при первом чтении и только больше
                    if (_DecryptedData == null || _DecryptedData.Length < _DecryptedDataLen + decryptedLen)
                    {
                        var temp = new byte[_DecryptedDataLen + decryptedLen];
                        if (_DecryptedDataLen > 0)
                        {
                            Buffer.BlockCopy(_DecryptedData, 0, temp, 0, _DecryptedDataLen);
                        }
                        _DecryptedData = temp;
                    }
                    //копируем данные из _Cryptor.ProcessedData в _DecryptedData
                    Buffer.BlockCopy(_Cryptor.ProcessedData, 0, _DecryptedData, _DecryptedDataLen, decryptedLen);
                    _DecryptedDataLen += decryptedLen;
                }
            }
            int readCount = Math.Min(count, _DecryptedDataLen);
            //копируем данные из _DecryptedData в buffer
            Buffer.BlockCopy(_DecryptedData, 0, buffer, offset, readCount);

            //сдвигаем данные в начало
            if (_DecryptedDataLen - readCount > 0)
            {
                Buffer.BlockCopy(_DecryptedData, readCount, _DecryptedData, 0, _DecryptedDataLen - readCount);
            }
            //уменьшаем счетчик данных
            _DecryptedDataLen -= readCount;

            return readCount;
        }

        #endregion

        #region Writing

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Each full buffer is encrypted and written at once; the last, partial piece goes
            // through WriteBuffer. Example: buffer 4096 bytes, 16-byte blocks, an empty buffer and
            // a 10010-byte write. Two full buffers are written, 1818 bytes remain, and WriteBuffer
            // encrypts 1808 of them and keeps 10.
            while (count > 0)
            {
                //свободно в текущем блоке
                int restSize = _BufferData.Length - _BufferDataOffset;
                if (restSize >= count)
                {
                    Buffer.BlockCopy(buffer, offset, _BufferData, _BufferDataOffset, count);
                    _BufferDataOffset += count;
                    WriteBuffer();
                    count = 0;
                }
                else
                {
                    Buffer.BlockCopy(buffer, offset, _BufferData, _BufferDataOffset, restSize);

                    // A full buffer is encrypted as non-final. FinalBlock is cleared during the
                    // inner write, so lower layers do not treat this chunk as the last, and then
                    // restored.
                    _Cryptor.Encrypt(_BufferData, 0, _BufferData.Length, false);
                    bool saveBlockFlag = State.FinalBlock;
                    State.FinalBlock = false;
                    if (_BaseStream != null)
                    {
                        _BaseStream.Write(_Cryptor.ProcessedData, 0, (int)_Cryptor.ProcessedCount);
                    }
                    State.FinalBlock = saveBlockFlag;

                    Array.Clear(_BufferData, 0, _BufferData.Length);
                    _BufferDataOffset = 0;

                    offset += restSize;
                    count -= restSize;
                }
            }
        }

        /// <summary>
        /// Encrypts the block-aligned part of the buffered bytes and moves the remainder, less than
        /// one block, to the front. When FinalBlock is set, everything buffered is encrypted as the
        /// last chunk and the buffer ends empty.
        /// </summary>
        private void WriteBuffer()
        {
            //размер шифруемых данных
            int restSize; //остаток, остающийся в Buffer
            int writeSize; //размер записываемой порции
            if (!State.FinalBlock)
            {
                restSize = _BufferDataOffset % _Cryptor.BlockSize;
                writeSize = _BufferDataOffset - restSize;
            }
            else
            {
                restSize = 0;
                writeSize = _BufferDataOffset;
            }
            _Cryptor.Encrypt(_BufferData, 0, writeSize, State.FinalBlock);

            if (_BaseStream != null)
            {
                _BaseStream.Write(_Cryptor.ProcessedData, 0, (int)_Cryptor.ProcessedCount);
            }

            Buffer.BlockCopy(_BufferData, writeSize, _BufferData, 0, restSize);

            _BufferDataOffset = restSize;
        }

        #endregion

        public override void StartProccess()
        {
            if (_BaseStream != null)
            {
                _BaseStream.StartProccess();
            }
        }

        #region Log

        /// <summary>
        /// Records each non-Metadata section type in the shared state.
        /// </summary>
        public override void AfterWrite(RepositoryBLL.BackupSectionType sectionType)
        {
            if (sectionType != RepositoryBLL.BackupSectionType.Metadata)
            {
                State.CurrentSection = sectionType;
            }
        }

        #endregion

        #region IDisposable

        public override void Dispose()
        {
            MemoryWorker.Dispose(ref _BaseStream);
        }

        /// <summary>
        /// Sends buffered data through WriteBuffer; the unaligned tail goes out only when
        /// FinalBlock is set.
        /// </summary>
        public override void FlushData()
        {
            WriteBuffer();
        }

        #endregion
    }
}
