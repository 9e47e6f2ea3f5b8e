/*
 * Writes one backup revision into a client-side storage file as consecutive sections: storage
 * header, revision list, revision header, backup data, fragment table, chains, hash list and
 * fragment map. TransmitInfo supplies and validates the header objects. StartProccess then opens
 * the file, loads the previous revision's hash list and positions the writers. After that,
 * SaveData writes the data, BeginWriteFragments and AddFragment build the fragment table, AddChain
 * collects chains, and EndProcess writes the remaining sections and the revision header and trims
 * the file. Each writer is initialized at the NextSectionPosition of the writer before it, so the
 * calls must come in this order. All readers and writers share one FileStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;
using TalreRix.RepositoryBLL.Interfaces;


namespace TalreRix.RepositoryBLL.IO
{
    public class FileStorageOnClient : BaseFileStorage, ITransferDatabaseInfo, IDisposable, TalraVanMetadataWriter
    {
        #region fields
        #region Streams and Writers

        private FileStream _BaseStream;

        private IStorageInfoWriter _HeaderWriter;
        private IRevListWriter _ListRevisionWriter;
        private IRevHeaderWriter _RevisionWriter;
        private IChainWriter _ChainWorker;
        private IFragmentWriter _FragmentWorker;
        private IHashListWriter _HashListWriter;
        private IFragmentsMapWriter _FragmentsMapWriter;
        #endregion

        private string StoragePath;

        private readonly AutoGrowthSettings _GrowthSettings;

        /// <summary>
        /// In single-revision files the ID is the one StartProccess computed: the previous ID plus
        /// 1, or 1. Otherwise it comes from the revision list writer's current revision, and -1
        /// means no writer exists or no revision has been started.
        /// </summary>
        public int RevisionID
        {
            get
            {
                if (_StorageInfo.SingleRevisionInFile)
                    return ThroughRevisionId;

                if (_ListRevisionWriter == null)
                    return -1;

                if (_ListRevisionWriter.Revision != null)
                    return _ListRevisionWriter.Revision.ID;
                else
                    return -1;
            }
        }


        /// <summary>
        /// Blocks are 8192 bytes and numbered from 1, and the position includes bytes still
        /// buffered in the data writer. For example, stream position 16384 with 100 buffered bytes
        /// gives 16484 / 8192 = 2, plus 1, which is block 3. The cast requires CreateWorkers to
        /// have run.
        /// </summary>
        public override int NextBlockID
        {
            get
            {
                return (int)((_Writer.BaseStream.Position + ((RepoDataWriterOnClient)_RepoDataWriter).PosInBuffer) / 8192L) + 1;
            }
            set
            {
                // The setter moves to the start of the given block, the inverse of the getter; the
                // product is computed as a long.
                _Writer.BaseStream.Position = (long)(value - 1) * 8192L;
            }
        }

        /// <summary>
        /// Hash list of the previous revision found in StartProccess, or null when none was found.
        /// </summary>
        public HashSetKeeper LoadedHashSetKeeper { get; private set; }

        #endregion

        private StorageInfo _StorageInfo;
        private IStorageFormatFactory StorageFactory;

        private string VirtualDeviceName;
        private readonly RevBackupType _RevBackupType;

        private RevHeader _RevInfo;

        BinaryReader _Reader;

        /// <summary>
        /// True when the file was missing or empty when OpenFile ran. It decides whether the file
        /// is pre-sized to the initial size and whether server info is written.
        /// </summary>
        private bool IsFirstRevision;

        private List<Chain> Chains;

        /// <summary>
        /// Only stores settings. The file is opened in StartProccess, and _StorageInfo and _RevInfo
        /// stay null until TransmitInfo is called.
        /// </summary>
        public FileStorageOnClient(string storagePath, AutoGrowthSettings growthSettings, string virtualDeviceName, RevBackupType revBackupType, IErrorManager errorManager)
        {
            _RevBackupType = revBackupType;
            _ErrorManager = errorManager;
            _GrowthSettings = growthSettings;
            Chains = new List<Chain>();
            this.StoragePath = storagePath;
            StorageFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);
            VirtualDeviceName = virtualDeviceName;
        }

        private IErrorManager _ErrorManager;

        /// <summary>
        /// Creates the target directory if it is missing and opens the file for reading and
        /// writing. A new or empty file is first grown to the initial size from the growth
        /// settings, and then the workers are built on the shared writer.
        /// </summary>
        private void OpenFile()
        {
            string fileDir = Path.GetDirectoryName(this.StoragePath);

            if (!Directory.Exists(fileDir))
                Directory.CreateDirectory(fileDir);

            // Checked before the stream is opened, so the result reflects the file as it was
            // found.
            IsFirstRevision = (!File.Exists(StoragePath) || new FileInfo(StoragePath).Length == 0);

            _BaseStream = StreamCreator.GetReadWriteStreamAsync(this.StoragePath);
            _Writer = new BinaryWriter(_BaseStream);

            if (IsFirstRevision)
            {
                _BaseStream.SetLength(_GrowthSettings.InitialSize);
            }

            CreateWorkers();
        }

        private void CreateWorkers()
        {
            IStorageFormatFactory formatFactory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);

            // Reader and writers share one FileStream, so any read moves the position the writers
            // rely on. The reading helpers in this class therefore save and restore Position.
            _Reader = new BinaryReader(_Writer.BaseStream);

            _HeaderWriter = formatFactory.CreateStorageInfoWriter(_Writer, _GrowthSettings, _ErrorManager);
            // The header objects come from TransmitInfo, which must have run before StartProccess
            // reaches this point.
            _HeaderWriter.TransmitInfo(_StorageInfo, _RevInfo);
            _ListRevisionWriter = formatFactory.CreateRevListWriter(_Reader, _Writer, _GrowthSettings);
            _RepoDataWriter = new RepoDataWriterOnClient(_Writer, _GrowthSettings);
            _RevisionWriter = formatFactory.CreateRevHeaderWriter(_Writer, _GrowthSettings);
            // Fragment, chain, hash-list and map writers exist only for full backups, the only
            // ones written here (differential and log backups go to BackupLogWriter); EndProcess,
            // BeginWriteFragments and AddFragment use them without a null check.
            if (_RevBackupType == RevBackupType.Full)
            {
                _ChainWorker = formatFactory.CreateChainWriter(_Writer, _GrowthSettings);
                _FragmentWorker = formatFactory.CreateFragmentWriter(_Writer, _GrowthSettings);
                _HashListWriter = formatFactory.CreateHashListWriter(_Writer, _GrowthSettings);
                _FragmentsMapWriter = formatFactory.CreateFragmentsMapWriter(_Writer, _GrowthSettings);
            }
        }

        /// <summary>
        /// For a block that is not the last, this records the current position as the data writer's
        /// fragment start. For the last block it instead sets the current revision's Length to the
        /// distance from its Offset to the current position. For example, Offset 4096 and position
        /// 20480 give Length 16384.
        /// </summary>
        public void SetFragmentStrartPos(bool isLastBackupBlock)
        {
            if (!isLastBackupBlock)
            {
                _RepoDataWriter.FragmentStartPos = _Writer.BaseStream.Position;
            }
            else
            {
                _ListRevisionWriter.Revision.Length = _Writer.BaseStream.Position - _ListRevisionWriter.Revision.Offset;
            }
        }

        /// <summary>
        /// base overriden method
        /// </summary>
        /// <param name="data">fragment</param>
        public override void SaveData(byte[] data, int length, byte[] hash)
        {
            // Once the error manager holds an error, further data is dropped without a message.
            if (_ErrorManager.HasErrors)
                return;

            _RepoDataWriter.SaveData(data, length, hash);
        }

        #region IDispose
        /// <summary>
        /// Disposes each writer, the reader and the file stream through MemoryWorker, passing each
        /// field by ref, before the base class disposes its own members.
        /// </summary>
        public override void Dispose()
        {
            MemoryWorker.Dispose<IStorageInfoWriter>(ref _HeaderWriter);
            MemoryWorker.Dispose<IRevListWriter>(ref _ListRevisionWriter);
            MemoryWorker.Dispose<IRevHeaderWriter>(ref _RevisionWriter);
            MemoryWorker.Dispose<IFragmentWriter>(ref _FragmentWorker);
            MemoryWorker.Dispose<IChainWriter>(ref _ChainWorker);
            MemoryWorker.Dispose<RepoDataWriter>(ref _RepoDataWriter);
            MemoryWorker.Dispose<IHashListWriter>(ref _HashListWriter);
            MemoryWorker.Dispose<IFragmentsMapWriter>(ref _FragmentsMapWriter);
            MemoryWorker.Dispose<BinaryReader>(ref _Reader);
            MemoryWorker.Dispose<FileStream>(ref _BaseStream);

            
            base.Dispose();
        }


        #endregion

        /// <summary>
        /// Returns -1 without opening the file when errors are already recorded. Otherwise it
        /// returns the stream position where backup data will start.
        /// </summary>
        public long StartProccess(Guid revisionGuid)
        {
            if (_ErrorManager.HasErrors)
                return -1;

            this.OpenFile();
            
            HashListAndFragmentTableBounds lastRevisionInfo;
            try
            {
                lastRevisionInfo = this.GetPrevRevisionInfo();
            }
            catch (Exception ex)
            {
                // The failure is logged. If no error was recorded before it, the error list is
                // cleared again, so a failed lookup of the previous revision does not fail the run
                // and the revision is written without a previous hash list.
                var mess = string.Format("Try to get previous revision for {0} (backupType={1})", revisionGuid, _RevInfo.RevBackupType);
                bool hasErrors = _ErrorManager.HasErrors;

                _ErrorManager.AddError(ex, mess);

                if (!hasErrors)
                    _ErrorManager.Clear();

                lastRevisionInfo = null;
            }

            // When single-revision mode finds no usable previous revision, a full backup is stored
            // with all fragments, and the links to a previous file and revision are blanked.
            if (_StorageInfo.SingleRevisionInFile && lastRevisionInfo == null)
            {
                if (_RevInfo.RevBackupType == RevBackupType.Full)
                    _RevInfo.RevStorageType = RevStorageType.AllFragments;

                _RevInfo.PrevRevisionId = Guid.Empty;
                _StorageInfo.PreviousFileName = string.Empty;
            }

            // The header section always starts at offset 0, and server info is written only into a
            // new file.
            _HeaderWriter.Initialize(0);
            if (IsFirstRevision)
            {
                _HeaderWriter.WriteServerInfo();
            }

            // The new revision continues the previous fragment IDs and revision numbers. For
            // example, last SFID 500 and revision 7 give NextFragId 501 and ThroughRevisionId 8.
            // Without a previous revision, NextFragId -1 makes AddFragment look the ID up when it
            // first runs.
            if (lastRevisionInfo != null)
            {
                LoadedHashSetKeeper = lastRevisionInfo.HashList;
                NextFragId = lastRevisionInfo.LastSFID + 1;
                ThroughRevisionId = lastRevisionInfo.RevisionId + 1;
            }
            else
            {
                LoadedHashSetKeeper = null;
                NextFragId = -1;
                ThroughRevisionId = 1;
            }

            // Each section starts where the previous one ends: the revision list after the header,
            // the revision header after the list, and the data after the revision header.
            _ListRevisionWriter.Initialize(_HeaderWriter.NextSectionPosition);
            long writeResult = _ListRevisionWriter.StartRevision(revisionGuid);

            _RevisionWriter.Initialize(_ListRevisionWriter.NextSectionPosition);


            // A start time already present in the revision header is kept.
            if (_RevInfo.StartBackupTime == null || _RevInfo.StartBackupTime.IsNull)
            {
                _RevInfo.StartBackupTime = new Utils.DateTimeController(DateTime.Now);
            }

            _RevInfo.RevisionId = revisionGuid;
            _RepoDataWriter.Initialize(_RevisionWriter.NextSectionPosition);

            // These bounds go to the data collector for diagnostics only and do not affect the
            // layout.
            _ErrorManager.DataCollector.AddSingleValue("SI bounds", _HeaderWriter.StartPosition.ToString()+" "+ _HeaderWriter.SectionLength.ToString());
            _ErrorManager.DataCollector.AddSingleValue("RL bounds", _ListRevisionWriter.StartPosition.ToString() + " " + _ListRevisionWriter.SectionLength.ToString());
            _ErrorManager.DataCollector.AddSingleValue("RH bounds", _RevisionWriter.StartPosition.ToString() + " " + _RevisionWriter.SectionLength.ToString());
            _ErrorManager.DataCollector.AddSingleValue("StartDataPos", _RevisionWriter.NextSectionPosition.ToString());

            // For an existing file, any tail longer than one 8192-byte block past writeResult is
            // cut off. For example, writeResult 40960 with length 100000 leaves a length of 49152.
            if (!IsFirstRevision && _BaseStream.Length > writeResult + 8192L)
            {
                _BaseStream.SetLength(writeResult + 8192L);
            }
            return _Writer.BaseStream.Position;
        }

        /// <summary>
        /// Only full backups look for a previous revision. In a multi-revision file it searches
        /// this file for the last revision with a hash list. In single-revision mode with
        /// ChangedFragments storage it opens the previous file, checks that its header matches, and
        /// reads the bounds of PrevRevisionId. Otherwise it returns null, including when the
        /// previous file does not exist.
        /// </summary>
        private HashListAndFragmentTableBounds GetPrevRevisionInfo()
        {
            if (_RevBackupType != RevBackupType.Full)
                return null;

            if (!_StorageInfo.SingleRevisionInFile)
            {
                if (!IsFirstRevision)
                {
                    DbViewer viewer = new DbViewer(_Reader, _ErrorManager);
                    Revision lastRev = viewer.FindLastRevisionWithHashList(true);
                    if (lastRev != null)
                    {
                        var lastRevisionInfo = viewer.Get_Hashlist_and_Fragment_Table_Bounds(lastRev.ID);
                        return lastRevisionInfo;
                    }
                }
            }
            else
            {
                if (_RevInfo.RevStorageType == RevStorageType.ChangedFragments)
                {
                    if (string.IsNullOrEmpty(_StorageInfo.PreviousFileName))
                    {
                        // These exceptions, like the KnownException from the header check below,
                        // are caught in StartProccess, which then continues as if no previous
                        // revision existed.
                        throw new ArgumentNullException("StorageInfo.PreviousFileName");
                    }
                    if (_RevInfo.PrevRevisionId == Guid.Empty)
                    {
                        throw new ArgumentNullException("revision info: PrevRevisionId");
                    }

                    if (!File.Exists(_StorageInfo.PreviousFileName))
                        return null;

                    //read storage info
                    DbViewer prevFileDbViewer = new DbViewer(_StorageInfo.PreviousFileName, _ErrorManager);
                    StorageInfo prevStorageInfo = prevFileDbViewer.GetFileHeader();
                    // Throws KnownException if instance, database, encryption options, passphrase
                    // hash or chain settings differ from this file's header.
                    ValidateStorageInfo(StoragePath, _StorageInfo, prevStorageInfo);
                    if (!prevStorageInfo.SingleRevisionInFile)
                        return null;

                    //read revision header
                    Revision revision = prevFileDbViewer.GetRevision(_RevInfo.PrevRevisionId);
                    if (revision != null)
                    {
                        //find previous revision and using hashlist
                        var lastRevisionInfo = prevFileDbViewer.Get_Hashlist_and_Fragment_Table_Bounds(revision.ID);
                        return lastRevisionInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Closes the fragment table, then writes the chains, hash list and fragment map one after
        /// another. It then fills the revision header with their bounds and metadata, writes that
        /// header at the position set in StartProccess, closes the revision in the list and trims
        /// the file to the aligned end. It uses the full-backup writers without a null check.
        /// </summary>
        public void EndProcess(HashSetKeeper hashSetKeeper, long backupSize, byte[] originalBackupTotalHash)
        {
            _FragmentWorker.EndWrite();

            _ChainWorker.Initialize(_FragmentWorker.NextSectionPosition);
            _ChainWorker.WriteChains(Chains);

            _HashListWriter.Initialize(_ChainWorker.NextSectionPosition);
            _HashListWriter.WriteHashList(hashSetKeeper);

            // The map creator starts from the previous revision's map data and sizes when a
            // previous map exists, and is empty otherwise.
            FragmentsMap prevMap = GetPrevRevFragmentsMap();

            FragmentMapCreator mapCreator;
            if (prevMap == null)
                mapCreator = new FragmentMapCreator();
            else
                mapCreator = new FragmentMapCreator(prevMap.Data, prevMap.Sizes);

            try
            {
                // Chains collected by AddChain are fed to the map creator together with the
                // current RevisionID.
                using (var chainReader = new PsevdoChainReader(Chains))
                    mapCreator.GetFragmentIds(chainReader, this.RevisionID);
            }
            catch(Exception)
            {
                try
                {
                    if (prevMap != null)
                    {
                        prevMap = GetPrevRevFragmentsMap();
                        var logfilePath = Path.Combine(AppInfo.AppLogFolder, _RevInfo.RevisionId.ToString() + ".fragmentsmap.log");
                        _ErrorManager.Log("start writing debug info to " + logfilePath + " file");
                        using (var stream = new StreamWriter(new FileStream(logfilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
                        {
                            // Dump layout: the sizes on one line separated by ";", then "Map:",
                            // the row count, and one line of ";"-separated IDs per row.
                            stream.Write("Sub sizes: ");
                            for (int i = 0; i < prevMap.Sizes.Length; i++)
                            {
                                stream.Write(prevMap.Sizes[i].ToString() + ";");
                            }
                            stream.WriteLine();
                            stream.WriteLine("Map: ");
                            stream.WriteLine(prevMap.Data.Length);
                            for (int i = 0; i < prevMap.Data.Length; i++)
                            {
                                for (int j = 0; j < prevMap.Data[i].Length; j++)
                                {
                                    stream.Write(prevMap.Data[i][j].ToString() + ";");
                                }
                                stream.WriteLine();
                            }
                            stream.WriteLine();
                        }
                        _ErrorManager.Log("end writing debug info to " + logfilePath + " file");
                    }

                    {
                        var logfilePath = Path.Combine(AppInfo.AppLogFolder, _RevInfo.RevisionId.ToString() + ".chains.log");
                        _ErrorManager.Log("start writing debug info to " + logfilePath + " file");
                        using (var stream = new StreamWriter(new FileStream(logfilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
                        {
                            foreach (var ch in this.Chains)
                            { 
                                stream.WriteLine(ch.ToString());
                            }
                        }
                        _ErrorManager.Log("end writing debug info to " + logfilePath + " file");
                    }
                }
                catch { }
                throw;
            }

            int[][] fragmentIds = mapCreator.Maps;
            int[] fragmentsMapSizes = mapCreator.MapSizes;

            FragmentsMap fragmentsMap = new FragmentsMap(fragmentIds, fragmentsMapSizes);

            _FragmentsMapWriter.Initialize(_HashListWriter.NextSectionPosition);
            _FragmentsMapWriter.Write(fragmentsMap);

            _RevInfo.BackupSize = backupSize;
            // Each bound pairs a writer's StartPosition with its PrecLength, read after all
            // sections are written.
            _RevInfo.ChainTableBounds = new SectionBounds(_ChainWorker.StartPosition, _ChainWorker.PrecLength);
            _RevInfo.FragmentTableBounds = new SectionBounds(_FragmentWorker.StartPosition, _FragmentWorker.PrecLength);
            _RevInfo.HashListBounds = new SectionBounds(_HashListWriter.StartPosition, _HashListWriter.PrecLength);
            _RevInfo.FragmentMapBounds = new SectionBounds(_FragmentsMapWriter.StartPosition, _FragmentsMapWriter.PrecLength);
            _RevInfo.OriginalBackupCheckSum = originalBackupTotalHash;
            _RevInfo.RevBackupType = _RevBackupType;
            _RevInfo.VirtualDeviceName = VirtualDeviceName;
            _RevInfo.EndBackupTime = new Utils.DateTimeController(DateTime.Now);
            // The time zone offset is taken from the start time, not the end time.
            _RevInfo.TimeZoneOffset = _RevInfo.StartBackupTime.UtcOffset;
            _RevInfo.AgentVersion = AppInfo.Version;

            _RevisionWriter.WriteHeader(_RevInfo);
            long nextSectionPos = _FragmentsMapWriter.NextSectionPosition;
            // EndRevision receives the end of the fragment map as the revision's end and returns a
            // file size, which is aligned before the file is truncated to it.
            long size = _ListRevisionWriter.EndRevision(nextSectionPos);
            size = HashMarkerWriter.GetAlignedSize(size);
            _BaseStream.SetLength(size);
        }

        /// <summary>
        /// Returns null unless the storage type is ChangedFragments. In single-revision mode it
        /// reads the map of PrevRevisionId from the previous file. Otherwise it reads from this
        /// file, using PrevRevisionId when set or else the last revision with a hash list, and
        /// restores the shared stream position afterwards.
        /// </summary>
        internal FragmentsMap GetPrevRevFragmentsMap()
        {
            FragmentsMap prevMap = null;
            if (_RevInfo.RevStorageType == RevStorageType.ChangedFragments)
            {
                if (_StorageInfo.SingleRevisionInFile)
                {
                    if (string.IsNullOrEmpty(_StorageInfo.PreviousFileName))
                    {
                        throw new ArgumentNullException("file header: PreviousFileName");
                    }
                    using (DbViewer viewer = new DbViewer(_StorageInfo.PreviousFileName, _ErrorManager))
                    {
                        Revision prevRev = viewer.GetRevision(_RevInfo.PrevRevisionId);

                        prevMap = viewer.GetFragmentsMap(prevRev.ID);
                    }
                }
                else
                {
                    long curPos = _BaseStream.Position;
                    DbViewer viewer = new DbViewer(_Reader, _ErrorManager);
                    Revision prevRev;
                    if (_RevInfo.PrevRevisionId != Guid.Empty)
                    {
                        prevRev = viewer.GetRevision(_RevInfo.PrevRevisionId);
                    }
                    else
                    {
                        prevRev = viewer.FindLastRevisionWithHashList(true);
                    }

                    if (prevRev != null)
                    {
                        prevMap = viewer.GetFragmentsMap(prevRev.ID);
                    }

                    _BaseStream.Position = curPos;
                }
            }

            return prevMap;
        }

        #region ITransferDatabaseInfo Members

        /// <summary>
        /// Chains are only buffered in memory here; EndProcess writes them and builds the fragment
        /// map from them.
        /// </summary>
        public void AddChain(int sectionID, int revisionID, DeltaOperation operation, int originalFragmentID, int storedFragmentID, int length)
        {
            Chains.Add(new Chain
            {
                SectionID = sectionID,
                RevisionID = revisionID,
                Operation = operation,
                OFID = originalFragmentID,
                SFID = storedFragmentID,
                Length = length,
            });
        }

        /// <summary>
        /// Flushes the data section, then gives the fragment writer the data range from the end of
        /// the revision header to the current position, and starts the fragment table right after
        /// the data. For example, header end 12288 and position 77824 give a data length of 65536.
        /// </summary>
        public void BeginWriteFragments()
        {
            _RepoDataWriter.EndWrite();

            long prevRevEnd = _RevisionWriter.NextSectionPosition;

            long streamLen = _Writer.BaseStream.Position;
            long diff = streamLen - prevRevEnd;

            _ErrorManager.DataCollector.AddSingleValue("Data bounds", _RepoDataWriter.StartPosition.ToString() + " " + _RepoDataWriter.SectionLength.ToString());
            _ErrorManager.DataCollector.AddSingleValue("FR start", _RepoDataWriter.NextSectionPosition.ToString());
            _FragmentWorker.SetBlockIdBounds(prevRevEnd, diff, _ErrorManager);
            _FragmentWorker.Initialize(_RepoDataWriter.NextSectionPosition);
            _FragmentWorker.StartWrite();
        }

        /// <summary>
        /// Assigns consecutive IDs and returns the ID given to this fragment. When NextFragId is
        /// still negative, the starting ID is first read from the file.
        /// </summary>
        public int AddFragment(int sectionId, int blockId, int dataLength, int OFID)
        {
            if (NextFragId < 0)
                FindNextFragId();

            StoredFragment fr = new StoredFragment()
            {
                BlockID = blockId,
                ID = NextFragId,
                PrecLength = dataLength,
                SectionID = sectionId,
            };
            _FragmentWorker.Write(fr);
            NextFragId++;
            return NextFragId - 1;
        }

        #endregion

        /// <summary>
        /// Must be called before StartProccess. If the file already has content, its header is
        /// compared with the given one and a KnownException is thrown on mismatch.
        /// </summary>
        public void TransmitInfo(StorageInfo info, RevHeader revInfo)
        {
            _StorageInfo = info;
            _RevInfo = revInfo;

            ValidateStorageInfo(info, StoragePath, _ErrorManager);
        }

        /// <summary>
        /// Returns true without reading when the file is missing or empty. Otherwise it reads the
        /// header at offset 0 through a separate read stream and compares it. It never returns
        /// false, because mismatches surface as exceptions.
        /// </summary>
        private static bool ValidateStorageInfo(StorageInfo info, string filename, IErrorManager errorManager)
        {
            if (!File.Exists(filename) || new FileInfo(filename).Length == 0)
            {
                return true;
            }

            StorageInfo info1;
            using (FileStream ff = StreamCreator.GetReadStream(filename))
            {
                IStorageFormatFactory factory = StorageFormatFactoryCreator.CreateFactory(errorManager);
                IStorageInfoReader reader = factory.CreateStorageInfoReader(new BinaryReader(ff));
                reader.Initialize(0, 0);
                info1 = reader.ReadInfo();
            }

            ValidateStorageInfo(filename, info1, info);

            return true;
        }

        /// <summary>
        /// Checks, in order, the instance and database names (case-insensitive, with null and empty
        /// treated as equal), the crypto options, the passphrase hash and the chain nodes. The
        /// first mismatch throws KnownException.
        /// </summary>
        private static void ValidateStorageInfo(string filename, StorageInfo storageInfo, StorageInfo storageInfoPrev)
        {
            if (!compareStrings(storageInfo.Instance, storageInfoPrev.Instance, false)
                || !compareStrings(storageInfo.Database, storageInfoPrev.Database, false))
            {
                throw new TalreRix.RepositoryBLL.Utils.KnownException(string.Format("Cannot add {1}.{0} database backup to the {2} file, because the file contains backup(s) of the {4}.{3} database.", storageInfoPrev.Database, storageInfoPrev.Instance, filename, storageInfo.Database, storageInfo.Instance));
            }
            if (!TalreRix.RepositoryBLL.Crypting.CryptoOptions.IsEquals(storageInfo.CryptoOption, storageInfoPrev.CryptoOption))
            {
                throw new TalreRix.RepositoryBLL.Utils.KnownException("Encryption parameters should be the same for all backups in the file.");
            }
            if (!CompareArrays(storageInfo.PassPhraseHash, storageInfoPrev.PassPhraseHash))
            {
                throw new TalreRix.RepositoryBLL.Utils.KnownException("Incorrect passphrase specified.");
            }
            if (storageInfo.ChainNodes != storageInfoPrev.ChainNodes)
            {
                string retmess = "Compression and encryption settings should be the same for the all backups in the file. ";
                // When the chain nodes differ, the message explains the encryption flag first. A
                // compression difference is named only if encryption matches, and any other
                // difference gets just the general sentence.
                if ((byte)(storageInfo.ChainNodes & ChainNode.Encrypt) != (byte)(storageInfoPrev.ChainNodes & ChainNode.Encrypt))
                {
                    if ((byte)(storageInfoPrev.ChainNodes & ChainNode.Encrypt) == 0)
                    {
                        retmess += "Attempt to add unencrypted backup to encrypted file.";
                    }
                    else
                    {
                        retmess += "Attempt to add encrypted backup to unencrypted file.";
                    }
                }
                else if ((byte)(storageInfo.ChainNodes & ChainNode.Compress) != (byte)(storageInfoPrev.ChainNodes & ChainNode.Compress))
                {
                    if ((byte)(storageInfoPrev.ChainNodes & ChainNode.Compress) == 0)
                    {
                        retmess += "Attempt to add uncompressed backup to compressed file.";
                    }
                    else
                    {
                        retmess += "Attempt to add compressed backup to uncompressed file.";
                    }
                }

                throw new TalreRix.RepositoryBLL.Utils.KnownException(retmess);
            }
        }

        /// <summary>
        /// Two nulls are equal and a single null is not. Otherwise the arrays need equal length and
        /// equal bytes, so {1,2} against {1,3} is false.
        /// </summary>
        private static bool CompareArrays(byte[] arr1, byte[] arr2)
        {
            if (arr1 == null && arr2 != null || arr2 == null && arr1 != null)
                return false;
            
            if (arr1 == null)
                return true;

            if (arr1.Length != arr2.Length)
                return false;

            for (int i = 0; i < arr2.Length; i++)
                if (arr1[i] != arr2[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Null and empty strings count as equal. With caseSense false, case is ignored, so "DB"
        /// matches "db".
        /// </summary>
        private static bool compareStrings(string s1, string s2, bool caseSense)
        {
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return true;
            if (string.Compare(s1, s2, !caseSense) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// -1 means the next fragment ID is not known yet, and AddFragment then calls
        /// FindNextFragId.
        /// </summary>
        private int NextFragId = -1;
        /// <summary>
        /// Set in StartProccess, and returned as RevisionID for single-revision files.
        /// </summary>
        private int ThroughRevisionId = -1;

        /// <summary>
        /// Finds a revision with FindLastRevisionWithHashList(false), reads its header at its
        /// Offset with an 8192-byte length, then reads the last ID in its fragment table and
        /// continues from that ID plus 1. With no such revision, IDs start at 1. The shared stream
        /// position is restored at the end.
        /// </summary>
        private void FindNextFragId()
        {
            long curPos = _Reader.BaseStream.Position;
            DbViewer viewer = new DbViewer(_Reader, _ErrorManager);
            Revision rev = viewer.FindLastRevisionWithHashList(false);
            if (rev == null)
            {
                NextFragId = 1;
            }
            else
            {
                IRevHeaderReader revisionReader = StorageFactory.CreateRevHeaderReader(_Reader);
                revisionReader.Initialize(rev.Offset, 8192L);
                RevHeader revInfo = revisionReader.ReadMetadata();
                IFragmentsReader frr = StorageFactory.CreateFragmentReader(_Reader);
                frr.Initialize(revInfo.FragmentTableBounds);
                NextFragId = frr.ReadLastFragmentId() + 1;
            }

            _Reader.BaseStream.Position = curPos;
        }

        /// <summary>
        /// Does nothing if the file was never opened. Otherwise it sets the file length to the size
        /// returned by CreateCloneRevisionList.
        /// </summary>
        public void RollBackRevision()
        {
            if (_ListRevisionWriter != null)
            {
                long size = _ListRevisionWriter.CreateCloneRevisionList();
                _Writer.BaseStream.SetLength(size);
            }
        }

    }
}
