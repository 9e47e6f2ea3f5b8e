/*
 * Describes one algorithm reported by a cryptographic provider: its CryptoAPI algorithm ID, its
 * names, its key length limits and its protocol flags. Create finds an algorithm by building the
 * provider, which enumerates its algorithms, and returns the first entry with a matching ID, or
 * null. The classification properties test masked bits of the ID.
 */
using System;

namespace TalreRix.SharedLocalBLL.Crypting {
	public class AlgorithmInfo {
        public readonly UInt32 AlgID;
		public readonly int DefaultKeyLength;
		public readonly int MinKeyLength;
		public readonly int MaxKeyLength;
		public readonly int ProtocolsFlags;
		public readonly string Name;
		public readonly string LongName;

		public AlgorithmInfo(UInt32 algID, string name, string longName, int defKeyLen, int minKeyLen, int maxKeyLen, int protocolFlags) {
			this.AlgID = algID;
			this.Name = name;
			this.LongName = longName;
			this.DefaultKeyLength = defKeyLen;
			this.MinKeyLength = minKeyLen;
			this.MaxKeyLength = maxKeyLen;
			this.ProtocolsFlags = protocolFlags;
        }
        /// <summary>
        /// A new provider is built on every call, so each lookup enumerates the provider's
        /// algorithms again.
        /// </summary>
        public static AlgorithmInfo Create(string provider, uint providerType, uint algID) {
            var p = new CryptoProvider(provider, providerType);
            foreach(var a in p.Algorithms) {
                if(a.AlgID == algID)
                    return a;
            }
            return null;
        }
        public override string ToString() {
            return LongName;
        }

        /// <summary>
        /// The type bits of the ID decide whether the algorithm is a block cipher, and the class
        /// bits decide between encryption and hashing, so an algorithm can pass both checks that
        /// GetCryptoAlgorithms applies.
        /// </summary>
        public bool IsBlockAlgorithm { get { return (AlgID & (uint)CryptStyle.ALGTYPE_MASK) == (uint)CryptStyle.ALGTYPE_BLOCK; } }
        public bool IsCryptoSymetricAlgorithm { get { return (AlgID & (uint)(CryptStyle.ALGCLASS_MASK)) == (uint)(CryptStyle.ALGCLASS_DATA_ENCRYPT); } } 
        public bool IsHashAlgorithm { get { return (AlgID & (uint)(CryptStyle.ALGCLASS_MASK)) == (uint)(CryptStyle.ALGCLASS_HASH); } }
	}
}
