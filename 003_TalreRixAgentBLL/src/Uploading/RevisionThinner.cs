/*
 * Works out which fragments of a local revision the server lacks and writes the upload files for
 * them. The constructor loads the client's hashes and fragment map. CompareHashes then matches
 * each section's hashes against the server's, filling per-section maps of fragments to send and
 * temporary cache files. CreateRevisionMetadataForServer must follow: it builds the server
 * fragment map, writes the fragment, chain, hash-list and info files, and computes sizes and chunk
 * counts. After that, GetDataReader serves readers over the fragments to send, and Dispose deletes
 * any remaining cache files and disposes the database viewer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.IO.FileStorages;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;

namespace TalreRix.AgentBLL.Uploading
{
	public class RevisionThinner: IDisposable, IFragmentReaderGetter
	{
        private readonly HashSetKeeper HashesFromServer;
	    /// <summary>
	    /// One sorted map per section index, keyed by client fragment ID and holding the client map
	    /// value; a slot stays null for any section CompareHashes did not fill.
	    /// </summary>
	    private readonly SortedDictionary<int, int>[] FragmentsMapForServer;
		public HashSetKeeper HashesFromClient;

        private FragmentsMap FragmentsMapOnClient;

	    private int RevisionID;

		/// <summary>
		/// One temporary cache file per section index, created in CompareHashes and deleted by
		/// DropPageDataCachers.
		/// </summary>
		private readonly PageDataCacher[] Cachers;

        DbViewer _DbViewer;

		readonly string StoragePath;

	    /// <summary>
	    /// Throws NullReferenceException until ConvertMap has built FragmentsMap.
	    /// </summary>
	    public int[][] Maps { get { return FragmentsMap.Data; } }

		public RevHeader _RevHeader;

	    string _FullDbName;
        FragmentsMap FragmentsMap;
        FragmentReaderGetter _FragmentReaderGetter;

        public long DataSizeForSending { get; private set; }
        public long EstimatedRevisionSize { get; private set; }
        public int TotalCountChunksForSending { get; private set; }

        /// <summary>
        /// Size of one upload chunk.
        /// </summary>
        public const int Size64KB = 65536;

		/// <summary>
		/// Adds the fragment record count itself to the chunk counts of the fragment map data, the
		/// chains file and the hashes file. With sizes summing to 10 and map data that fits one
		/// chunk, the result is 10 + 1 plus the chunks of each file; a missing file adds 0, and
		/// null sizes return 0.
		/// </summary>
		public static int GetTotalCountChunksForSending(FilesForUpload filesForUpload, int[] mapSizes)
		{
            if (mapSizes == null) return 0;
			var fragmentCount = 0;
			foreach (var recCount in mapSizes) fragmentCount += recCount;
            var dataLen = fragmentCount*StoredFragment.RecordSize + 2;

		    fragmentCount += GetChunkCount(dataLen, Size64KB);
		    fragmentCount += GetChunkCount(filesForUpload.ChainsFile, Size64KB);
            fragmentCount += GetChunkCount(filesForUpload.HashesFile, Size64KB);
            
            return fragmentCount;
		}

		/// <summary>
		/// Rounds up but never goes below one: 0 bytes gives 1, 65536 gives 1 and 65537 gives 2.
		/// </summary>
		private static int GetChunkCount(long dataLen, int chunkSize)
		{
            var quotient = (int)(dataLen / chunkSize);
            var remainder = dataLen % chunkSize;

		    if (quotient==0 || remainder != 0)
		    {
                quotient++;//дополнительный чанк для остатка
		    }
            return quotient;
		}
        private static int GetChunkCount(string fileName, int chunkSize)
        {
            if (!File.Exists(fileName)) return 0;
            var fileInfo = new FileInfo(fileName);
            return GetChunkCount(fileInfo.Length, chunkSize);
        }

	    FilesForUpload _FilesForUpload;

        IStorageFormatFactory StorageFactory;

        IErrorManager _ErrorManager;

        /// <summary>
        /// The section arrays have five slots, one per section index. The client hashes and
        /// fragment map are read from the database right away.
        /// </summary>
        public RevisionThinner(string storagePath, string fullDbName, int revisionId, HashSetKeeper hashesFromServer, FilesForUpload filesForUpload, IErrorManager errorManager)
		{
            _FullDbName = fullDbName;
		    _ErrorManager = errorManager;

		    StorageFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);

			StoragePath = storagePath;
            _DbViewer = new DbViewer(storagePath, errorManager);
			RevisionID = revisionId;

			FragmentsMapForServer = new SortedDictionary<int, int>[5];
			Cachers = new PageDataCacher[5];
			
            HashesFromServer = hashesFromServer;
			_RevHeader = new RevHeader();

            _FilesForUpload = filesForUpload;

			GetRevisionMetadata();
		}

		private void GetRevisionMetadata()
		{
			HashesFromClient = _DbViewer.GetClientHashes(RevisionID);
			FragmentsMapOnClient = _DbViewer.GetFragmentsMap(RevisionID);
		}

		/// <summary>
		/// Expects CompareHashes to have filled Cachers and FragmentsMapForServer; otherwise every
		/// section map stays empty and no chains are written.
		/// </summary>
		public void CreateRevisionMetadataForServer(string outputFolder, Guid revisionId)
		{
			ConvertMap();
			SaveFragmentMapForServer(_FilesForUpload.FragmentMapFile);

			var chainsAndFragmentTableInfoEx = _DbViewer.GetChainsAndFragmentTableInfoEx(revisionId, true, false);
			var dataSource = new MultiFileFragmentReader(chainsAndFragmentTableInfoEx.FragmentTableInfos, FragmentsMap.Data, FragmentsMap.Sizes);

            using (var revisionMetadataWriter = new RevisionMetadataWriter(FragmentsMapOnClient.Data, dataSource, _RevHeader
                , _FilesForUpload.FragmentsFile, _FilesForUpload.ChainsFile, false,_ErrorManager))
			{
				var chainCreator = new ChainCreator(revisionMetadataWriter);

				for (var i = 0; i < Cachers.Length; i++)
				{
					if (Cachers[i] != null)
					{
						int hashCnt;
						// With no server hashes, the entry count passed on is 0; section numbers
						// passed to the chain creator are one-based (i + 1).
						if (HashesFromServer == null)
						{
							hashCnt = 0;
						}
						else
						{
							hashCnt =HashesFromServer.GetEntryCount(i);
						}

						chainCreator.Write(Cachers[i], RevisionID, i + 1, hashCnt);
					}
				}

				EstimatedRevisionSize = revisionMetadataWriter.GetEstimatedDataSize();
                // Bad data is reported but does not stop the method; the remaining files are still
                // written.
                if (revisionMetadataWriter.ErrorStringBuilder.Length > 0 || EstimatedRevisionSize <= 0)
                {
                    _ErrorManager.AddError("{0}, revision {1}, incorrect data:\r\n{2}", _FullDbName, revisionId, revisionMetadataWriter.ErrorStringBuilder.ToString());
                }
                
                this.DataSizeForSending = revisionMetadataWriter.TotalLengthAllFragments;
			}

		    using (var hashListBinaryWriter = new BinaryWriter(new FileStream(_FilesForUpload.HashesFile, FileMode.Create, FileAccess.Write)))
		    {
		        var hashListWriter = StorageFactory.CreateHashListWriter(hashListBinaryWriter, null);
		        hashListWriter.WriteHashList(HashesFromClient);
		    }

			DropPageDataCachers();

		    
            // The chains and hashes files must already be written above, since a missing file
            // counts as zero chunks.
            TotalCountChunksForSending = GetTotalCountChunksForSending(_FilesForUpload, FragmentsMap.Sizes);
		    // Both totals gain the map data plus the chains and hashes file sizes.
		    // GetMetadataDataSize returns 0 on any failure, while this method lets exceptions
		    // through.
		    var metadataLen = GetApproximateRevisionMetadataLength();

            if (metadataLen < 0)
            {
                _ErrorManager.AddError(string.Format("{0}, revision {1}: metadata length = {2}", _FullDbName, revisionId, metadataLen));
            }

		    this.EstimatedRevisionSize += metadataLen;

			this.DataSizeForSending += GetMetadataDataSize();

            SaveInfoFile(_FilesForUpload.InfoFile, this.TotalCountChunksForSending, 
                            this.DataSizeForSending, this.EstimatedRevisionSize);
        }

        /// <summary>
        /// Writes a leading byte 2, then the three values as 64-bit integers, 25 bytes in all.
        /// </summary>
        public static void SaveInfoFile(string filename, long chunkCount, long dataSizeForSending, long estimatedRevisionSize)
        {
            using (var writer = StreamCreator.GetBinaryWriter(filename))
            {
                writer.Write((byte) 2);
                writer.Write(chunkCount);
                writer.Write(dataSizeForSending);
                writer.Write(estimatedRevisionSize);
            }
        }

		
        /// <summary>
        /// Map data is the total record count times StoredFragment.RecordSize plus 2 bytes.
        /// </summary>
        private long GetMetadataDataSize()
        {
            try
            {
                if (FragmentsMap == null || FragmentsMap.Sizes == null) return 0;
                var fragmentCount = 0;
                foreach (var recCount in FragmentsMap.Sizes) fragmentCount += recCount;
                var dataLen = fragmentCount * StoredFragment.RecordSize + 2;

                var dataLen2 = dataLen
                    + new FileInfo(_FilesForUpload.ChainsFile).Length
                    + new FileInfo(_FilesForUpload.HashesFile).Length;

                return dataLen2;
            }
            catch
            {
                return 0;
            }
        }

		private long GetApproximateRevisionMetadataLength()
		{
			long fragmentCount = 0;
			foreach (var recCount in FragmentsMap.Sizes) fragmentCount += recCount;
			var dataLen = fragmentCount*StoredFragment.RecordSize + 2;

			dataLen += new FileInfo(_FilesForUpload.ChainsFile).Length;
			dataLen += new FileInfo(_FilesForUpload.HashesFile).Length;

			return dataLen;
		}

		private void SaveFragmentMapForServer(string filename)
		{
			using (var fileBinaryWriter = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write)))
			{
				var fragmentMapWriter = StorageFactory.CreateFragmentsMapWriter(fileBinaryWriter, AutoGrowthSettings.Get1MbInstance());

				fragmentMapWriter.Write(FragmentsMap);
			}
		}

		/// <summary>
		/// Builds one array per section from the sorted maps, so each array lists client map values
		/// in ascending client fragment ID. Sections with no entries keep a null array and size 0.
		/// For example, keys 3 and 7 give a two-element array of their values and size 2. The
		/// reader getter is rebuilt over the new map.
		/// </summary>
		private void ConvertMap()
		{
		    var maps = new int[5][];
            var sizes = new int[5];
			for (var index = 0; index < maps.Length; index++)
			{
				if (FragmentsMapForServer[index] != null)
					if (FragmentsMapForServer[index].Count != 0)
					{
						var list = new List<int>();

						foreach (var key in FragmentsMapForServer[index].Keys)
						{
							list.Add(FragmentsMapForServer[index][key]);
						}
						sizes[index] = list.Count;
                        maps[index] = list.ToArray();
					}
			}

		    FragmentsMap = new FragmentsMap(maps, sizes);

            _FragmentReaderGetter = new FragmentReaderGetter(_ErrorManager, RevisionID, StoragePath, FragmentsMap);
		}

        /// <summary>
        /// Returns null until ConvertMap has run.
        /// </summary>
        public RepoReadingStream2 GetDataReader(int startSectionIndex, int startOFID)
        {
            if (_FragmentReaderGetter != null)
            return _FragmentReaderGetter.GetDataReader(startSectionIndex, startOFID);
            return null;
        }
        
        /// <summary>
        /// For each section with client hashes, a fragment counts as missing on the server when its
        /// hash is not found there. The two log sections always count as missing, as does
        /// everything when no server hashes were given. Missing fragments go into the server map
        /// with the client's map entry. Every fragment, missing or not, gets a cache row whose flag
        /// is 1 when missing and -1 otherwise.
        /// </summary>
        public void CompareHashes()
		{
			var hashesForSort = HashesFromClient.SortByOFID();

		    for (int index = 0; index < hashesForSort.Length; index++)
		    {
		        var entriesByOFID = hashesForSort[index];
		        if (entriesByOFID == null) continue;
                
                FragmentsMapForServer[index] = new SortedDictionary<int, int>();

		        // Each section gets a cache file with a new random name in the temp folder.
		        var filename = string.Format("{0}\\{1}.cache", DirLocator.TempFolder, Guid.NewGuid());
                var cacher = this.Cachers[index] = new PageDataCacher(filename);

                foreach (var entry in entriesByOFID)
                {
                    var sha = entry.Hash;

                    //------------ сравнение хэшей при передаче на выход -----------
                    var section = RepoWriters.BaseRepoWriter.GetSectionByIndex(index);
                    int fragmentIdInServer;
                    //логи отправляем всегда - даже если там совпадут csum - это гарантировано.
                    if (HashesFromServer == null || section == BackupSectionType.LogAndMetadata || section ==  BackupSectionType.LogAndMetadataEnd)
                    {
                        fragmentIdInServer = -1;
                    }
                    else
                    {
                        fragmentIdInServer = HashesFromServer.GetFragmentID2(index, sha);
                    }

                    var currentRevFragmentID = entry.OriginalFragmentID;

                    if (fragmentIdInServer < 0)
                    {
                        // OriginalFragmentID is one-based, hence the minus one; a repeated ID
                        // within one section makes SortedDictionary.Add throw.
                        var fragmentMapValue = FragmentsMapOnClient.Data[index][currentRevFragmentID - 1];
                        FragmentsMapForServer[index].Add(currentRevFragmentID, fragmentMapValue);
                    }

                    //------------ конец сравнения хэшей -----------
                    int idFragOnServer = fragmentIdInServer < 0 ? 1 : -1;

                    // fragmentIdInServer is -1 for fragments to send; otherwise it is the server's
                    // own fragment ID.
                    cacher.AddRow(fragmentIdInServer, currentRevFragmentID, idFragOnServer, 0, sha);
                }
		    }
		}

        private static void swap(List<PageDataCachRow> list, int index1, int index2)
        {
            var swap = list[index1];
            list[index1] = list[index2];
            list[index2] = swap;
        }

        /// <summary>
        /// Deletes each cache file and clears its slot, so a second call, such as from Dispose
        /// after CreateRevisionMetadataForServer, does nothing more.
        /// </summary>
        private void DropPageDataCachers()
        {
            for (var i = 0; i < Cachers.Length; i++)
            {
                var cacher = Cachers[i];
                if (cacher != null)
                {
                    cacher.DeleteFile();
                    Cachers[i] = null;
                }
            }
        }

	    #region IDisposable Members

	    public void Dispose()
		{
            DropPageDataCachers();
            MemoryWorker.Dispose(ref _DbViewer);
		}

		#endregion

        private static class QuickSortingForCacher
        {
            public static void Sort(List<PageDataCachRow> arr, int first, int last)
            {
                int key = arr[(last - first) / 2 + first].OriginalFragmentIdNew;
                PageDataCachRow temp;
                int i = first, j = last;
                while (i <= j)
                {
                    while (arr[i].OriginalFragmentIdNew < key && i <= last) i++;
                    while (arr[j].OriginalFragmentIdNew > key && j >= first) j--;
                    if (i <= j)
                    {
                        temp = arr[i]; arr[i] = arr[j]; arr[j] = temp; i++; j--;
                    }
                }
                if (j > first) Sort(arr, first, j);
                if (i < last) Sort(arr, i, last);
            }        
        }
	}
}
