/*
 * Exposes the name of the file being processed as a read-only value.
 */
namespace TalreRix.RepositoryBLL.Services {
	public interface IFileNameInformer {
		string ProcessedFileName { get; }
	}
}
