/*
 * Reads a repository storage file through a single BinaryReader and answers questions about its
 * revisions: the revision list, revision headers, client hash lists, chains, fragment tables and
 * fragment maps. Every section reader comes from StorageFactory, which picks the reader for the
 * file's storage format, and all readers work on _Reader. Most lookups find a revision by reading
 * the whole revision list again through GetRevisions. They then read that revision's header to get
 * the bounds of the section wanted. DbViewerDebugger dumps those sections to log files, and the
 * small classes at the end carry combined results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL
{
    /// <summary>
    /// Класс, открывающий базу /извлекающий информацию
    /// </summary>
    public class DbViewer : IDbViewer, IDisposable
    {
        /// <summary>
        /// Размер информационной секции хранилища
        /// </summary>
        private const Int64 INFO_SECTION_SIZE = 8192;

        private readonly IErrorManager _ErrorManager;

        public readonly String FileName;
        private BinaryReader _Reader;
        private IStorageFormatFactory StorageFactory;

        /// <summary>
        /// Opens the file through StreamCreator; the viewer owns the resulting reader and closes it
        /// in Dispose.
        /// </summary>
        public DbViewer(String path, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            FileName = path;
            FileStream stream = StreamCreator.GetReadStream(path);
            _Reader = new BinaryReader(stream);
            StorageFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);
        }

        /// <summary>
        /// Dispose closes this externally supplied reader too.
        /// </summary>
        public DbViewer(BinaryReader reader, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            _Reader = reader;
            StorageFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);
        }

        /// <summary>
        /// Returns the same reader that every section reader created here works on.
        /// </summary>
        public BinaryReader GetBaseBinaryReader() { return _Reader; }

        public List<Revision> GetRevisions()
        {
            IRevListReader revListReader = StorageFactory.CreateRevListReader(_Reader);
            // Only the version 2 reader is given the section size and a zero offset; other readers
            // start reading without Initialize here.
            if (revListReader is RevListReader2)
            {
                //При версии хранилища 2 контрольная секция имеет фиксированный размер, окончание ревизий
                //заполняется пустотой. Определения состоялось ранее
                revListReader.Initialize(INFO_SECTION_SIZE, 0);
            }

            List<Revision> result = revListReader.ReadAll();

            return result;
        }

        /// <summary>
        /// Возвращать Revision по GUID
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public Revision GetRevision(Guid guid)
        {
            // Linear search over a freshly read list; returns the first revision with this GUID,
            // or null when none matches.
            Revision result = null;

            var revs = GetRevisions();
            foreach (Revision revision in revs)
            {
                if (revision.GUID == guid)
                {
                    result = revision;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращать Revision по ID
        /// </summary>
        /// <param name="revisionId">ID ревизии</param>
        /// <returns></returns>
        public Revision GetRevision(Int32 revisionId)
        {
            // Returns null when no revision has this ID.
            Revision result = null;

            List<Revision> revs = this.GetRevisions();
            foreach (Revision revision in revs)
            {
                if (revisionId == revision.ID)
                {
                    result = revision;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает ревизии до revisionId включительно.Используется в DbRestorer
        /// </summary>
        /// <param name="revisionId"></param>
        /// <returns></returns>
        private List<Revision> ReadRevListTo(Int32 revisionId)
        {
            // Unlike GetRevisions, this always initializes the reader, whatever storage version it
            // handles.
            IRevListReader revListReader = StorageFactory.CreateRevListReader(_Reader);
            revListReader.Initialize(INFO_SECTION_SIZE, 0);
            List<Revision> list = revListReader.ReadTo(revisionId);
            return list;
        }

        public StorageInfo GetFileHeader()
        {
            IStorageInfoReader sectionReader = StorageFactory.CreateStorageInfoReader(_Reader);
            StorageInfo result = sectionReader.ReadInfo();
            return result;
        }

        /// <summary>
        /// Возвращает только метаинформацию ревизии
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public RevHeader GetRevisionInfo(Guid guid)
        {
            // Null when the GUID is not in the revision list; otherwise the header is read from
            // that revision's offset.
            RevHeader result = null;

            List<Revision> revs = this.GetRevisions();
            foreach (Revision revision in revs)
            {
                if (revision.GUID == guid)
                {
                    IRevHeaderReader revHeaderReader = StorageFactory.CreateRevHeaderReader(_Reader);
                    revHeaderReader.Initialize(revision.Offset, INFO_SECTION_SIZE);
                    result = revHeaderReader.ReadMetadata();
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Возвращает только метаинформацию ревизии на основе смещения
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public RevHeader GetRevisionInfo(Int64 offset)
        {
            RevHeader result = null;

            // The offset is used as given, without checking that a revision starts there.
            IRevHeaderReader revHeaderReader = this.StorageFactory.CreateRevHeaderReader(_Reader);
            revHeaderReader.Initialize(offset, INFO_SECTION_SIZE);
            result = revHeaderReader.ReadMetadata();

            return result;
        }

        /// <summary>
        /// Возвращает последнюю успешно сохранённую ревизию.
        /// Ищется последняя ревизия, не являющаяся частичной; если таких нет, возвращается null.
        /// </summary>
        /// <returns></returns>
        public Revision FindLastRevisionWithHashList(bool onlyForCommitedRevs)
        {
            //определять плотность по контрольной сумме неправильно,
            //может быть любое количество плотных записей на любом насте потока,
            //в том числе и на конце

            Revision result = null;

            {
                List<Revision> revs = this.GetRevisions();
                if (revs == null || revs.Count == 0)
                {
                    result = null;
                }
                else
                {
                    // Walks from newest to oldest. Example: with revisions A (non-Stream), B
                    // (Stream) and an uncommitted C, and onlyForCommitedRevs true, C is skipped, B
                    // is Stream and A is returned.
                    for (int i = revs.Count -1;i >=0; i--)
                    {
                        if (onlyForCommitedRevs && !revs[i].IsCommited)
                        {
                            continue;
                        }

                        // Each step calls GetRevisionInfo by GUID, which reads the revision list
                        // again before reading the header.
                        RevHeader header = this.GetRevisionInfo(revs[i].GUID);
                        if (header.RevStorageType != RevStorageType.Stream)
                        {
                            result = revs[i];
                            break;
                        }
                    }              
                }
            }

            return result;
        }

        public HashSetKeeper GetClientHashes(int revisionId)
        {
            Revision revision = this.GetRevision(revisionId);

            if (revision == null)
            {
                throw new Exception(String.Format("Revision {0} was not found.", revisionId));
            }

            IRevHeaderReader revHeaderReader = StorageFactory.CreateRevHeaderReader(this._Reader);
            revHeaderReader.Initialize(revision.Offset, INFO_SECTION_SIZE);
            RevHeader revHeader = revHeaderReader.ReadMetadata();

            // A header with an empty hash list yields null rather than an empty keeper.
            if (revHeader.HashListBounds.Length == 0)
            {
                return null;
            }

            Int64 offset = revHeader.HashListBounds.Start;
            IHashListReader hashListReader = StorageFactory.CreateHashListReader(_Reader);
            hashListReader.Initialize(offset, INFO_SECTION_SIZE);

            HashSetKeeper hashListKeeper = hashListReader.ReadHashes();

            return hashListKeeper;
        }

        public HashListAndFragmentTableBounds Get_Hashlist_and_Fragment_Table_Bounds(int revisionId)
        {
            Revision revision = this.GetRevision(revisionId);

            if (revision == null)
            {
                throw new Exception(String.Format("Revision {0} was not found.", revisionId));
            }

            IRevHeaderReader revHeaderReader = StorageFactory.CreateRevHeaderReader(this._Reader);
            revHeaderReader.Initialize(revision.Offset, INFO_SECTION_SIZE);
            RevHeader revHeader = revHeaderReader.ReadMetadata();

            // Unlike GetClientHashes, the hash list is read without checking its length.
            Int64 offset = revHeader.HashListBounds.Start;
            IHashListReader hashListReader = StorageFactory.CreateHashListReader(_Reader);
            hashListReader.Initialize(offset, INFO_SECTION_SIZE);

            HashSetKeeper hashListKeeper = hashListReader.ReadHashes();

            IAdvancedChainReader chainReader = StorageFactory.CreateChainReader(_Reader);
            chainReader.Initialize(revHeader.ChainTableBounds);
            // Only the first chain is read; its RevisionID becomes RevisionId of the result.
            Chain chain = chainReader.ReadNextChain();

            IFragmentsReader fragmentReader = StorageFactory.CreateFragmentReader(_Reader);

            FragmentTableInfo fragmentTableInfo = fragmentReader.ReadSectionInfo(revHeader.FragmentTableBounds);
            // LastSFID is taken from EndSFID of the fragment table's section info.
            return new HashListAndFragmentTableBounds()
            {
                HashList = hashListKeeper,
                RevisionId = chain.RevisionID,
                LastSFID = fragmentTableInfo.EndSFID
            };
        }

        public FragmentsMap GetFragmentsMap(Int32 revisionId)
        {
            Revision revision = this.GetRevision(revisionId);
            // Null both for an unknown revision and for a header with no fragment map.
            if (revision == null) return null;

            IRevHeaderReader revHeaderReader = StorageFactory.CreateRevHeaderReader(_Reader);
            revHeaderReader.Initialize(revision.Offset, INFO_SECTION_SIZE);
            RevHeader revHeader = revHeaderReader.ReadMetadata();

            if (revHeader.FragmentMapBounds.Length == 0) //карты фрагментов нет
            {
                return null;
            }

            IFragmentsMapReader fragmentsMapReader = StorageFactory.CreateFragmentsMapReader(_Reader);
            fragmentsMapReader.Initialize(revHeader.FragmentMapBounds.Start, revHeader.FragmentMapBounds.Length);

            FragmentsMap fragmentsMap = fragmentsMapReader.Read();

            return fragmentsMap;
        }

        public void Dispose()
        {
            // Setting _Reader to null makes a second Dispose do nothing.
            if (_Reader != null)
            {
                _Reader.Close();
                //контрольная секция закрыта, признаменатель необходимости повторного открытия
                _Reader = null;
            }
        }

        public List<RevisionForRestore> GetRevisionsForRestore(String filename, Int32 revisionId, Boolean allFragmentedRevIsRequired, Boolean throwException)
        {
          List<RevisionForRestore> revHeaders = new List<RevisionForRestore>();
          var storageInfo = GetFileHeader();
          // The resolver fills revHeaders, the same list this method returns.
          var resolver = new RevListForRestoreResolver(_ErrorManager, this, revHeaders, allFragmentedRevIsRequired);

          Revision end = GetRevision(revisionId);
          String error = resolver.Resolve(end.GUID);
          // When throwException is false no exception is raised, and whatever revHeaders holds is
          // returned.
          if (!String.IsNullOrEmpty(error))
          {
            if (throwException)
            {
              throw new TalreRix.RepositoryBLL.Utils.KnownException(error);
            }
          }

          return revHeaders;
        }

      public Int32 GetRevCount() { return this.GetRevisions().Count; }

      public ChainsAndFragmentTableInfoEx GetChainsAndFragmentTableInfoEx(Guid revisionId, Boolean needReadFragmentTableInfo, Boolean needReadChains)
      {
        List<Viewer_and_Revision> results = new List<Viewer_and_Revision>();
        // The collector fills results with viewer-and-revision pairs; any error it reports is
        // always thrown, whatever the flags.
        DbViewerCollector odbm = new DbViewerCollector(_ErrorManager, this, results);
        String error = odbm.Resolve(revisionId);
        if (!String.IsNullOrEmpty(error))
        {
          throw new TalreRix.RepositoryBLL.Utils.KnownException(error);
        }

        IFragmentsReader fragmentReader = null;
        List<FragmentTableInfoEx> fragmentTableInfos = null;

        IAdvancedChainReader chainReader = null;
        List<Chain> chains = null;

        foreach (Viewer_and_Revision vr in results)
        {
          // Each pair is read through its own viewer's header and reader, while the section
          // readers still come from this viewer's StorageFactory.
          var header = vr.Viewer.GetRevisionInfo(vr.Revision.Offset);

          chainReader = StorageFactory.CreateChainReader(vr.Viewer._Reader);

          Int32 eRevId;
          // With needReadChains, all chains of every revision are collected and the first one
          // gives eRevId; otherwise only the first chain is read.
          if (needReadChains)
          {
            if (chains == null) chains = new List<Chain>();
            var localChains = chainReader.ReadAll(header.ChainTableBounds);
            chains.AddRange(localChains);
            eRevId = localChains[0].RevisionID;
          }
          else
          {
            chainReader.Initialize(header.ChainTableBounds);
            var chain = chainReader.ReadNextChain();
            eRevId = chain.RevisionID;
          }

          // Each entry keeps the reader of the viewer it came from and the revision ID of that
          // revision's first chain.
          if (needReadFragmentTableInfo)
          {
            fragmentReader = StorageFactory.CreateFragmentReader(vr.Viewer._Reader);
            if (fragmentTableInfos == null) fragmentTableInfos = new List<FragmentTableInfoEx>();

            {
              FragmentTableInfo fragmentInfo = fragmentReader.ReadSectionInfo(header.FragmentTableBounds);
              FragmentTableInfoEx fragmentInfoEx = new FragmentTableInfoEx(vr.Viewer._Reader, eRevId, fragmentInfo);
              fragmentTableInfos.Add(fragmentInfoEx);
            }
          }
        }

        // A list stays null when its flag was false.
        return new ChainsAndFragmentTableInfoEx
        (
        chains,
        fragmentTableInfos
        );
      }



  }


    /// <summary>
    /// Debugging helper that copies the raw metadata sections of each revision into separate files
    /// in the log folder.
    /// </summary>
    public class DbViewerDebugger
    {
        private readonly IErrorManager _ErrorManager;

        public DbViewerDebugger(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Отладочный метод, сохраняет разделы, цепочки и хэш-лист ревизии в логах
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="revisionId"></param>
        public void SaveRevisionsMetadata(String filename, Int32 revisionId)
        {
            using (DbViewer dbViewer = new DbViewer(filename, this._ErrorManager))
            {
              // Every revision in the file is dumped, each under the RevisionId from its own
              // header.
              List<Revision> revs = dbViewer.GetRevisions();

              foreach (Revision rev in revs)
              {
                RevHeader revHeader = dbViewer.GetRevisionInfo(rev.Offset);

                // The header is copied as a fixed 65536 bytes starting at the revision offset.
                SaveMetadata(filename, revHeader.RevisionId, "revHeader", new SectionBounds(rev.Offset, 65536));
                SaveMetadata(filename, revHeader.RevisionId, "fragments", revHeader.FragmentTableBounds);
                SaveMetadata(filename, revHeader.RevisionId, "fragmentMap", revHeader.FragmentMapBounds);
                SaveMetadata(filename, revHeader.RevisionId, "chains", revHeader.ChainTableBounds);
                SaveMetadata(filename, revHeader.RevisionId, "hashlist", revHeader.HashListBounds);
              }
            }
        }

        /// <summary>
        /// Сохраняет содержимое секции исходного файла в отдельный файл в папке логов.
        /// Ошибки передаются менеджеру ошибок
        /// </summary>
        private void SaveMetadata(string sourceFile, Guid revisionGuid, string metadataName, SectionBounds bounds)
        {
            try
            {
                // File names join the revision GUID and the section name, for example
                // "{guid}-chains.log".
                string path = Path.Combine(AppInfo.AppLogFolder, String.Format("{0}-{1}.log", revisionGuid, metadataName));
                using (BinaryReader br = StreamCreator.GetBinaryReader(sourceFile))
                {
                    // A negative length is clamped to 0, which produces an empty file.
                    if (bounds.Length < 0) bounds.Length = 0;
                    
                    using (BinaryWriter bw = StreamCreator.GetBinaryWriter(path))
                    {
                      br.BaseStream.Position = bounds.Start;
                      // Convert.ToInt32 throws for lengths above Int32.MaxValue, and ReadBytes
                      // returns fewer bytes near the end of the file; the exception is caught
                      // below.
                      byte[] data = br.ReadBytes(Convert.ToInt32(bounds.Length));
                      bw.Write(data);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures go to the error manager, so one bad section does not stop the remaining
                // sections from being dumped.
                _ErrorManager.AddError(e);
            }
        }
    }

    /// <summary>
    /// Pairs a chain list with a list of fragment table infos.
    /// </summary>
    public class ChainsAndFragmentTableInfo
    {
        public readonly List<Chain> Chains;
        public readonly List<FragmentTableInfo> FragmentTableInfos;

        public ChainsAndFragmentTableInfo(List<Chain> chains,List<FragmentTableInfo> fragmentTableInfos)
        {
            this.Chains = chains;
            this.FragmentTableInfos = fragmentTableInfos;
        }
    }

    /// <summary>
    /// Result of GetChainsAndFragmentTableInfoEx; either list may be null when it was not
    /// requested.
    /// </summary>
    public class ChainsAndFragmentTableInfoEx
    {
      public readonly List<Chain> Chains;
      public readonly List<FragmentTableInfoEx> FragmentTableInfos;

      public ChainsAndFragmentTableInfoEx(List<Chain> chains, List<FragmentTableInfoEx> fragmentTableInfos)
      {
        this.Chains = chains;
        this.FragmentTableInfos = fragmentTableInfos;
      }
    }

    /// <summary>
    /// A revision together with the viewer whose reader holds its data, as collected for
    /// GetChainsAndFragmentTableInfoEx.
    /// </summary>
    public class Viewer_and_Revision
    {
      public DbViewer Viewer;
      public Revision Revision;
    }

    /// <summary>
    /// Groups a file name with its storage header, a revision and that revision's header.
    /// </summary>
    public class File_and_RevHeader
    {
      public string FileName;
      public StorageInfo FileHeader;
      public Revision Revision ;
      public RevHeader RevisionHeader;
    }
}
