/*
 * Numbers the kinds of backup stream sections, with zero meaning unknown.
 */
namespace TalreRix.RepositoryBLL
{
	public enum BackupSectionType
	{
		Unknown = 0,
		Metadata = 1,
		Data = 2,
		FilestreamMetadata = 3,
		Filesream = 4,
		LogAndMetadata = 5,
		LogAndMetadataEnd = 6
	}
}
