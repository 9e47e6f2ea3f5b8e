/*
 * Turns setting strings into Base64 ciphertext and back, using one AES-128 CryptoManager created
 * with a built-in passphrase. Values written by one instance therefore decrypt in any other,
 * including the shared StringEncrypter. Encryption goes from UTF-8 bytes to cipher bytes to
 * Base64, and decryption reverses each step. IsBase64 lets callers check that a stored value has
 * the shape of Base64 before decrypting it.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using TalreRix.RepositoryBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Crypting
{
    public class SettingsCrypter
    {
        private readonly CryptoManager _CryptoManager;

        public SettingsCrypter()
        {
            _CryptoManager = new CryptoManager(new CryptoKey(CryptoOptions.GetAES_128(), "PASSPHRASE_PLACEHOLDER"));
        }

        public string EncryptValue(string value)
        {
            return Crypt(value, true);
        }

        public string DecryptValue(string value)
        {
            return Crypt(value, false);
        }

        private string Crypt(string value, bool encrypt)
        {
            // Null and empty strings pass through unchanged in both directions.
            if (string.IsNullOrEmpty(value))
                return value;

            if (encrypt)
            {
                byte[] valueBytes = Encoding.UTF8.GetBytes(value);

                _CryptoManager.Encrypt(valueBytes, 0, valueBytes.Length, true);

                // The first ProcessedCount bytes of ProcessedData are the result, so exactly that
                // many are copied out.
                byte[] encrBytes = new byte[_CryptoManager.ProcessedCount];
                Buffer.BlockCopy(_CryptoManager.ProcessedData, 0, encrBytes, 0, encrBytes.Length);

                return Convert.ToBase64String(encrBytes);
            }
            else
            {
                // Input that is not valid Base64 throws FormatException here, and it is not
                // caught.
                byte[] encrData = Convert.FromBase64String(value);

                _CryptoManager.Decrypt(encrData, 0, encrData.Length, true);

                byte[] decrData = new byte[_CryptoManager.ProcessedCount];
                Buffer.BlockCopy(_CryptoManager.ProcessedData, 0, decrData, 0, decrData.Length);

                return Encoding.UTF8.GetString(decrData);
            }
        }

        /// <summary>
        /// Requires at least one four-character group, and only the last group may end in = or ==.
        /// Example: QUJD and QUI= match, while QU and the empty string do not.
        /// </summary>
        private static readonly Regex Base64Regex = new Regex(@"^([A-Za-z0-9+/]{4})*([A-Za-z0-9+/]{4}|[A-Za-z0-9+/]{3}=|[A-Za-z0-9+/]{2}==)$");

        public static bool IsBase64(string value)
        {
            return Base64Regex.IsMatch(value);
        }

        public static readonly SettingsCrypter StringEncrypter = new SettingsCrypter();
    }
}
