/*
 * Declares a section reader that returns the repository's storage info.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Readers {
	public interface IStorageInfoReader : ISectionReader {
		StorageInfo ReadInfo();
	}
}
