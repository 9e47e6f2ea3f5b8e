/*
 * Declares a buffered storage info writer that also supplies transfer checksums.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	public interface IStorageInfoWriter : IBufferWriter, ITransferDatabaseInfo {
		void WriteServerInfo();
	}
}
