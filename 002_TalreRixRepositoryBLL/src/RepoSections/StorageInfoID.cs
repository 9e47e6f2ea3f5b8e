using System.Collections.Generic;

namespace TalreRix.RepositoryBLL.RepoSections
{
	/// <summary>
	/// Ids are unique only inside each region: SectionSI reuses 19, the id of PrevRevFileName.
	/// </summary>
	public static class StorageInfoID
	{
		#region Storage Info Section
		public const byte CurrentVersion = 2;
		/// <summary>
		/// ElementsCount is 20, matching the field ids 1 to 20 in the section.
		/// </summary>
		public const byte ElementsCount = 20;
		//type string
		public const byte Common_Instance = 1;
		//type string
		public const byte Common_Database = 2;
		//type string
		public const byte Common_DBMSEdition = 3;
		//type string
		public const byte Common_DBMSVersion = 4;
		//type string
		public const byte Common_PassPhrase = 5;
		//type string
		public const byte Common_ComputerName = 6;
		//type string
		public const byte Common_OSVersion = 7;
		//type string
		public const byte Common_NetVersion = 8;
		//type int
		public const byte Common_ChainNodes = 9;
		//type string
		public const byte Crypto_CryptoProvider = 10;
		//type int
		public const byte Crypto_CryptoProviderType = 11;
		//type int
		public const byte Crypto_CryptoAlgorithmID = 12;
		//type int
		public const byte Crypto_HashAlgorithmID = 13;
		//type int
		public const byte Crypto_Padding = 14;
		//type int
		public const byte Crypto_CipherMode = 15;
		//type int
		public const byte Crypto_ModeBits = 16;
		//type int
		public const byte Crypto_RC2EffectiveKeyLength = 17;
		//type int
		public const byte Crypto_KeyGenMode = 18;
		//type string
		public const byte PrevRevFileName = 19;
		//type bool
		public const byte SingleRevisionInFile = 20;
		#endregion

		#region Rev List Table SubSection
		//type byte[16]
		public const byte SectionSI = 19;
		#endregion
	}
}
