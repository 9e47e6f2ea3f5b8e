/*
 * Checksum algorithm codes; CRC64, value 1, is the only one defined.
 */
namespace TalreRix.RepositoryBLL.RepoSections
{
	public enum CheckSumAlgorithmType
	{
		CRC64 = 1
	}
}
