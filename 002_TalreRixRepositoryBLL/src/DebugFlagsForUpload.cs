/*
 * Upload debug modes: whole file, whole revision, revision metadata, or logs.
 */
namespace TalreRix.RepositoryBLL
{
	public enum DebugFlagsForUpload
	{
		Unknown = 0,
		UploadWholeFile,
		UploadWholeRevision,
		UploadRevisionMetadata,
		UploadLogs
	}
}
