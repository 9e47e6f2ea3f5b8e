/*
 * Stream contract that yields fragments one FragmentData at a time through ReadFragment.
 */
namespace TalreRix.RepositoryBLL
{
	public interface IReadableStream : IBaseStream
	{
		FragmentData ReadFragment();
	}
}
