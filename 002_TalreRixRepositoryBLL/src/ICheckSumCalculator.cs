/*
 * Contract for feeding byte ranges to a checksum, reading the result and resetting.
 */
namespace TalreRix.RepositoryBLL
{
	public interface ICheckSumCalculator
	{
		void AddData(byte[] data, int offset, int length);
		byte[] GetResult();
		void ResetChecksum();
	}
}
