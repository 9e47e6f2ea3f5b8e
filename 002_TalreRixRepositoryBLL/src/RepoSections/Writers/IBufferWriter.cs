/*
 * Adds StartWrite and EndWrite calls to the section writer contract.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	public interface IBufferWriter : ISectionWriter {
		void StartWrite();
		void EndWrite();
	}
}
