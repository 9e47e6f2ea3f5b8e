/*
 * Keeps one channel provider per key-file content, rebuilding it only when the content changes;
 * ChannelSinkOptionsSet maps string keys to these options.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    public class ChannelSinkOptions
    {
        public SymmetricAlgorithm Provider { get; private set; }

        private string _KeyFileContent;

        /// <summary>
        /// Comparing with the last content avoids decrypting again on repeated calls, and the
        /// content is stored only after decryption succeeds.
        /// </summary>
        public void UpdateProvider(string keyFileContent)
        {
            if (_KeyFileContent != keyFileContent)
            {
                Provider = ChannelKeyFileWorker.CreateProviderFromEncryptedData(keyFileContent);
                _KeyFileContent = keyFileContent;
            }
        }
    }


    public class ChannelSinkOptionsSet : Dictionary<string, ChannelSinkOptions>
    {
    }
}
