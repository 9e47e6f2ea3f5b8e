/*
 * Reads a stored backup revision back as a stream of bytes for SQL Server, undoing the storage
 * steps recorded in the file's header. The constructor reads that header first, then stacks reader
 * nodes in a fixed order: the repository reader at the bottom, a decrypting node over it when the
 * data is encrypted, and a decompressing node on top when it is compressed. ProcessData pulls
 * fragments from the top node into an internal buffer and copies them out in the sizes the caller
 * asks for, keeping leftover bytes for the next call. Errors go to the error manager, and a
 * failure while reading disposes the chain.
 */
using System;
using System.IO;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.BackupDB.Streams;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.AgentBLL
{
    /// <summary>
    /// Читает из устройств и потоков данные для записи в резервную копию sql server.
    /// </summary>
    public class BackupDataReader : IBackupDataHandler, ITransferDatabaseInfo, IDisposable
    {
        #region private fields

        /// <summary>
        /// Начало цепочек обработки данных.
        /// </summary>
        private IReadableStream TopChainNode;

        /// <summary>
        /// Данные их репозитория.
        /// </summary>
        private byte[] _Data;
        /// <summary>
        /// Позиция в считанном буфере данных.
        /// </summary>
        private int _Position;
        /// <summary>
        /// Размер буфера данных считанного из репозитория.
        /// </summary>
        private int _Size;
        /// <summary>
        /// Bytes copied by the latest GetDataFromBuffer call; ProcessData leaves its own running
        /// total here.
        /// </summary>
        private int _ProcessedCount;
        /// <summary>
        /// Передатчик данных об источнике для информации о БД.
        /// </summary>
        private ITransferDatabaseInfo TransferInfo;

        private IErrorManager _ErrorManager;
        private readonly string FileName;
        /// <summary>
        /// True for restores, which lets ProcessData read further fragments to fill large-object
        /// blocks.
        /// </summary>
        private bool _RestoreOperation;
        #endregion
        /// <summary>
        /// Размер обработанных данных.
        /// </summary>
        public int ProcessedCount
        {
            get
            {
                return _ProcessedCount;
            }
        }
        /// <summary>
        /// Чтобы сетевые имена передать в информацию БД.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="revHeader"></param>
        public void TransmitInfo(StorageInfo info, RevHeader revHeader)
        {
            // Set only when the chain has a repository reader; without one the call does nothing.
            if (TransferInfo == null)
                return;
            TransferInfo.TransmitInfo(info, revHeader);
        }
        /// <summary>
        /// Defaults to a restore read.
        /// </summary>
        public BackupDataReader(int revisionId,
                                string storagePath,
                                IErrorManager errorManager,
                                string passPhrase) : this(revisionId, storagePath, errorManager, passPhrase, true)
        {
        }

        /// <summary>
        /// The chain is built once per reader; the 131072-byte working buffer set at the end is
        /// used only until the first fragment replaces _Data, and because _Size starts at 0 the
        /// first ProcessData call always reads a fragment.
        /// </summary>
        public BackupDataReader(int revisionId,
                                string storagePath,
                                IErrorManager errorManager,
                                string passPhrase,
                                bool restore)
        {
            FileName = storagePath;
            _ErrorManager = errorManager;
            _RestoreOperation = restore;
            StorageInfo storageInfo;
            // The storage file is opened just to read its header and is closed before the chain is
            // built.
            using (var stream = StreamCreator.GetReadStream(storagePath))
            {
                var storageFormatFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);
                IStorageInfoReader infoReader = storageFormatFactory.CreateStorageInfoReader(new BinaryReader(stream));
                storageInfo = infoReader.ReadInfo();
            }
            {
                ChainNode chainNodes = storageInfo.ChainNodes;
                // последний звеном цепочки является чтение с диска
                CreateReadingStream(revisionId, storagePath, errorManager, chainNodes);
                CreateDecryptingStream(passPhrase, storageInfo, chainNodes);
                CreateDecompressingStream(chainNodes);
                // Рабочий буфер для данных.
                _Data = new byte[128 * 1024];
            }
        }

        private void CreateDecompressingStream(ChainNode chainNodes)
        {
            if ((chainNodes & ChainNode.Compress) == ChainNode.Compress)
            {
                var compressStrem = new CompressReadingStream(TopChainNode);
                TopChainNode = compressStrem;
            }
        }

        private void CreateReadingStream(int revisionId, string storagePath, IErrorManager errorManager, ChainNode chainNodes)
        {
            if ((chainNodes & ChainNode.Save) == ChainNode.Save)
            {
                var storageReference = new RepoReadingStream2(errorManager, storagePath, revisionId, false);
                // The repository reader also serves as the source for TransmitInfo.
                TransferInfo = storageReference;
                TopChainNode = storageReference;
            }
        }

        private void CreateDecryptingStream(string passPhrase, StorageInfo storageInfo, ChainNode chainNodes)
        {
            if ((chainNodes & ChainNode.Encrypt) == ChainNode.Encrypt)
            {
                // Encrypted storage cannot be read without a passphrase, so the constructor fails
                // here.
                if (string.IsNullOrEmpty(passPhrase))
                    throw new ArgumentException("Empty passphrase.");
                var cryptoKey = new CryptoKey(storageInfo.CryptoOption, passPhrase);
                var cryptoReadingStream = new CryptoReadingStream(TopChainNode, cryptoKey);
                TopChainNode = cryptoReadingStream;
            }
        }

        #region private methods

        /// <summary>
        /// Выгружает данные из внутреннего буфера.
        /// </summary>
        private bool GetDataFromBuffer(byte[] buffer, int size)
        {
            // Returns false when the buffer is exhausted, without touching _ProcessedCount.
            if (_Size <= _Position)
            {
                return false;
            }
            // Copies the smaller of the remaining bytes and the request: with _Size 100, _Position
            // 40 and size 80, 60 bytes are copied, _Position becomes 100 and the result is false
            // because the request was not met.
            _ProcessedCount = _Size - _Position > size ? size : _Size - _Position;
            Buffer.BlockCopy(_Data, _Position, buffer, 0, _ProcessedCount);
            _Position += _ProcessedCount;
            if (size > _ProcessedCount)
                return false;
            return true;
        }

        /// <summary>
        /// Выгружает данные из внутреннего буфера.
        /// </summary>
        private bool GetDataFromBuffer(byte[] buffer, int offset, int size)
        {
            if (_Size <= _Position)
            {
                return false;
            }
            // Works as above but writes at offset, so a second fragment can be appended behind
            // bytes already in the caller's buffer.
            _ProcessedCount = _Size - _Position > size ? size : _Size - _Position;
            Buffer.BlockCopy(_Data, _Position, buffer, offset, _ProcessedCount);
            _Position += _ProcessedCount;
            if (size > _ProcessedCount)
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Расшифровать, разжать и т.д. данные
        /// и вернуть в буфере.
        /// </summary>
        public virtual int ProcessData(byte[] buffer, int size, BackupSectionType blockType)
        {
            _ProcessedCount = 0;
            // When leftover bytes cover the whole request, no fragment is read.
            if (GetDataFromBuffer(buffer, size))
                return size;
            if (_ErrorManager.HasErrors)
                return 0;
            FragmentData readBuffer = null;
            try
            {
                readBuffer = TopChainNode.ReadFragment();
                _Size = (readBuffer != null) ? readBuffer.Length : 0;
                // A negative length from the chain is logged as an error and the chain is
                // disposed.
                if (_Size < 0)
                {
                    _ErrorManager.AddError("BackupDataReader.ProcessData, {0}: fragment data length={1}", FileName, _Size);
                    this.Dispose();
                    return 0;
                }
                // Если данных уже нет одна попытка прочитать чего-нибудь еще.
                if (_Size == 0)
                {
                    // An empty fragment gets one more read; if that read yields data, a note is
                    // added to the error manager and then Clear is called unless errors were
                    // already present before the note.
                    readBuffer = TopChainNode.ReadFragment();
                    _Size = (readBuffer != null) ? readBuffer.Length : 0;
                    if (_Size != 0)
                    {
                        bool hasErrors = _ErrorManager.HasErrors;
                        _ErrorManager.AddError("BackupDataReader.ProcessData, {0}: Second read.", FileName);
                        if (!hasErrors)
                            _ErrorManager.Clear();
                    }
                }

                if (TopChainNode != null)
                    _Data = readBuffer != null ? readBuffer.Data : new byte[0];
                _Position = 0;

                // cnt holds what the first copy took from the old buffer, and the new fragment
                // fills the rest from offset cnt: with 60 bytes left over and size 80, 20 bytes
                // come from the new fragment and 80 is returned.
                int cnt = _ProcessedCount;
                _ProcessedCount = 0;
                if (cnt > 0 && cnt < size)
                    GetDataFromBuffer(buffer, cnt, size - cnt);
                else
                    GetDataFromBuffer(buffer, size);
                _ProcessedCount += cnt;
                // Для потоков, представляющих большие бинарные объекты
                // представленные типами данных text, ntext, image, xml, и varchar(max) read
                // размер передаваемых данных может быть больше чем  прочитано за один ход,
                // поэтому current_size должен быть разным 16*1024
                if (_RestoreOperation && readBuffer != null && readBuffer.BlockType >= BackupSectionType.Metadata && _ProcessedCount < size)
                {
                    // For restores whose block type is Metadata or greater, fragments keep being
                    // read and appended until the request is full or the chain returns null, since
                    // one block can span several fragments.
                    cnt = _ProcessedCount;
                    for (; readBuffer != null && cnt < size; )
                    {
                        readBuffer = TopChainNode.ReadFragment();
                        if (readBuffer == null)
                            break;
                        _Data = readBuffer.Data;
                        _Size = readBuffer.Length;
                        _Position = 0;
                        _ProcessedCount = 0;
                        GetDataFromBuffer(buffer, cnt, size - cnt);
                        cnt += _ProcessedCount;
                    }
                    _ProcessedCount = cnt;
                }
            }
            catch(Exception ex)
            {
                // The error is recorded and the chain disposed; the count copied so far is still
                // returned.
                _ErrorManager.AddError(ex);
                Dispose();
            }
            return _ProcessedCount;
        }
        /// <summary>
        /// Разбор параметров предания.
        /// </summary>
        public void StartProcess()
        {
        }

        /// <summary>
        /// Конечный метод обработки данных.
        /// </summary>
        public void EndProcess()
        {
            Dispose();
            
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Repeated calls do nothing more, because the node is set to null after disposal.
            if (TopChainNode != null)
            {
                if (TopChainNode != null)
                {
                    TopChainNode.Dispose();
                    TopChainNode = null;
                }
            }
        }

        #endregion
    }
}
