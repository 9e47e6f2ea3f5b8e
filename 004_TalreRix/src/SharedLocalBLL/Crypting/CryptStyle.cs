namespace TalreRix.SharedLocalBLL.Crypting
{
    /// <summary>
    /// Classes and types of algorithm identifiers (ALG_ID bits, wincrypt.h).
    /// </summary>
    public enum CryptStyle : uint
    {
        ALGCLASS_MASK = 0xE000,
        ALGCLASS_DATA_ENCRYPT = 0x6000,
        ALGCLASS_HASH = 0x8000,
        ALGTYPE_MASK = 0x0E00,
        ALGTYPE_BLOCK = 0x0600
    }

    /// <summary>
    /// Cryptographic provider types (PROV_*, wincrypt.h).
    /// </summary>
    public static class PROV
    {
        public const uint RSA_FULL = 1;
        public const uint RSA_SIG = 2;
        public const uint RSA_SCHANNEL = 12;
        public const uint DH_SCHANNEL = 18;
    }
}
