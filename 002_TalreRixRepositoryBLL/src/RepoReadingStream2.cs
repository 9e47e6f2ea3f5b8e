/*
 * Opens a repository file for one revision and hands out its fragments one at a time as
 * FragmentData. The constructor gets a fragments map in one of three ways: it is passed in, it is
 * loaded from the file, or it is built by FragmentMapCreator from the revision's chains. It then
 * wraps the fragment table readers in a MultiFileFragmentReader and pre-reads the first fragment
 * record. ReadFragment returns the current fragment and then advances, so the stream always stays
 * one record ahead, and it returns null once no record is ready. Dispose closes each fragment
 * table's BinaryReader, and TransmitInfo reads storage info through the first table's reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections.Readers;

namespace TalreRix.RepositoryBLL
{
    public class RepoReadingStream2 : IReadableStream, ITransferDatabaseInfo
    {
        private readonly IErrorManager _ErrorManager;

        /// <summary>
        /// Fragment tables whose BinaryReaders this stream closes in Dispose; TransmitInfo reads
        /// from entry 0.
        /// </summary>
        private readonly List<RepoSections.FragmentTableInfoEx> FragmentTables;
        /// <summary>
        /// Walks fragment records across all fragment tables in the order given by the fragments
        /// map; its current record supplies SectionID, BlockID, ID and PrecLength.
        /// </summary>
        private MultiFileFragmentReader _FragmentDetailsReader;

        private bool _CheckIntegrity;
        /// <summary>
        /// Created on the first ReadFragment and then replaced by whatever
        /// MemoryWorker.ExpandBuffer returns for each fragment length; the same array is passed to
        /// every FragmentData built from it.
        /// </summary>
        private byte[] _Buffer;
        private PortableFragmentDataReader _FragmentDataReader;
        /// <summary>
        /// True while the details reader sits on a record that ReadFragment has not returned yet.
        /// </summary>
        private bool _NextFragmentIsReady;
        /// <summary>
        /// Holds the block id and length of the fragment just read when integrity checking found
        /// errors in it, and null otherwise, so it only ever describes the latest fragment.
        /// </summary>
        public Utils.IntegrityError LastIntegrityError { get; private set; }

        /// <summary>
        /// When sectionIndex and ofid are both non-negative, reading starts at that fragment; -1
        /// for either means reading starts from the beginning. A null fragmentsMap makes the
        /// constructor load one or build one.
        /// </summary>
        public RepoReadingStream2(IErrorManager errorManager, string fileName, int revisionId, bool checkIntegrity,
                                  RepoSections.FragmentsMap fragmentsMap, int sectionIndex, int ofid)
        {
            _ErrorManager = errorManager;
            _CheckIntegrity = checkIntegrity;

            var loader = new DbViewer(fileName, _ErrorManager);
            // The revision's GUID selects which chains and fragment table metadata the loader
            // returns.
            var revision = loader.GetRevision(revisionId);

            ChainsAndFragmentTableInfoEx metadataInfo = null;

            try
            {
                if (fragmentsMap == null)
                {
                    fragmentsMap = loader.GetFragmentsMap(revisionId);
                    // The third argument below is true only when no stored map exists, which is
                    // the case where the chains are needed to build one.
                    bool isFragmentsMapExists = fragmentsMap != null;
                    metadataInfo = loader.GetChainsAndFragmentTableInfoEx(revision.GUID, true, !isFragmentsMapExists);
                    if (!isFragmentsMapExists)
                    {
                        var fragmentMapCreator = new FragmentMapCreator();
                        // The map is built up to the later of the requested revision and the last
                        // chain's revision.
                        int lastRevisionId = GetLastRevisionId(revisionId, metadataInfo);
                        using (var chainReader = new RepoSections.Readers.PsevdoChainReader(metadataInfo.Chains))
                        {
                            fragmentMapCreator.GetFragmentIds(chainReader, lastRevisionId);
                        }
                        fragmentsMap = new RepoSections.FragmentsMap(fragmentMapCreator.Maps, fragmentMapCreator.MapSizes);
                    }
                }
                else
                {
                    metadataInfo = loader.GetChainsAndFragmentTableInfoEx(revision.GUID, true, false);
                }
                FragmentTables = metadataInfo.FragmentTableInfos;
                // Uses the Data and Sizes of whichever map was chosen above.
                _FragmentDetailsReader = new MultiFileFragmentReader(metadataInfo.FragmentTableInfos, fragmentsMap.Data, fragmentsMap.Sizes);
            }
            catch
            {
                // The constructor is failing, so no caller can reach Dispose; any table readers
                // that were already opened are closed here before the exception is rethrown.
                if (metadataInfo != null && metadataInfo.FragmentTableInfos != null)
                {
                    foreach (RepoSections.FragmentTableInfoEx item in metadataInfo.FragmentTableInfos)
                    {
                        if (item.Reader != null)
                            item.Reader.Close();
                    }
                }
                throw;
            }

            _FragmentDataReader = new PortableFragmentDataReader(_CheckIntegrity);
            if (sectionIndex > -1 && ofid > -1)
            {
                _FragmentDetailsReader.GotoFragment(sectionIndex, ofid);
            }
            // Pre-reading here makes _NextFragmentIsReady valid before the first ReadFragment
            // call.
            GetNextFragment();
        }

        /// <summary>
        /// Returns the larger of revisionId and the RevisionID of the last chain in the list. For
        /// example, revisionId 5 with a last chain at revision 8 gives 8; with no chains the result
        /// is 5.
        /// </summary>
        private int GetLastRevisionId(int revisionId, ChainsAndFragmentTableInfoEx metadataInfo)
        {
            if (metadataInfo.Chains != null && metadataInfo.Chains.Count > 0)
            {
                var lastChain = metadataInfo.Chains[metadataInfo.Chains.Count - 1];
                var lastRevisionId = lastChain.RevisionID;
                return Math.Max(revisionId, lastRevisionId);
            }
            return revisionId;
        }

        public RepoReadingStream2(IErrorManager errorManager, string fileName, int revisionId, bool checkIntegrity) :
            this(errorManager, fileName, revisionId, checkIntegrity, null, -1, -1)
        {
        }
        public RepoReadingStream2(IErrorManager errorManager, string fileName, int revisionId, bool checkIntegrity, RepoSections.FragmentsMap fragmentsMap) :
            this(errorManager, fileName, revisionId, checkIntegrity, fragmentsMap, -1, -1)
        {
        }

        public byte[] GetBuffer()
        {
            return _Buffer;
        }
        public BackupSectionType Section
        {
            get
            {
                return (BackupSectionType)_FragmentDetailsReader.SectionID;
            }
        }
        public int BlockID
        {
            get
            {
                return _FragmentDetailsReader.BlockID;

            }
        }
        public int FragmentId
        {
            get
            {
                return _FragmentDetailsReader.ID;

            }
        }

        private bool GetNextFragment()
        {
            bool result = _NextFragmentIsReady = _FragmentDetailsReader.Read();
            return result;
        }
        /// <summary>
        /// Returns null when no record is ready. Otherwise it sizes the buffer for PrecLength, has
        /// PortableFragmentDataReader read the fragment's bytes from the details reader's
        /// BinaryReader, records or clears the integrity error, and advances to the next record.
        /// </summary>
        public FragmentData ReadFragment()
        {
            if (!_NextFragmentIsReady)
                return null;

            if (_Buffer == null)
            {
                // The first allocation is 131072 bytes; the expand call below adapts it to the
                // fragment length.
                _Buffer = new byte[131072];
            }

            int fragmentLengt = _FragmentDetailsReader.PrecLength;
            _Buffer = Utils.MemoryWorker.ExpandBuffer(_Buffer, fragmentLengt, false);

            BinaryReader reader = _FragmentDetailsReader.GetReader();
            _FragmentDataReader.Read(reader, _Buffer, _FragmentDetailsReader.BlockID, fragmentLengt);
            if (_CheckIntegrity && _FragmentDataReader.HasIntegrityErrors)
            {
                LastIntegrityError = new Utils.IntegrityError(_FragmentDetailsReader.BlockID, fragmentLengt);
            }
            else
                LastIntegrityError = null;

            var fragmentData = new FragmentData(_Buffer, fragmentLengt, Section);
            // The FragmentData is built before advancing, because Section reads the details
            // reader's current record.
            GetNextFragment();

            return fragmentData;
        }

        public void Dispose()
        {
            foreach (var fragmentTable in FragmentTables)
            {
                if (fragmentTable.Reader != null)
                    fragmentTable.Reader.Close();
            }
        }

        /// <summary>
        /// Needs at least one fragment table. It reads the saved StorageInfo through the reader of
        /// table 0, using the reader created by the format factory, and copies the result into
        /// info.
        /// </summary>
        public void TransmitInfo(RepoSections.StorageInfo info, RepoSections.RevHeader revInfo)
        {
            RepoSections.IStorageFormatFactory factory = RepoSections.StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
            BinaryReader reader = FragmentTables[0].Reader;
            RepoSections.Readers.IStorageInfoReader infoReader = factory.CreateStorageInfoReader(reader);
            RepoSections.StorageInfo savedInfo = infoReader.ReadInfo();
            savedInfo.CopyTo(info);
        }

        public string GetDebugInfo()
        {
            if (_FragmentDetailsReader == null)
                return string.Format("FragmentDetailsReader is null.");
            return string.Format("FragmentBlockID: {0}; SectionID: {1}; FragmentLength: {2}.", 
                _FragmentDetailsReader.BlockID, _FragmentDetailsReader.SectionID, _FragmentDetailsReader.PrecLength);
        }
    }
}
