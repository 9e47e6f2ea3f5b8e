using System;
using System.Runtime.InteropServices;
using System.Text;
using TalreRix.RepositoryBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Crypting
{
    /// <summary>
    /// The functions and constants of the Windows CryptoAPI (advapi32.dll) that CryptoKey,
    /// CryptoManager and CryptoProvider call. Every failed call is turned into a
    /// CryptoAPIException by Failed, which carries the Win32 error code (e.g. 0x80090005 for bad
    /// data, i.e. a wrong passphrase).
    /// </summary>
    public static class CryptoAPI
    {
        private const string ADVAPI32 = "advapi32.dll";

        #region constants

        public const uint PROV_RSA_AES = 24;

        public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        public const uint CRYPT_FIRST = 1;

        public const uint CALG_RC2 = 0x00006602;

        public const uint KP_IV = 1;
        public const uint KP_PADDING = 3;
        public const uint KP_MODE = 4;
        public const uint KP_MODE_BITS = 5;
        public const uint KP_BLOCKLEN = 8;
        public const uint KP_EFFECTIVE_KEYLEN = 19;

        public const uint CRYPT_MODE_OFB = 3;
        public const uint CRYPT_MODE_CFB = 4;

        public const uint ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// dwParam values of CryptGetProvParam.
        /// </summary>
        public enum ProvenumParam : uint
        {
            PP_ENUMALGS = 1,
            PP_ENUMALGS_EX = 22
        }

        #endregion

        #region PROV_ENUMALGS_EX

        /// <summary>
        /// One algorithm as returned by CryptGetProvParam(PP_ENUMALGS_EX).
        /// </summary>
        public struct PROV_ENUMALGS_EX
        {
            public uint aiAlgid;
            public int dwDefaultLen;
            public int dwMinLen;
            public int dwMaxLen;
            public int dwProtocols;
            public string szName;
            public string szLongName;
        }

        /// <summary>
        /// Reads the native layout: ALG_ID, four DWORD lengths/flags, DWORD name length, CHAR[20]
        /// name, DWORD long name length, CHAR[40] long name.
        /// </summary>
        public static PROV_ENUMALGS_EX BytesToStruct_PROV_ENUMALGS_EX(byte[] data)
        {
            PROV_ENUMALGS_EX result = new PROV_ENUMALGS_EX();
            result.aiAlgid = BitConverter.ToUInt32(data, 0);
            result.dwDefaultLen = BitConverter.ToInt32(data, 4);
            result.dwMinLen = BitConverter.ToInt32(data, 8);
            result.dwMaxLen = BitConverter.ToInt32(data, 12);
            result.dwProtocols = BitConverter.ToInt32(data, 16);
            int nameLen = BitConverter.ToInt32(data, 20);
            result.szName = ReadAnsiString(data, 24, Math.Min(nameLen, 20));
            int longNameLen = BitConverter.ToInt32(data, 44);
            result.szLongName = ReadAnsiString(data, 48, Math.Min(longNameLen, 40));
            return result;
        }

        /// <summary>
        /// The stored lengths count the terminating zero, so the string stops at the first zero.
        /// </summary>
        private static string ReadAnsiString(byte[] data, int offset, int maxLength)
        {
            int length = 0;
            while (length < maxLength && data[offset + length] != 0)
                length++;
            return Encoding.Default.GetString(data, offset, length);
        }

        #endregion

        #region advapi32

        [DllImport(ADVAPI32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CryptAcquireContextW")]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport(ADVAPI32, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CryptEnumProvidersW")]
        public static extern bool CryptEnumProviders(uint dwIndex, IntPtr pdwReserved, uint dwFlags, ref uint pdwProvType, StringBuilder pszProvName, ref uint pcbProvName);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, ProvenumParam dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptCreateHash(IntPtr hProv, uint algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptDeriveKey(IntPtr hProv, uint algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptGetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptSetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, uint dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptEncrypt(IntPtr hKey, IntPtr hHash, bool final, uint dwFlags, byte[] pbData, ref uint pdwDataLen, uint dwBufLen);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, bool final, uint dwFlags, byte[] pbData, ref uint pdwDataLen);

        #endregion

        /// <summary>
        /// The error code of the last failed call above.
        /// </summary>
        public static uint GetLastError()
        {
            return (uint)Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// Throws the error of the last failed call, naming the function that failed.
        /// </summary>
        public static void Failed(string function)
        {
            uint errorCode = GetLastError();
            throw new CryptoAPIException(string.Format("{0} failed with error 0x{1:X8}.", function, errorCode), errorCode);
        }
    }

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
