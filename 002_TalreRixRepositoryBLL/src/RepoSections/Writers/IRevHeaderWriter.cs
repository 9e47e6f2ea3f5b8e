/*
 * Declares a buffered writer that writes one revision header.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	public interface IRevHeaderWriter : IBufferWriter {
		void WriteHeader(RevHeader header);
	}
}
