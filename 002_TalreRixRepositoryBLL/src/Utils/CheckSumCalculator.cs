/*
 * Keeps a running CRC in _Crc. The constructor or ResetChecksum starts it at all ones, and each
 * AddData call folds in more bytes through a 256-entry table that is built once per process.
 * GetResult inverts the register and returns it as eight bytes, least significant first. GetResult
 * does not change the state, so more data can follow, and each later result covers everything
 * since the last reset.
 */
namespace TalreRix.RepositoryBLL
{
	/// <summary>
	/// CRC-64 (ECMA-182 polynomial, reflected) over all data added since the last reset: the
	/// checksum of a whole backup (CheckSumAlgorithmType.CRC64).
	/// </summary>
	public class CheckSumCalculator : ICheckSumCalculator
	{
		public const int CHECK_SUM_SIZE = 8;

		private const ulong POLYNOMIAL = 0xC96C5795D7870F42;
		private static readonly ulong[] Table = CreateTable();
		private ulong _Crc;

		public CheckSumCalculator()
		{
			ResetChecksum();
		}

		private static ulong[] CreateTable()
		{
			ulong[] table = new ulong[256];
			for (int i = 0; i < 256; i++)
			{
				ulong crc = (ulong)i;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ POLYNOMIAL : crc >> 1;
				table[i] = crc;
			}
			return table;
		}

		public void AddData(byte[] data, int offset, int length)
		{
			ulong crc = _Crc;
			// Bytes are taken from offset through offset+length-1, so a zero length leaves the CRC
			// unchanged.
			for (int i = offset; i < offset + length; i++)
				crc = Table[(byte)(crc ^ data[i])] ^ (crc >> 8);
			_Crc = crc;
		}

		public byte[] GetResult()
		{
			ulong crc = _Crc ^ ulong.MaxValue;
			byte[] result = new byte[CHECK_SUM_SIZE];
			for (int i = 0; i < CHECK_SUM_SIZE; i++)
				result[i] = (byte)(crc >> (8 * i));
			return result;
		}

		public void ResetChecksum()
		{
			_Crc = ulong.MaxValue;
		}
	}

	public static class CheckSumCalculatorFactory
	{
		public static ICheckSumCalculator GetCalculator()
		{
			return new CheckSumCalculator();
		}
	}
}
