/*
 * Saves data blocks with a hash and tracks block IDs and fragment length.
 */
namespace TalreRix.RepositoryBLL
{
	public interface IFileStorage
	{
		int NextBlockID { get; set; }
		void SaveData(byte[] data, int length, byte[] hash);
		int FragmentStartBlockID { get; }
		long FragmentLength { get; }
	}
}
