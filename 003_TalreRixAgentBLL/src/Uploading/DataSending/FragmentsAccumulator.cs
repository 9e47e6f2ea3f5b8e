/*
 * Collects fragment records in memory and appends them in batches to a fragment table file.
 * AddFragment builds one StoredFragment from the section type, length, fragment id and block id.
 * FlushFragments opens the table, writes every pending record through a writer from the storage
 * format factory, and empties the list. Records added after a flush wait for the next flush.
 */
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    /// <summary>
    /// Порциями собирает фрагменты и пишет их в таблицу фрагментов файла-хранилища
    /// </summary>
    public class FragmentsAccumulator
    {
        private readonly List<StoredFragment> _FixSetFragments;
        private readonly IStorageFormatFactory _StorageFactory;
        private readonly IErrorManager _ErrorManager;

        private readonly string FragmentTableFileName;

        public FragmentsAccumulator(string fragmentTableFileName, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;

            FragmentTableFileName = fragmentTableFileName;
            _StorageFactory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
            _FixSetFragments = new List<StoredFragment>();
        }


        public void AddFragment(BackupSectionType sectionType, int fragmentLen, int fragmentId, int blockId)
        {
            // SectionID stores the numeric value of the section type enum, and PrecLength stores
            // the fragment length as given.
            var oFragment = new StoredFragment
            {
                ID = fragmentId,
                SectionID = (int)sectionType,
                BlockID = blockId,
                PrecLength = fragmentLen
            };

            _FixSetFragments.Add(oFragment);
        }

        /// <summary>
        /// Дозапись фрагментов в таблицу фрагментов
        /// </summary>
        public void FlushFragments()
        {
            // Existence is checked before the stream is opened. When the table did not exist
            // beforehand, the writer receives null instead of a reader.
            var bTableExists = File.Exists(FragmentTableFileName);

            using (var oTableStream = StreamCreator.GetReadWriteStream(FragmentTableFileName))
            {
                var oTableReader = bTableExists ? new BinaryReader(oTableStream) : null;

                var oWriter = _StorageFactory.CreateFragmentWriter(oTableReader, new BinaryWriter(oTableStream), null);
                oWriter.WriteAll(_FixSetFragments);
            }

            // The list is cleared only after the write block completes. If writing throws, the
            // pending fragments stay for a later flush.
            _FixSetFragments.Clear();
        }
    }
}
