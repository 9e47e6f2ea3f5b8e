namespace TalreRix.RepositoryBLL
{
	/// <summary>
	/// CRC-32 (IEEE 802.3 polynomial, reflected) over all data added since the last reset; the
	/// result is the 4 bytes of the value, low byte first.
	/// </summary>
	public class Crc32Calculator
	{
		private const uint POLYNOMIAL = 0xEDB88320;
		private static readonly uint[] Table = CreateTable();
		private uint _Crc;

		public Crc32Calculator()
		{
			ResetChecksum();
		}

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint crc = i;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ POLYNOMIAL : crc >> 1;
				table[i] = crc;
			}
			return table;
		}

		public void ResetChecksum()
		{
			_Crc = uint.MaxValue;
		}

		public void AddData(byte[] data)
		{
			uint crc = _Crc;
			for (int i = 0; i < data.Length; i++)
				crc = Table[(byte)(crc ^ data[i])] ^ (crc >> 8);
			_Crc = crc;
		}

		public byte[] GetResult()
		{
			uint crc = _Crc ^ uint.MaxValue;
			return new byte[] { (byte)crc, (byte)(crc >> 8), (byte)(crc >> 16), (byte)(crc >> 24) };
		}
	}
}
