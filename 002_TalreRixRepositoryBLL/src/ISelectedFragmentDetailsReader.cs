/*
 * Fragment details reader that can also read a record chosen by SFID.
 */
namespace TalreRix.RepositoryBLL
{
	public interface ISelectedFragmentDetailsReader : IFragmentDetailsReader
	{
		bool Read(int SFID);
	}
}
