/*
 * Declares a section reader that returns the revision header metadata.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Readers {
	public interface IRevHeaderReader : ISectionReader {
		RevHeader ReadMetadata();
	}

}
