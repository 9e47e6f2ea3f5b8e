/*
 * Hands out readers over a revision's stored fragments. The error manager, revision ID, storage
 * path and fragments map are fixed at construction, and each GetDataReader call builds a new
 * RepoReadingStream2 over them, starting at the given section index and OFID.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.AgentBLL.Uploading
{
    public interface IFragmentReaderGetter
    {
        RepoReadingStream2 GetDataReader(int startSectionIndex, int startOFID);
    }

    public class FragmentReaderGetter: IFragmentReaderGetter
    {
        private int RevisionID;

        readonly string StoragePath;

        FragmentsMap Map;

        IErrorManager _ErrorManager;

        public FragmentReaderGetter(IErrorManager errorManager, int revisionID, string storagePath, FragmentsMap map)
        {
            _ErrorManager = errorManager;
            RevisionID = revisionID;
            StoragePath = storagePath;
            Map = map;
        }

        public RepoReadingStream2 GetDataReader(int startSectionIndex, int startOFID)
        {
            // Every reader built here shares the one map instance given to the constructor.
            return new RepoReadingStream2(_ErrorManager, StoragePath, RevisionID, false, Map, startSectionIndex, startOFID);
        }
    }

}
