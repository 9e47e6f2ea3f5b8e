// Stands in for the Windows CryptoAPI (advapi32.dll: CryptAcquireContext, CryptCreateHash,
// CryptDeriveKey, CryptEncrypt, CryptDecrypt, ...) and the product's P/Invoke wrapper class over it,
// which Linux lacks. The work is done in managed code over System.Security.Cryptography with the
// semantics the callers rely on: handles are values in a handle table; the provider is the
// "Microsoft Enhanced RSA and AES Cryptographic Provider" (PROV_RSA_AES, opened with
// CRYPT_VERIFYCONTEXT) with the algorithms below; a key is derived from a hash the way
// CryptDeriveKey documents it; a session key starts in CBC mode with PKCS#5 padding and an IV of
// zeros; CryptEncrypt/CryptDecrypt work in place, keep the chaining value between calls, add or
// check and strip the padding on the final call and then reset the chaining value to the IV;
// a failed call sets the error that GetLastError returns on this thread.
// Algorithms: AES-128/192/256 (CBC, ECB), MD5, SHA-1, SHA-256.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace TalreRix.RepositoryBLL.Crypting
{
    public static class CryptoAPI
    {
        #region Constants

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

        public enum ProvenumParam : uint
        {
            PP_ENUMALGS_EX = 22
        }

        private const uint CALG_MD5 = 0x00008003;
        private const uint CALG_SHA1 = 0x00008004;
        private const uint CALG_SHA_256 = 0x0000800C;
        private const uint CALG_AES_128 = 0x0000660E;
        private const uint CALG_AES_192 = 0x0000660F;
        private const uint CALG_AES_256 = 0x00006610;

        private const uint CRYPT_MODE_CBC = 1;
        private const uint CRYPT_MODE_ECB = 2;
        private const uint PKCS5_PADDING = 1;

        private const uint ERROR_INVALID_PARAMETER = 87;
        private const uint ERROR_MORE_DATA = 234;
        private const uint NTE_BAD_UID = 0x80090001;
        private const uint NTE_BAD_HASH = 0x80090002;
        private const uint NTE_BAD_KEY = 0x80090003;
        private const uint NTE_BAD_DATA = 0x80090005;
        private const uint NTE_BAD_ALGID = 0x80090008;
        private const uint NTE_BAD_FLAGS = 0x80090009;
        private const uint NTE_BAD_TYPE = 0x8009000A;
        private const uint NTE_BAD_HASH_STATE = 0x8009000C;
        private const uint NTE_BAD_KEYSET = 0x80090016;
        private const uint NTE_PROV_TYPE_NOT_DEF = 0x80090017;
        private const uint NTE_KEYSET_NOT_DEF = 0x80090019;
        private const uint NTE_PROV_TYPE_NO_MATCH = 0x8009001B;

        private const string MS_ENH_RSA_AES_PROV = "Microsoft Enhanced RSA and AES Cryptographic Provider";
        // The name the provider had on Windows XP; later Windows versions still open the provider by it.
        private const string MS_ENH_RSA_AES_PROV_XP = "Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)";

        // Размер PROV_ENUMALGS_EX: ALG_ID, 4 DWORD, DWORD + CHAR[20], DWORD + CHAR[40]
        private const int PROV_ENUMALGS_EX_SIZE = 88;
        private const int NAME_SIZE = 20;
        private const int LONG_NAME_SIZE = 40;

        #endregion

        #region PROV_ENUMALGS_EX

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

        public static PROV_ENUMALGS_EX BytesToStruct_PROV_ENUMALGS_EX(byte[] data)
        {
            PROV_ENUMALGS_EX result = new PROV_ENUMALGS_EX();
            result.aiAlgid = BitConverter.ToUInt32(data, 0);
            result.dwDefaultLen = BitConverter.ToInt32(data, 4);
            result.dwMinLen = BitConverter.ToInt32(data, 8);
            result.dwMaxLen = BitConverter.ToInt32(data, 12);
            result.dwProtocols = BitConverter.ToInt32(data, 16);
            result.szName = ReadAnsiString(data, 24, NAME_SIZE);
            result.szLongName = ReadAnsiString(data, 24 + NAME_SIZE + 4, LONG_NAME_SIZE);
            return result;
        }

        private static string ReadAnsiString(byte[] data, int offset, int size)
        {
            int length = 0;
            while (length < size && data[offset + length] != 0)
                length++;
            return Encoding.ASCII.GetString(data, offset, length);
        }

        private static void WriteAnsiString(byte[] data, int offset, int size, string value)
        {
            Array.Clear(data, offset, size);
            Encoding.ASCII.GetBytes(value, 0, value.Length, data, offset);
        }

        #endregion

        #region Algorithms and providers

        private class AlgorithmDescription
        {
            public readonly uint AlgId;
            public readonly int Bits;
            public readonly string Name;
            public readonly string LongName;

            public AlgorithmDescription(uint algId, int bits, string name, string longName)
            {
                AlgId = algId;
                Bits = bits;
                Name = name;
                LongName = longName;
            }
        }

        /// <summary>
        /// The real provider supports more algorithms than this table, among them RC2, RC4, DES,
        /// 3DES, SHA-384, SHA-512, HMAC and RSA. This stub knows only these six. So enumeration
        /// through CryptGetProvParam ends sooner than on Windows, and other algorithm ids fail with
        /// NTE_BAD_ALGID.
        /// </summary>
        private static readonly AlgorithmDescription[] AesProviderAlgorithms = new AlgorithmDescription[]
        {
            new AlgorithmDescription(CALG_AES_128, 128, "AES 128", "Advanced Encryption Standard (AES)"),
            new AlgorithmDescription(CALG_AES_192, 192, "AES 192", "Advanced Encryption Standard (AES)"),
            new AlgorithmDescription(CALG_AES_256, 256, "AES 256", "Advanced Encryption Standard (AES)"),
            new AlgorithmDescription(CALG_MD5, 128, "MD5", "Message Digest 5 (MD5)"),
            new AlgorithmDescription(CALG_SHA1, 160, "SHA-1", "Secure Hash Algorithm (SHA-1)"),
            new AlgorithmDescription(CALG_SHA_256, 256, "SHA-256", "Secure Hash Algorithm (SHA-256)")
        };

        private static AlgorithmDescription FindAlgorithm(uint algId)
        {
            foreach (AlgorithmDescription algorithm in AesProviderAlgorithms)
            {
                if (algorithm.AlgId == algId)
                    return algorithm;
            }
            return null;
        }

        private static bool IsAesAlgorithm(uint algId)
        {
            return algId == CALG_AES_128 || algId == CALG_AES_192 || algId == CALG_AES_256;
        }

        private static HashAlgorithm CreateHashAlgorithm(uint algId)
        {
            switch (algId)
            {
                case CALG_MD5:
                    return MD5.Create();
                case CALG_SHA1:
                    return SHA1.Create();
                case CALG_SHA_256:
                    return SHA256.Create();
                default:
                    return null;
            }
        }

        #endregion

        #region Handle table

        private class ProviderContext
        {
            public string Name;
            public uint Type;
            public int EnumAlgIndex;
        }

        private class HashObject
        {
            public uint AlgId;
            public HashAlgorithm Algorithm;
            public byte[] Value;
        }

        private class KeyObject
        {
            public uint AlgId;
            public byte[] Key;
            public byte[] IV;
            public byte[] Feedback;
            public uint Mode;
            public uint Padding;
            public uint ModeBits;

            public int BlockSize
            {
                get { return IV.Length; }
            }
        }

        private static readonly Dictionary<long, object> _Handles = new Dictionary<long, object>();
        private static readonly object _HandlesLock = new object();
        private static long _NextHandle = 0x10000;

        private static IntPtr AddHandle(object value)
        {
            lock (_HandlesLock)
            {
                _NextHandle++;
                _Handles.Add(_NextHandle, value);
                return new IntPtr(_NextHandle);
            }
        }

        private static T GetHandle<T>(IntPtr handle) where T : class
        {
            lock (_HandlesLock)
            {
                object value;
                if (!_Handles.TryGetValue(handle.ToInt64(), out value))
                    return null;
                return value as T;
            }
        }

        private static bool RemoveHandle<T>(IntPtr handle) where T : class
        {
            lock (_HandlesLock)
            {
                object value;
                if (!_Handles.TryGetValue(handle.ToInt64(), out value) || !(value is T))
                    return false;
                _Handles.Remove(handle.ToInt64());
                return true;
            }
        }

        #endregion

        #region Errors

        [ThreadStatic]
        private static uint _LastError;

        private static bool Fail(uint errorCode)
        {
            _LastError = errorCode;
            return false;
        }

        public static uint GetLastError()
        {
            return _LastError;
        }

        public static void Failed(string function)
        {
            throw new CryptoAPIException(function, GetLastError());
        }

        internal static string GetErrorText(uint errorCode)
        {
            switch (errorCode)
            {
                case ERROR_INVALID_PARAMETER:
                    return "The parameter is incorrect.";
                case ERROR_MORE_DATA:
                    return "More data is available.";
                case ERROR_NO_MORE_ITEMS:
                    return "No more data is available.";
                case NTE_BAD_UID:
                    return "Bad UID.";
                case NTE_BAD_HASH:
                    return "Bad Hash.";
                case NTE_BAD_KEY:
                    return "Bad Key.";
                case NTE_BAD_DATA:
                    return "Bad Data.";
                case NTE_BAD_ALGID:
                    return "Invalid algorithm specified.";
                case NTE_BAD_FLAGS:
                    return "Invalid flags specified.";
                case NTE_BAD_TYPE:
                    return "Invalid type specified.";
                case NTE_BAD_HASH_STATE:
                    return "Hash not valid for use in specified state.";
                case NTE_BAD_KEYSET:
                    return "Keyset does not exist.";
                case NTE_PROV_TYPE_NOT_DEF:
                    return "Provider type not defined.";
                case NTE_KEYSET_NOT_DEF:
                    return "The requested provider does not exist.";
                case NTE_PROV_TYPE_NO_MATCH:
                    return "The provider type does not match the registered value.";
                default:
                    return "Unknown error.";
            }
        }

        #endregion

        #region Providers

        public static bool CryptEnumProviders(uint dwIndex, IntPtr pdwReserved, uint dwFlags, ref uint pdwProvType,
            StringBuilder pszProvName, ref uint pcbProvName)
        {
            if (pdwReserved != IntPtr.Zero)
                return Fail(ERROR_INVALID_PARAMETER);
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);
            // Один провайдер: AES
            if (dwIndex > 0)
                return Fail(ERROR_NO_MORE_ITEMS);

            // Длина в байтах, как у CryptEnumProvidersW, вместе с завершающим нулем
            uint needLength = (uint)((MS_ENH_RSA_AES_PROV.Length + 1) * 2);
            pdwProvType = PROV_RSA_AES;
            if (pszProvName == null)
            {
                pcbProvName = needLength;
                return true;
            }
            if (pcbProvName < needLength)
            {
                pcbProvName = needLength;
                return Fail(ERROR_MORE_DATA);
            }
            pszProvName.Length = 0;
            pszProvName.Append(MS_ENH_RSA_AES_PROV);
            pcbProvName = needLength;
            return true;
        }

        public static bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags)
        {
            // Windows accepts other flags here, such as CRYPT_NEWKEYSET or CRYPT_SILENT. This stub
            // fails every flag except CRYPT_VERIFYCONTEXT with NTE_BAD_FLAGS.
            if ((dwFlags & ~CRYPT_VERIFYCONTEXT) != 0)
                return Fail(NTE_BAD_FLAGS);
            // Контейнеры ключей не поддерживаются: только временный контекст
            if ((dwFlags & CRYPT_VERIFYCONTEXT) != CRYPT_VERIFYCONTEXT || pszContainer != null)
                return Fail(NTE_BAD_KEYSET);

            string name;
            if (pszProvider == null)
            {
                // With no provider name, Windows opens the default provider of any installed type,
                // such as PROV_RSA_FULL. This stub accepts only PROV_RSA_AES.
                if (dwProvType != PROV_RSA_AES)
                    return Fail(NTE_PROV_TYPE_NOT_DEF);
                name = MS_ENH_RSA_AES_PROV;
            }
            else
            {
                if (String.Compare(pszProvider, MS_ENH_RSA_AES_PROV, StringComparison.OrdinalIgnoreCase) != 0 &&
                    String.Compare(pszProvider, MS_ENH_RSA_AES_PROV_XP, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return Fail(NTE_KEYSET_NOT_DEF);
                }
                if (dwProvType != PROV_RSA_AES)
                    return Fail(NTE_PROV_TYPE_NO_MATCH);
                name = pszProvider;
            }

            ProviderContext context = new ProviderContext();
            context.Name = name;
            context.Type = dwProvType;
            phProv = AddHandle(context);
            return true;
        }

        public static bool CryptReleaseContext(IntPtr hProv, uint dwFlags)
        {
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);
            if (!RemoveHandle<ProviderContext>(hProv))
                return Fail(NTE_BAD_UID);
            return true;
        }

        public static bool CryptGetProvParam(IntPtr hProv, ProvenumParam dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags)
        {
            ProviderContext context = GetHandle<ProviderContext>(hProv);
            if (context == null)
                return Fail(NTE_BAD_UID);
            if (dwParam != ProvenumParam.PP_ENUMALGS_EX)
                return Fail(NTE_BAD_TYPE);
            if ((dwFlags & ~CRYPT_FIRST) != 0)
                return Fail(NTE_BAD_FLAGS);

            if (pbData == null)
            {
                pdwDataLen = PROV_ENUMALGS_EX_SIZE;
                return true;
            }
            if (pdwDataLen < PROV_ENUMALGS_EX_SIZE || pbData.Length < PROV_ENUMALGS_EX_SIZE)
            {
                pdwDataLen = PROV_ENUMALGS_EX_SIZE;
                return Fail(ERROR_MORE_DATA);
            }

            if ((dwFlags & CRYPT_FIRST) != 0)
                context.EnumAlgIndex = 0;
            if (context.EnumAlgIndex >= AesProviderAlgorithms.Length)
                return Fail(ERROR_NO_MORE_ITEMS);

            AlgorithmDescription algorithm = AesProviderAlgorithms[context.EnumAlgIndex];
            context.EnumAlgIndex++;

            Array.Clear(pbData, 0, PROV_ENUMALGS_EX_SIZE);
            WriteUInt32(pbData, 0, algorithm.AlgId);
            WriteUInt32(pbData, 4, (uint)algorithm.Bits);
            WriteUInt32(pbData, 8, (uint)algorithm.Bits);
            WriteUInt32(pbData, 12, (uint)algorithm.Bits);
            WriteUInt32(pbData, 16, 0);
            WriteUInt32(pbData, 20, (uint)(algorithm.Name.Length + 1));
            WriteAnsiString(pbData, 24, NAME_SIZE, algorithm.Name);
            WriteUInt32(pbData, 24 + NAME_SIZE, (uint)(algorithm.LongName.Length + 1));
            WriteAnsiString(pbData, 24 + NAME_SIZE + 4, LONG_NAME_SIZE, algorithm.LongName);
            pdwDataLen = PROV_ENUMALGS_EX_SIZE;
            return true;
        }

        private static void WriteUInt32(byte[] data, int offset, uint value)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, data, offset, 4);
        }

        #endregion

        #region Hashes

        public static bool CryptCreateHash(IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash)
        {
            if (GetHandle<ProviderContext>(hProv) == null)
                return Fail(NTE_BAD_UID);
            // Windows takes a key handle here for keyed hashes such as HMAC. This stub fails any
            // nonzero key with NTE_BAD_KEY.
            if (hKey != IntPtr.Zero)
                return Fail(NTE_BAD_KEY);
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);
            HashAlgorithm algorithm = CreateHashAlgorithm(Algid);
            if (algorithm == null)
                return Fail(NTE_BAD_ALGID);

            HashObject hash = new HashObject();
            hash.AlgId = Algid;
            hash.Algorithm = algorithm;
            phHash = AddHandle(hash);
            return true;
        }

        public static bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags)
        {
            HashObject hash = GetHandle<HashObject>(hHash);
            if (hash == null)
                return Fail(NTE_BAD_HASH);
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);
            if (pbData == null || dwDataLen > pbData.Length)
                return Fail(ERROR_INVALID_PARAMETER);
            // После CryptDeriveKey хеш завершен
            if (hash.Value != null)
                return Fail(NTE_BAD_HASH_STATE);

            hash.Algorithm.TransformBlock(pbData, 0, (int)dwDataLen, null, 0);
            return true;
        }

        public static bool CryptDestroyHash(IntPtr hHash)
        {
            HashObject hash = GetHandle<HashObject>(hHash);
            if (hash == null || !RemoveHandle<HashObject>(hHash))
                return Fail(NTE_BAD_HASH);
            hash.Algorithm.Clear();
            return true;
        }

        private static byte[] GetHashValue(HashObject hash)
        {
            if (hash.Value == null)
            {
                hash.Algorithm.TransformFinalBlock(new byte[0], 0, 0);
                hash.Value = hash.Algorithm.Hash;
            }
            return hash.Value;
        }

        #endregion

        #region Keys

        public static bool CryptDeriveKey(IntPtr hProv, uint Algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey)
        {
            if (GetHandle<ProviderContext>(hProv) == null)
                return Fail(NTE_BAD_UID);
            HashObject hash = GetHandle<HashObject>(hBaseData);
            if (hash == null)
                return Fail(NTE_BAD_HASH);
            // Windows also derives RC2, RC4, DES and 3DES session keys from a hash. Here only the
            // three AES ids pass.
            if (!IsAesAlgorithm(Algid))
                return Fail(NTE_BAD_ALGID);

            // Старшие 16 бит флагов - длина ключа в битах (0 - по умолчанию)
            int keyBits = FindAlgorithm(Algid).Bits;
            // The lower 16 bits of dwFlags, such as CRYPT_EXPORTABLE or CRYPT_NO_SALT, are ignored
            // by this stub. Windows applies them to the derived key.
            uint requestedBits = dwFlags >> 16;
            if (requestedBits != 0 && requestedBits != keyBits)
                return Fail(NTE_BAD_FLAGS);

            byte[] hashValue = GetHashValue(hash);
            byte[] keyMaterial;
            if (hash.AlgId == CALG_SHA_256)
            {
                // Хеш семейства SHA-2: ключ - первые байты хеша
                keyMaterial = hashValue;
            }
            else
            {
                // Для AES (и 3DES) с хешем не из семейства SHA-2 значение хеша расширяется:
                // хеш(0x36 ^ значение) + хеш(0x5C ^ значение)
                byte[] first = HashPaddedValue(hash.AlgId, hashValue, 0x36);
                byte[] second = HashPaddedValue(hash.AlgId, hashValue, 0x5C);
                keyMaterial = new byte[first.Length + second.Length];
                Buffer.BlockCopy(first, 0, keyMaterial, 0, first.Length);
                Buffer.BlockCopy(second, 0, keyMaterial, first.Length, second.Length);
            }

            KeyObject key = new KeyObject();
            key.AlgId = Algid;
            key.Key = new byte[keyBits / 8];
            Buffer.BlockCopy(keyMaterial, 0, key.Key, 0, key.Key.Length);
            key.IV = new byte[16];
            key.Feedback = new byte[16];
            key.Mode = CRYPT_MODE_CBC;
            key.Padding = PKCS5_PADDING;
            key.ModeBits = 8;
            phKey = AddHandle(key);
            return true;
        }

        private static byte[] HashPaddedValue(uint hashAlgId, byte[] hashValue, byte pad)
        {
            byte[] buffer = new byte[64];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = pad;
                if (i < hashValue.Length)
                    buffer[i] ^= hashValue[i];
            }
            using (HashAlgorithm algorithm = CreateHashAlgorithm(hashAlgId))
            {
                return algorithm.ComputeHash(buffer);
            }
        }

        public static bool CryptDestroyKey(IntPtr hKey)
        {
            if (!RemoveHandle<KeyObject>(hKey))
                return Fail(NTE_BAD_KEY);
            return true;
        }

        public static bool CryptGetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags)
        {
            KeyObject key = GetHandle<KeyObject>(hKey);
            if (key == null)
                return Fail(NTE_BAD_KEY);
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);

            byte[] value;
            switch (dwParam)
            {
                case KP_IV:
                    value = key.IV;
                    break;
                case KP_BLOCKLEN:
                    value = BitConverter.GetBytes((uint)(key.BlockSize * 8));
                    break;
                case KP_MODE:
                    value = BitConverter.GetBytes(key.Mode);
                    break;
                case KP_PADDING:
                    value = BitConverter.GetBytes(key.Padding);
                    break;
                case KP_MODE_BITS:
                    value = BitConverter.GetBytes(key.ModeBits);
                    break;
                // KP_ALGID, KP_KEYLEN and KP_PERMISSIONS also fail with NTE_BAD_TYPE in this stub.
                // Windows returns them for any session key.
                default:
                    // KP_EFFECTIVE_KEYLEN есть только у ключей RC2
                    return Fail(NTE_BAD_TYPE);
            }

            if (pbData == null)
            {
                pdwDataLen = (uint)value.Length;
                return true;
            }
            if (pdwDataLen < value.Length || pbData.Length < value.Length)
            {
                pdwDataLen = (uint)value.Length;
                return Fail(ERROR_MORE_DATA);
            }
            Buffer.BlockCopy(value, 0, pbData, 0, value.Length);
            pdwDataLen = (uint)value.Length;
            return true;
        }

        public static bool CryptSetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, uint dwFlags)
        {
            KeyObject key = GetHandle<KeyObject>(hKey);
            if (key == null)
                return Fail(NTE_BAD_KEY);
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);
            if (pbData == null)
                return Fail(ERROR_INVALID_PARAMETER);

            switch (dwParam)
            {
                case KP_IV:
                    if (pbData.Length < key.BlockSize)
                        return Fail(ERROR_INVALID_PARAMETER);
                    Buffer.BlockCopy(pbData, 0, key.IV, 0, key.BlockSize);
                    Buffer.BlockCopy(key.IV, 0, key.Feedback, 0, key.BlockSize);
                    return true;
                case KP_MODE:
                case KP_PADDING:
                case KP_MODE_BITS:
                    if (pbData.Length < 4)
                        return Fail(ERROR_INVALID_PARAMETER);
                    uint value = BitConverter.ToUInt32(pbData, 0);
                    if (dwParam == KP_MODE)
                    {
                        // Microsoft providers also accept CRYPT_MODE_CFB with 8-bit feedback for
                        // block ciphers. Here any mode other than CBC or ECB fails with
                        // ERROR_INVALID_PARAMETER.
                        if (value != CRYPT_MODE_CBC && value != CRYPT_MODE_ECB)
                            return Fail(ERROR_INVALID_PARAMETER);
                        key.Mode = value;
                        Buffer.BlockCopy(key.IV, 0, key.Feedback, 0, key.BlockSize);
                    }
                    else if (dwParam == KP_PADDING)
                    {
                        // Поддерживается только PKCS5_PADDING
                        if (value != PKCS5_PADDING)
                            return Fail(ERROR_INVALID_PARAMETER);
                        key.Padding = value;
                    }
                    else
                    {
                        if (value == 0 || value > key.BlockSize * 8)
                            return Fail(ERROR_INVALID_PARAMETER);
                        key.ModeBits = value;
                    }
                    return true;
                default:
                    // KP_EFFECTIVE_KEYLEN есть только у ключей RC2
                    return Fail(NTE_BAD_TYPE);
            }
        }

        #endregion

        #region Encryption

        public static bool CryptEncrypt(IntPtr hKey, IntPtr hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pdwDataLen, uint dwBufLen)
        {
            KeyObject key = GetHandle<KeyObject>(hKey);
            if (key == null)
                return Fail(NTE_BAD_KEY);
            // Windows accepts a hash handle here and hashes the plaintext while encrypting it.
            // This stub fails any nonzero hHash with NTE_BAD_HASH.
            if (hHash != IntPtr.Zero)
                return Fail(NTE_BAD_HASH);
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);

            int blockSize = key.BlockSize;
            int dataLen = (int)pdwDataLen;
            // Последний блок всегда дополняется (1..blockSize байт со значением длины дополнения)
            int padLen = Final ? blockSize - dataLen % blockSize : 0;
            int resultLen = dataLen + padLen;

            if (pbData == null)
            {
                // Запрос размера результата
                pdwDataLen = (uint)resultLen;
                return true;
            }
            if (dwBufLen > pbData.Length || dataLen > dwBufLen)
                return Fail(ERROR_INVALID_PARAMETER);
            if (!Final && dataLen % blockSize != 0)
                return Fail(NTE_BAD_DATA);
            if (resultLen > dwBufLen)
            {
                pdwDataLen = (uint)resultLen;
                return Fail(ERROR_MORE_DATA);
            }

            for (int i = dataLen; i < resultLen; i++)
                pbData[i] = (byte)padLen;
            TransformBlocks(key, pbData, resultLen, true);
            if (Final)
                Buffer.BlockCopy(key.IV, 0, key.Feedback, 0, blockSize);
            pdwDataLen = (uint)resultLen;
            return true;
        }

        public static bool CryptDecrypt(IntPtr hKey, IntPtr hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pdwDataLen)
        {
            KeyObject key = GetHandle<KeyObject>(hKey);
            if (key == null)
                return Fail(NTE_BAD_KEY);
            // Windows accepts a hash handle here and hashes the decrypted plaintext. This stub
            // fails any nonzero hHash with NTE_BAD_HASH.
            if (hHash != IntPtr.Zero)
                return Fail(NTE_BAD_HASH);
            if (dwFlags != 0)
                return Fail(NTE_BAD_FLAGS);
            if (pbData == null || pdwDataLen > pbData.Length)
                return Fail(ERROR_INVALID_PARAMETER);

            int blockSize = key.BlockSize;
            int dataLen = (int)pdwDataLen;
            if (dataLen % blockSize != 0 || (Final && dataLen == 0))
                return Fail(NTE_BAD_DATA);

            TransformBlocks(key, pbData, dataLen, false);
            if (!Final)
                return true;

            Buffer.BlockCopy(key.IV, 0, key.Feedback, 0, blockSize);
            // Проверка дополнения: при неверном ключе оно почти всегда неверно
            int padLen = pbData[dataLen - 1];
            if (padLen == 0 || padLen > blockSize)
                return Fail(NTE_BAD_DATA);
            for (int i = dataLen - padLen; i < dataLen; i++)
            {
                if (pbData[i] != padLen)
                    return Fail(NTE_BAD_DATA);
            }
            pdwDataLen = (uint)(dataLen - padLen);
            return true;
        }

        /// <summary>
        /// Шифрует или расшифровывает целые блоки на месте, продолжая цепочку CBC с key.Feedback
        /// </summary>
        private static void TransformBlocks(KeyObject key, byte[] data, int length, bool encrypt)
        {
            if (length == 0)
                return;

            int blockSize = key.BlockSize;
            byte[] lastCipherBlock = new byte[blockSize];
            if (!encrypt)
                Buffer.BlockCopy(data, length - blockSize, lastCipherBlock, 0, blockSize);

            byte[] result;
            using (Aes aes = Aes.Create())
            {
                aes.Mode = key.Mode == CRYPT_MODE_ECB ? CipherMode.ECB : CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = key.Key;
                aes.IV = key.Feedback;
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    result = transform.TransformFinalBlock(data, 0, length);
                }
            }
            Buffer.BlockCopy(result, 0, data, 0, length);

            if (encrypt)
                Buffer.BlockCopy(data, length - blockSize, lastCipherBlock, 0, blockSize);
            if (key.Mode == CRYPT_MODE_CBC)
                Buffer.BlockCopy(lastCipherBlock, 0, key.Feedback, 0, blockSize);
        }

        #endregion
    }
}
