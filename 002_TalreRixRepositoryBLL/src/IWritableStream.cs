/*
 * Stream contract that accepts fragments as FragmentData through WriteFragment.
 */
namespace TalreRix.RepositoryBLL
{
	public interface IWritableStream : IBaseStream
	{
		void WriteFragment(FragmentData dataSet);
	}
}
