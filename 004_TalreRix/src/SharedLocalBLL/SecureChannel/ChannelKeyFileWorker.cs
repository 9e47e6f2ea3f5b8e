/*
 * Creates and reads the file that holds the secure channel's key, which is encrypted under a
 * second key derived from a fixed password. The stored plaintext is one format-version byte
 * followed by the channel key and its IV. It is encrypted, then written as Base64 text in UTF-16
 * to server.key under AppInfo.AppDataLocal. Reading reverses these steps and checks the version
 * byte before rebuilding the provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    public class CryptoProblemException : Exception
    {
        public CryptoProblemException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Used to create and read encrypted file where channell security key is stored.
    /// </summary>
    public class ChannelKeyFileWorker
    {
        /// <summary>
        /// Written as the first plaintext byte and checked on read; any other value makes
        /// ProviderFromStream throw.
        /// </summary>
        const byte I_SERVER_KEY_FILE_FORMAT_VERSION = 1;
        public static readonly string KeyFileName = Path.Combine(AppInfo.AppDataLocal, "server.key");


        #region Encrypt/Decrypt of the server key file

        /// <summary>
        /// Создание провайдера для шифрования файла ключа для безопасного канала сервера.
        /// </summary>
        /// <returns>Провайдер для шифрования.</returns>
        static SymmetricAlgorithm CreateProviderForEncryptKeyFile()
        {
            /* слэчем ключ, когда ключ алгоритма шифрования ключа длиной  32 байта.*/
            byte[] baFixedPassword = Encoding.Unicode.GetBytes("PLACEHOLDER_KEY_FILE_PASSWORD");//пароль для шифрования

            // The key is two MD5 hashes joined, 16 + 16 = 32 bytes: one of the password and one of
            // that first hash. The IV is the MD5 hash of the whole key, 16 bytes, so the same
            // provider is rebuilt on every call.
            RijndaelManaged retValue = new RijndaelManaged();

            List<byte> ls = new List<byte>();

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            ls.AddRange(md5.ComputeHash(baFixedPassword));
            ls.AddRange(md5.ComputeHash(ls.ToArray()));

            retValue.Key = ls.ToArray();
            retValue.IV = md5.ComputeHash(retValue.Key);

            return retValue;
        }
        #endregion

        /// <summary>
        /// Create server key file
        /// </summary>
        /// <returns>the just created provider.</returns>
        public static SymmetricAlgorithm CreateServerKeyFile()
        {
            // Creates a fresh channel provider, writes its encrypted key and IV to KeyFileName,
            // replacing any existing file, and returns the same provider so the caller can use it
            // at once.
            SymmetricAlgorithm channellProvider = CryptoHelper.GetNewSymmetricProvider("rijndael");

            SymmetricAlgorithm provForEncr = CreateProviderForEncryptKeyFile();
            
            var keyInputSteam = ProviderToSrteam(channellProvider);

            var encryptedStream = CryptoHelper.GetEncryptedStream(keyInputSteam, provForEncr);

            string encrypredAsBase64String = Convert.ToBase64String(encryptedStream.ToArray());

            using (var fs = new FileStream(KeyFileName, FileMode.Create, FileAccess.Write))
            {
                using (var sw = new StreamWriter(fs, Encoding.Unicode))
                {
                    sw.Write(encrypredAsBase64String);
                }
            }

            return channellProvider;
        }

        static MemoryStream ProviderToSrteam(SymmetricAlgorithm channellProvider)
        {
            
            var ms = new MemoryStream();

            // The 1-byte version is followed by the key, then the IV; ProviderFromStream reads
            // back exactly 32 and 16 bytes, so the provider is expected to use those sizes.
            ms.WriteByte(I_SERVER_KEY_FILE_FORMAT_VERSION);

            ms.Write(channellProvider.Key, 0, channellProvider.Key.Length);
            ms.Write(channellProvider.IV, 0, channellProvider.IV.Length);

            // Rewinds so the encrypting step reads from the first byte.
            ms.Position = 0;

            return ms;
        }

        /// <summary>
        /// Takes the Base64 text as stored in the key file and returns a provider with the channel
        /// key and IV restored; invalid Base64 throws FormatException from
        /// Convert.FromBase64String.
        /// </summary>
        public static SymmetricAlgorithm CreateProviderFromEncryptedData(string keyFileContent)
        {
            /* Когда ключ подгружен из файла, то нужно его расшифровать.*/


            var keyBytes = Convert.FromBase64String(keyFileContent);

            var keyInputSteam = new MemoryStream(keyBytes);
            keyInputSteam.Write(keyBytes, 0, keyBytes.Length);
            // Rewinds the stream so decryption starts at the first encrypted byte.
            keyInputSteam.Position = 0;

            var decryptForStream= CryptoHelper.GetDecryptedStream(keyInputSteam, CreateProviderForEncryptKeyFile());

            return ProviderFromStream(decryptForStream);

        }

        static SymmetricAlgorithm ProviderFromStream(MemoryStream stream)
        {
            stream.Position = 0;

            var version = stream.ReadByte();
            // An empty decrypted stream makes ReadByte return -1, so it fails this check as well,
            // and the thrown exception carries the value read under the key version.
            if (version == I_SERVER_KEY_FILE_FORMAT_VERSION)
            {
                var provKey = new byte[32];
                var provIV = new byte[16];

                stream.Read(provKey, 0, 32);
                stream.Read(provIV, 0, 16);

                SymmetricAlgorithm channellProvider = CryptoHelper.GetNewSymmetricProvider("rijndael");

                channellProvider.Key = provKey;
                channellProvider.IV = provIV;

                return channellProvider;
            }
            else throw new SecureRemotingException("Invalid format version.") { Data = { { "version", version } } };

        }

    }
}
