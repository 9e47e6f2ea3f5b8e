using System.IO;
using System.Security.Cryptography;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    /// <summary>
    /// Symmetric encryption of whole streams for the secure remoting channel and its key file.
    /// </summary>
    public static class CryptoHelper
    {
        /// <summary>
        /// A new provider of the named algorithm (e.g. "rijndael") with a freshly generated key
        /// and IV.
        /// </summary>
        public static SymmetricAlgorithm GetNewSymmetricProvider(string algorithmName)
        {
            SymmetricAlgorithm provider = SymmetricAlgorithm.Create(algorithmName);
            if (provider == null)
            {
                throw new CryptographicException(string.Format("Unknown symmetric algorithm '{0}'.", algorithmName));
            }
            provider.GenerateKey();
            provider.GenerateIV();
            return provider;
        }

        /// <summary>
        /// Encrypts the input from its current position to its end. The result is positioned at
        /// its start.
        /// </summary>
        public static MemoryStream GetEncryptedStream(Stream input, SymmetricAlgorithm provider)
        {
            var result = new MemoryStream();
            using (ICryptoTransform encryptor = provider.CreateEncryptor())
            {
                // The crypto stream is not disposed, as that would close the result.
                var cryptoStream = new CryptoStream(result, encryptor, CryptoStreamMode.Write);
                CopyStream(input, cryptoStream);
                cryptoStream.FlushFinalBlock();
            }
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Decrypts the input from its current position to its end. The result is positioned at
        /// its start.
        /// </summary>
        public static MemoryStream GetDecryptedStream(Stream input, SymmetricAlgorithm provider)
        {
            var result = new MemoryStream();
            using (ICryptoTransform decryptor = provider.CreateDecryptor())
            {
                var cryptoStream = new CryptoStream(input, decryptor, CryptoStreamMode.Read);
                CopyStream(cryptoStream, result);
            }
            result.Position = 0;
            return result;
        }

        private static void CopyStream(Stream source, Stream target)
        {
            var buffer = new byte[65536];
            int readCount;
            while ((readCount = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, readCount);
            }
        }
    }
}
