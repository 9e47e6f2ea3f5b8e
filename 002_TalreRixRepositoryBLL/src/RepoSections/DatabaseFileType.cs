/*
 * Kinds of database files, with -1 for unknown and Data as zero.
 */
namespace TalreRix.RepositoryBLL.RepoSections
{
	public enum DatabaseFileType
	{
		Unknown = -1,
		Data = 0,
		Log = 1,
		FileStream = 2,
		FullText = 4
	}
}
