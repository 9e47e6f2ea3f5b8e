/*
 * Declares a section writer that takes byte ranges and has a closing EndWrite call.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	public interface ITransLogWriter : ISectionWriter {
		void Write(byte[] data, int offset, int length);
		void EndWrite();
	}
}
