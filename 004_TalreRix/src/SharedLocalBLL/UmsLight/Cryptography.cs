using System;
using System.Security.Cryptography;
using System.Text;

namespace TalreRix.SharedLocalBLL.UmsLight
{
    /// <summary>
    /// Hashing and encryption of the login token. Encrypt uses TripleDES (ECB, PKCS7) with the MD5
    /// of the key text as the key and returns Base64, so the service can decrypt it with the same
    /// key.
    /// </summary>
    internal static class Cryptography
    {
        /// <summary>
        /// MD5 of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static string Encrypt(string plainText, string key)
        {
            byte[] keyBytes;
            using (MD5 md5 = MD5.Create())
            {
                keyBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }

            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = keyBytes;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                byte[] data = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform transform = tdes.CreateEncryptor())
                {
                    byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }
    }
}
