using System;
using System.IO;

using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.RepositoryBLL.Interfaces;
using System.Text;

namespace TalreRix.RepositoryBLL.IO.FileStorages
{
    /// <summary>
    /// Создание файла fragmentsfile - список фрагментов для конкретной ревизии
    /// а так же файла chainfile - описывающего цепи, которые только для этой ревизии
    /// будут сохранены в файл 'data'
    /// </summary>
    public class RevisionMetadataWriter : TalraVanMetadataWriter, IDisposable
    {
        #region Readonly fields and constants
        /// <summary>
        /// Caps how many bad-fragment lines go into ErrorStringBuilder, so a corrupt map cannot
        /// grow the report without bound.
        /// </summary>
        private const int MAX_ERROR_COUNT = 100;

        // Номер фрагмента из файла 'fragments' для которого создаётся 'ChainStoredFragment'
        private int StartSFID;
        /// <summary>
        /// Next free 8 KB block in 'data'; each stored fragment advances it by its size in blocks.
        /// </summary>
        private int StartBlockID;

        private int[][] FragmentsMap;
        private ISelectedFragmentDetailsReader FragmentsReader;
        private IStorageFormatFactory StorageFactory;
        #endregion

        // Запись фрагментов и цепей
        private IFragmentWriter _FragmentWriter;
        private IChainWriter _ChainWriter;

        // Запись в ревизию
        private RevHeader _RevHeader;
        private bool NeedAddFragments;
        private int _ErrorMessagesCount;

        public readonly StringBuilder ErrorStringBuilder = new StringBuilder();

        public long TotalLengthAllFragments { get; private set; }


        /// <summary>
        /// Конструктор, закрепление за классом ссылки на массив 'Map'
        /// и создание файла 'ChainStoredFragment'
        /// </summary>
        /// <param name="fragmentsMap">Ссылка на массив 'File map'</param>
        public RevisionMetadataWriter(int[][] fragmentsMap, ISelectedFragmentDetailsReader fragmentsReader, RevHeader revHeader, string fragmentsFile, string chainsFile, bool needAddFrags, IErrorManager errorManager)
        {
            // When false no fragments file is opened, but AddFragment still counts lengths and
            // advances block and SFID numbers.
            NeedAddFragments = needAddFrags;
            _RevHeader = revHeader;

            StorageFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);

            if (NeedAddFragments)
            {
                _FragmentWriter = StorageFactory.CreateFragmentWriter(new BinaryWriter(new FileStream(fragmentsFile, FileMode.Create, FileAccess.Write)), null);
                _FragmentWriter.StartWrite();
            }

            _ChainWriter = StorageFactory.CreateChainWriter(new BinaryWriter(new FileStream(chainsFile, FileMode.Create, FileAccess.Write)), null);
            _ChainWriter.StartWrite();

            // Stored fragment IDs are 1-based, matching the "- 1" lookups into FragmentsMap.
            StartSFID = 1;
            StartBlockID = 4;

            FragmentsReader = fragmentsReader;
            FragmentsMap = fragmentsMap;
        }


        /// <summary>
        /// Добавление в ревизионный файл запись о цепи
        /// </summary>
        /// <param name="sectionID">Номер секции</param>
        /// <param name="revisionID">Номер ревизии страницы</param>
        /// <param name="operation">№ операции</param>
        /// <param name="originalFragmentID">Исходный номер фрагмента к которому 'приатачено' создание 'цепи'</param>
        /// <param name="storedFragmentID">Номер фрагмента из файла fragments</param>
        /// <param name="length">Длина</param>
        public void AddChain(int sectionID, int revisionID, DeltaOperation operation,
                                int originalFragmentID, int storedFragmentID, int length)
        {
            // Создание цепи и добавление её в файл
            Chain chain = new Chain
            {
                SectionID = sectionID,
                RevisionID = (int)revisionID,
                Operation = operation,
                OFID = originalFragmentID,
                SFID = storedFragmentID,
                Length = length
            };

            // Chains are written in call order; the chain table holds no other ordering.
            _ChainWriter.Write(chain);
        }


        /// <summary>
        /// Добавление в файлы 'ChainStorage' и 'fragments' информации о фрагменте, который можно будет
        /// получить из 'data' по 'blockId'
        /// </summary>
        public int AddFragment(int sectionId, int blockId, int dataLength, int OFID)
        {
            // sectionId and OFID are 1-based here; zero or out-of-range values throw
            // IndexOutOfRangeException.
            int sfid = FragmentsMap[sectionId - 1][OFID - 1];

            // в PrecLength записан оригинальный размер фрагмента до сжатия
            var precLength = 0;
            // The reader must be positioned on sfid before PrecLength is read, so these two lines
            // stay in this order.
            FragmentsReader.Read(sfid);
            precLength = FragmentsReader.PrecLength;
            TotalLengthAllFragments += precLength;

            if (NeedAddFragments)
            {
                // Создание фрагмента и добавление его в файл 
                StoredFragment sf = new StoredFragment
                {
                    ID = StartSFID,
                    SectionID = sectionId,
                    BlockID = StartBlockID,
                    PrecLength = (int)precLength
                };

                _FragmentWriter.Write(sf);
            }

            // real block length
            int blockLength = HashMarkerWriter.GetSizeInBlocks(precLength);
            // A bad fragment is only reported; the block and SFID counters still advance, so later
            // IDs stay consistent.
            if (precLength <= 0 || blockLength < 0)
            {
                if (_ErrorMessagesCount < MAX_ERROR_COUNT)
                {
                    _ErrorMessagesCount++;
                    ErrorStringBuilder.AppendFormat("{0}. OFID={1}, BlockID={2}, iDataLength={3}, dataLength={4}\r\n",
                        sectionId, OFID, blockId, precLength, dataLength);
                }
            }

            // Blocks are allocated in the same order AddFragment is called, so callers must add
            // fragments in the order they write 'data'.
            StartBlockID += blockLength;
            // Returns the SFID just assigned, then increments it for the next fragment.
            return StartSFID++;
        }


        /// <summary>
        /// Метод завершает процесс записи в файл
        /// </summary>
        public void Dispose()
        {
            // EndWrite must run before PrecLength is read, since the bounds stored in the revision
            // header come from it.
            if (_ChainWriter != null)
            {
                _ChainWriter.EndWrite();
                _RevHeader.ChainTableBounds = new SectionBounds(0, _ChainWriter.PrecLength);
                _ChainWriter.Dispose();
                // Nulling the writers makes a second Dispose do nothing.
                _ChainWriter = null;
            }

            if (_FragmentWriter != null)
            {
                _FragmentWriter.EndWrite();
                _RevHeader.FragmentTableBounds = new SectionBounds(0, _FragmentWriter.PrecLength);
                _FragmentWriter.Dispose();
                _FragmentWriter = null;
            }
        }

        public long GetEstimatedDataSize()
        {
            // Shifting by 13 multiplies by 8192, e.g. StartBlockID 6 gives 49152 bytes, including
            // the first 4 reserved blocks.
            return ((long)StartBlockID) << 13;
        }
    }
}
