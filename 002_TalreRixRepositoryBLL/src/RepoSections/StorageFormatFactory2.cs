/*
 * Implements IStorageFormatFactory by creating one reader or writer per kind of repository
 * section: fragments, storage info, hash lists, fragment maps, chains, revision headers, revision
 * lists and the transaction log. Readers are built with the error manager given to the
 * constructor. Most writers get only the stream and growth settings, while the storage-info writer
 * takes an error manager passed to that call. Each method returns a new object and the factory
 * keeps no reference to it.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class StorageFormatFactory2 : IStorageFormatFactory
    {
        /// <summary>
        /// Shared by every reader this factory creates; no writer receives this field.
        /// </summary>
        private IErrorManager _ErrorManager;

        public StorageFormatFactory2(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        public IFragmentWriter CreateFragmentWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new FragmentWriter2(writer, growthSettings);
        }


        /// <summary>
        /// Overload for fragment writers that take a reader as well as the writer.
        /// </summary>
        public IFragmentWriter CreateFragmentWriter(BinaryReader reader, BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new FragmentWriter2(reader, writer, growthSettings);
        }


        public IFragmentsReader CreateFragmentReader(BinaryReader reader)
        {
            return new FragmentsReader2(reader, _ErrorManager);
        }

        /// <summary>
        /// The needValidate flag is handed to FragmentWriter2 unchanged.
        /// </summary>
        public IFragmentWriter CreateFragmentWriter(BinaryWriter writer, AutoGrowthSettings growthSettings, bool needValidate)
        {
            return new FragmentWriter2(writer, growthSettings, needValidate);
        }

        /// <summary>
        /// Uses the errorManager argument, not the one held by the factory.
        /// </summary>
        public IStorageInfoWriter CreateStorageInfoWriter(BinaryWriter writer, AutoGrowthSettings growthSettings, IErrorManager errorManager)
        {
            return new StorageInfoWriter2(writer, growthSettings, errorManager);
        }

        /// <summary>
        /// The storage-info reader, the revision-header writer and the transaction-log writer are
        /// created from types without the 2 suffix.
        /// </summary>
        public IStorageInfoReader CreateStorageInfoReader(BinaryReader reader)
        {
            return new StorageInfoReader(reader, _ErrorManager);
        }

        public IHashListWriter CreateHashListWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new HashListWriter2(writer, growthSettings);
        }

        public IHashListReader CreateHashListReader(BinaryReader reader)
        {
            return new HashListReader2(reader, _ErrorManager);
        }

        public IFragmentsMapWriter CreateFragmentsMapWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new FragmentsMapWriter2(writer, growthSettings);
        }

        public IFragmentsMapReader CreateFragmentsMapReader(BinaryReader reader)
        {
            return new FragmentsMapReader2(reader, _ErrorManager);
        }

        public IChainWriter CreateChainWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new ChainWriter2(writer, growthSettings);
        }

        public IAdvancedChainReader CreateChainReader(BinaryReader reader)
        {
            return new ChainReader2(reader, _ErrorManager);
        }

        public IRevHeaderWriter CreateRevHeaderWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new RevHeaderWriter(writer, growthSettings);
        }

        public IRevHeaderReader CreateRevHeaderReader(BinaryReader reader)
        {
            return new RevHeaderReader2(reader, _ErrorManager);
        }

        /// <summary>
        /// Apart from the fragment writer overload, this is the only writer built from both a
        /// reader and a writer.
        /// </summary>
        public IRevListWriter CreateRevListWriter(BinaryReader reader, BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new RevListWriter2(reader, writer, growthSettings);
        }

        public IRevListReader CreateRevListReader(BinaryReader reader)
        {
            return new RevListReader2(reader, _ErrorManager);
        }

        public IInternalRevListReader CreateInternalRevListReader(BinaryReader reader)
        {
            return new InternalRevListReader2(reader, _ErrorManager);
        }

        /// <summary>
        /// TransLogWriter derives from BaseSectionWriter2, so its stream grows in 8 KB steps
        /// through the given settings.
        /// </summary>
        public ITransLogWriter CreateTransLogWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            return new TransLogWriter(writer, growthSettings);
        }
    }
}
