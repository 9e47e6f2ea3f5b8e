/*
 * Holds the CryptoAPI settings that describe how data is encrypted: provider name and type, cipher
 * and hash algorithm IDs, padding, cipher mode, mode bits, RC2 key length and key generation mode.
 * The two static factories build preset configurations. GetAES_128 picks one of two provider names
 * by calling OsIsOlderWindowsXP. IsEquals compares two configurations field by field and treats
 * both AES provider names as the same provider.
 */
using System;

namespace TalreRix.RepositoryBLL.Crypting
{
    /// <summary>
    /// Класс содержит параметры криптографического провайдера CryptoAPI
    /// </summary>
    public class CryptoOptions
    {
        #region AES
        /// <summary>
        /// Both AES provider names begin with this string, which is what lets IsEquals treat them
        /// as the same provider.
        /// </summary>
        private const string MS_AES_Provider = "Microsoft Enhanced RSA and AES Cryptographic Provider";
        private const string MS_AES_Provider_XP = "Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)";
        private const uint MS_AES_PROVIDER_TYPE = 24;
        private const uint AES_128 = 0x0000660E; //CALG_AES_128 
        private const uint SHA_1 = 0x00008004;
        #endregion AES

        /// <summary>
        /// Имя криптографического провайдера
        /// </summary>
        public String CryptoProvider;

        /// <summary>
        /// Тип провайдера
        /// </summary>
        public UInt32 CryptoProviderType;

        /// <summary>
        /// Алгоритм шифрования
        /// </summary>
        public UInt32 CryptoAlgorithmID;

        /// <summary>
        /// Алгоритм выработки хеша
        /// </summary>
        public UInt32 HashAlgorithmID;

        /// <summary>
        /// Тип маскировки
        /// </summary>
        public UInt32 Padding;

        /// <summary>
        /// Режим шифрайования
        /// </summary>
        public UInt32 CipherMode;

        /// <summary>
        /// Размер сдвига для 8-битового режима шифрования
        /// </summary>
        public UInt32 ModeBits;

        /// <summary>
        /// Длинна ключа RC2 для версий провайдера старше 5.1
        /// </summary>
        public UInt32 RC2EffectiveKeyLength;

        /// <summary>
        /// Метод получения ключа из пароля
        /// </summary>
        public Int32 KeyGenMode;

        /// <summary>
        /// Leaves every field at its default: a null provider name and zero for all numeric
        /// settings.
        /// </summary>
        public CryptoOptions()
        {

        }

         /// <summary>
         /// Copies each argument into the field of the same meaning; no value is checked or
         /// normalised.
         /// </summary>
         public CryptoOptions(
            String provider,
            uint type,
            uint cryptoAlgID,
            uint hashAlgID,
            uint padding,
            uint cipherMode,
            uint modeBits,
            uint rc2Length,
            Int32 keyGenMode
            )
        {
            // Имя криптографического провайдера
            CryptoProvider = provider;
            // Тип провайдера
            CryptoProviderType = type;
            // Алгоритм шифрования
            CryptoAlgorithmID = cryptoAlgID;
            // Алгоритм выработки хеша
            HashAlgorithmID = hashAlgID;
            // Тип маскировки
            Padding = padding;
            // Режим шифрайования
            CipherMode = cipherMode;
            // Размер сдвига для 8-битового режима шифрования
            ModeBits = modeBits;
            // Длинна ключа RC2 для версий провайдера старше 5.1
            RC2EffectiveKeyLength = rc2Length;
            // Метод получения ключа из пароля
            KeyGenMode = keyGenMode;
        }

        /// <summary>
        /// Возвращает стандартную конфигурацию CryptoAPI для шифрования AES128
        /// </summary>
        /// <returns>Структура с конфигурацией криптопровайдера</returns>
        public static CryptoOptions GetAES_128()
        {
            // When OsIsOlderWindowsXP returns true (Windows version above 5.1), the provider name
            // without the "(Prototype)" suffix is used; otherwise the suffixed name is used.
            // Padding and cipher mode get the value 1, which GetDES_SHA1 labels as PKCS5 padding
            // and CBC mode. Mode bits, RC2 length and key generation mode stay 0.
            CryptoOptions result =
                new CryptoOptions(
                OsIsOlderWindowsXP() ? MS_AES_Provider : MS_AES_Provider_XP,
                MS_AES_PROVIDER_TYPE,
                AES_128,
                SHA_1,
                1,
                1,
                0,
                0,
                0);


            return result;
        }

        /// <summary>
        /// Returns a fixed DES configuration with SHA-1 hashing that, unlike GetAES_128, does not
        /// depend on the Windows version.
        /// </summary>
        public static CryptoOptions GetDES_SHA1()
        {
            CryptoOptions result =
                new CryptoOptions(
                "Microsoft Enhanced Cryptographic Provider v1.0",
                 1, //PROV_RSA_FULL
                  0x00006611, // CALG_DES
                 SHA_1, // CALG_SHA
                 1, // PKCS5_PADDING
                 1, // CRYPT_MODE_CBC
                 0,
                 0,
                 0
               );

            return result;
        }

        public static bool IsEquals(CryptoOptions options1, CryptoOptions options2)
        {
            // Provider names are first compared ignoring case; String.Compare also counts two null
            // names as equal.
            if (String.Compare(options1.CryptoProvider, options2.CryptoProvider, true) != 0)
            {
                // Different names still count as equal when both start with MS_AES_Provider. So a
                // configuration built where OsIsOlderWindowsXP is true (plain name) matches one
                // built on Windows 5.1 or earlier (name with "(Prototype)").
                if (!(options1.CryptoProvider.StartsWith(CryptoOptions.MS_AES_Provider, StringComparison.InvariantCultureIgnoreCase) &&
                   options2.CryptoProvider.StartsWith(CryptoOptions.MS_AES_Provider, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return false;
                }
            }

            // Every remaining numeric setting must match exactly; KeyGenMode is the one field that
            // is not compared.
            if (options1.CryptoProviderType != options2.CryptoProviderType)
                return false;

            if (options1.CryptoAlgorithmID != options2.CryptoAlgorithmID)
                return false;

            if (options1.HashAlgorithmID != options2.HashAlgorithmID)
                return false;

            if (options1.Padding != options2.Padding)
                return false;

            if (options1.CipherMode != options2.CipherMode)
                return false;

            if (options1.ModeBits != options2.ModeBits)
                return false;

            if (options1.RC2EffectiveKeyLength != options2.RC2EffectiveKeyLength)
                return false;

            return true;
        }

        /// <summary>
        /// Возвращает ИСТИНА если ОС  старше WindowsXP
        /// </summary>
        public static bool OsIsOlderWindowsXP()
        {
            // Worked cases: 4.x, 5.0 and 5.1 give false, while 5.2 and any 6.x or later give true.
            // So the result is true only above version 5.1.
            if ((Environment.OSVersion.Version.Major) < 5)
                return false;

            if ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor <= 1))
                return false;

            return true;
        }
    }
}
