/*
 * Returns a RepoReadingStream2 starting at a section index and startOFID.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.AgentBLL.Uploading
{
    public interface IFragmentReaderGetter
    {
        RepoReadingStream2 GetDataReader(int startSectionIndex, int startOFID);
    }
}
