using System;

namespace TalreRix.RepositoryBLL
{
	/// <summary>
	/// Негласное правило - значения имеют представление 0x00x01x02x04 
	/// например - при увелечении использованное цифры = 4
	/// </summary>
	[Flags()]
	public enum ChainNode : byte
	{
		None = 0,
		Compress = 1,
		Encrypt = 2,
		Save = 4,
		/// <summary>
		/// All is 7, covering the three bits. A new member needs bit 8 and is not in All unless
		/// added there.
		/// </summary>
		All = 1 + 2 + 4
	}
}
