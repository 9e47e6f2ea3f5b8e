/*
 * Chooses whether storage auto-growth is measured in percents or in bytes.
 */
namespace TalreRix.RepositoryBLL.IO
{
	public enum AutoGrowthType
	{
		ByPercents = 0,
		ByBytes = 1
	}
}
