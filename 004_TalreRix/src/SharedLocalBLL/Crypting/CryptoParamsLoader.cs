/*
 * Stores a CryptoKey's provider, algorithms, pass phrase and key options as an XML document
 * encrypted with Rijndael under a key and IV fixed per instance, and reads such a file back into a
 * CryptoKey. Load rebuilds a CryptoProvider from the stored name and type and asks it for each
 * stored algorithm id, so a file only loads where that provider supports them. Static helpers
 * build a default AES-128 key, look up a default provider, and check a key by encrypting and
 * decrypting sample data. The static ErrorMessage is shared state: GetDefaultProvider sets it on
 * failure and GetDefaultCryptoParams clears it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using TalreRix.SharedLocalBLL.Workers;
using TalreRix.RepositoryBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Crypting
{
    public class CryptoParamsLoader
    {
        #region Data

        /// <summary>
        /// Static, so one value is shared by every caller and thread; it holds only the latest
        /// message written by the static helpers.
        /// </summary>
        public static string ErrorMessage { get; private set; }

        private const uint DEFAULT_PROVIDER_TYPE = 24;
        /// <summary>
        /// The name depends on CryptoOptions.OsIsOlderWindowsXP, and GetDefaultProvider accepts a
        /// provider only when both this name and DEFAULT_PROVIDER_TYPE match.
        /// </summary>
        private static string DEFAULT_PROVIDER_NAME
        {
            get
            {
                if (CryptoOptions.OsIsOlderWindowsXP())
                    return "Microsoft Enhanced RSA and AES Cryptographic Provider";
                else
                    return "Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)";
            }
        }

        /// <summary>
        /// Load decrypts with exactly these bytes, so a file written by Save can only be read by an
        /// instance holding the same key and IV.
        /// </summary>
        readonly byte[] key;
        readonly byte[] iv;

        #endregion

        #region ctor

        /// <summary>
        /// ASCII gives one byte per character, so the key and IV lengths equal the string lengths;
        /// Rijndael must accept them as a key size and a block-size IV, or CreateEncryptor and
        /// CreateDecryptor throw.
        /// </summary>
        public CryptoParamsLoader()
        {
            this.key = UTF8Encoding.ASCII.GetBytes(@"KEY_PLACEHOLDER_0123456789ABCDEF");
            this.iv = UTF8Encoding.ASCII.GetBytes(@"IV_PLACEHOLDER_0");
        }

        #endregion

        #region public methods

        /// <summary>
        /// FileMode.Create overwrites an existing file. The writer sits inside the CryptoStream
        /// inside the FileStream, so disposal flushes the XML, then writes the final padded block,
        /// then closes the file; the file only decrypts fully when that order holds.
        /// </summary>
        public void Save(CryptoKey cryptoKey, string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                Rijndael rij = Rijndael.Create();

                using (CryptoStream cs = new CryptoStream(fs, rij.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                {
                    using (XmlTextWriter writer = new XmlTextWriter(cs, System.Text.Encoding.Unicode))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("CryptoParameters");
                        writer.WriteStartElement("Provider");
                        writer.WriteAttributeString("name", cryptoKey.Options.CryptoProvider);
                        writer.WriteAttributeString("type", cryptoKey.Options.CryptoProviderType.ToString());
                        writer.WriteEndElement();
                        writer.WriteStartElement("Algorithm");
                        writer.WriteAttributeString("id", cryptoKey.Options.CryptoAlgorithmID.ToString());
                        writer.WriteEndElement();
                        // Both Algorithm elements share a name; Load tells the cipher from the
                        // hash only by the class bits of each id.
                        writer.WriteStartElement("Algorithm");
                        writer.WriteAttributeString("id", cryptoKey.Options.HashAlgorithmID.ToString());
                        writer.WriteEndElement();
                        writer.WriteElementString("PassPhrase", cryptoKey.PassPhrase);
                        writer.WriteStartElement("CryptoKey");
                        writer.WriteAttributeString("padding", cryptoKey.Options.Padding.ToString());
                        writer.WriteAttributeString("cipherMode", cryptoKey.Options.CipherMode.ToString());
                        writer.WriteAttributeString("modeBits", cryptoKey.Options.ModeBits.ToString());
                        writer.WriteAttributeString("rc2KeyLength", cryptoKey.Options.RC2EffectiveKeyLength.ToString());
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    } // using(XmlWriter)
                } // using(CryptoStream)
            } // using(FileStream)
        }

        /// <summary>
        /// Returns null when the decrypted text is not well-formed XML, but throws
        /// LoadCryptoParametersException when an element or attribute is missing or invalid; errors
        /// from opening or decrypting the file propagate unchanged.
        /// </summary>
        public CryptoKey Load(string filename) 
        {
            using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Rijndael rij = Rijndael.Create();
                using (CryptoStream cs = new CryptoStream(fs, rij.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(cs))
                    {
                        string xml = reader.ReadToEnd();
                        XmlDocument doc = new XmlDocument();
                        try 
                        {
                            doc.LoadXml(xml);
                        } 
                        catch (XmlException)
                        {
                            return null;
                        }
                        
                        XmlNode node = doc.SelectSingleNode("/CryptoParameters/Provider");
                        if (node == null) throw new LoadCryptoParametersException();
                        string provName = XmlWorker.GetAttributeString(node, "name", string.Empty);
                        if (string.IsNullOrEmpty(provName)) throw new LoadCryptoParametersException("name");
                        // -1 marks a missing or unparsable attribute, so a stored type of -1 is
                        // also rejected.
                        int provType = XmlWorker.GetAttributeInt(node, "type", -1);
                        if (provType == -1) throw new LoadCryptoParametersException("type");
              
                        CryptoProvider crProv = new CryptoProvider(provName, (uint)provType);

                        AlgorithmInfo cryptoAlgInfo = null;
                        AlgorithmInfo hashAlgInfo = null;
                        uint algID = 0;

                        XmlNodeList algNodes = doc.SelectNodes("/CryptoParameters/Algorithm");
                        
                        // Each id overwrites the earlier result of its class, so with several
                        // cipher or hash ids only the last of each is kept.
                        foreach (XmlNode algNode in algNodes) 
                        {
                            if (!uint.TryParse(XmlWorker.GetAttributeString(algNode, "id", string.Empty), out algID))
                                throw new LoadCryptoParametersException("algID");

                            // Only bits 12–15 decide: for example 0x6123 & 0xF000 = 0x6000 goes to
                            // GetCryptoAlgorithm, 0x8123 & 0xF000 = 0x8000 goes to
                            // GetHashAlgorithm, and any other class throws.
                            if ((algID & 0xF000) == 0x6000)
                                cryptoAlgInfo = crProv.GetCryptoAlgorithm(algID);
                            else if ((algID & 0xF000) == 0x8000)
                                hashAlgInfo = crProv.GetHashAlgorithm(algID);
                            else // error in xml
                                throw new LoadCryptoParametersException("algID");
                        }

                        // algID here holds the last id parsed, or 0 when the document has no
                        // Algorithm elements.
                        if (cryptoAlgInfo == null || hashAlgInfo == null)
                            throw new LoadCryptoParametersException(string.Format("The {0} algorithm is not supported by crypto provider.", algID));
                        
                        string pass = XmlWorker.GetXmlString(doc.SelectSingleNode("/CryptoParameters"), "PassPhrase/text()");

                        // An empty pass phrase is rejected, so a key saved with an empty
                        // PassPhrase cannot be loaded back.
                        if (string.IsNullOrEmpty(pass)) throw new LoadCryptoParametersException();

                        // The key takes the padding, cipher mode, mode bits and RC2 key length that
                        // Save wrote.
                        XmlNode keyNode = doc.SelectSingleNode("/CryptoParameters/CryptoKey");
                        return new CryptoKey(new CryptoOptions(crProv.Name, crProv.Type, cryptoAlgInfo.AlgID, hashAlgInfo.AlgID,
                            (uint)XmlWorker.GetAttributeInt(keyNode, "padding", 0), (uint)XmlWorker.GetAttributeInt(keyNode, "cipherMode", 0),
                            (uint)XmlWorker.GetAttributeInt(keyNode, "modeBits", 0), (uint)XmlWorker.GetAttributeInt(keyNode, "rc2KeyLength", 0), 0), pass);
                    }
                }
            }
        }

        #endregion

        #region static methods

        public static CryptoKey GetDefaultCryptoParams()
        {
            return GetDefaultCryptoParams("testing");
        }

        public static CryptoKey GetDefaultCryptoParams(string passPhrase)
        {
            ErrorMessage = null;
            // Clears ErrorMessage so the caller does not see a message left by an earlier lookup.
            return new CryptoKey(CryptoOptions.GetAES_128(), passPhrase);
        }

        #region designations

        /// <summary>
        /// Returns the first provider from CryptoManager.GetProviders matching both default name
        /// and type; when none match it records the reason in ErrorMessage and returns null.
        /// </summary>
        private static CryptoProvider GetDefaultProvider()
        {
            foreach (CryptoProvider prov in CryptoManager.GetProviders())
                if (prov.Name == DEFAULT_PROVIDER_NAME && prov.Type == DEFAULT_PROVIDER_TYPE )
                    return prov;

            ErrorMessage =
                string.Format("The {0} ({1}) was not found.", DEFAULT_PROVIDER_NAME, DEFAULT_PROVIDER_TYPE);
            return null;
        }
        #endregion

        /// <summary>
        /// Round-trips originalData through one CryptoManager built from the key and compares the
        /// result. A byte mismatch returns false with error left empty; any exception, including
        /// from a key the manager cannot use, returns false with the exception message.
        /// </summary>
        public static bool TestKey(CryptoKey key, byte[] originalData, out string error)
        {
            error = string.Empty;

            try
            {
                CryptoManager manager = new CryptoManager(key);
                
                manager.Encrypt(originalData, 0, originalData.Length, true);
                
                // Only the first ProcessedCount bytes of ProcessedData are the result, and they
                // are copied into a new array before the same manager is used again for Decrypt.
                byte[] cryptedData = new byte[(int)manager.ProcessedCount];
                Buffer.BlockCopy(manager.ProcessedData, 0, cryptedData, 0, (int)manager.ProcessedCount);

                manager.Decrypt(cryptedData, 0, cryptedData.Length, true);

                byte[] decryptedData = new byte[(int)manager.ProcessedCount];
                Buffer.BlockCopy(manager.ProcessedData, 0, decryptedData, 0, (int)manager.ProcessedCount);

                string verify = VerifyData(originalData, decryptedData);

                return string.IsNullOrEmpty(verify);
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string on a match and a non-empty message otherwise; lengths are
        /// compared first, so the loop never indexes past decryptData.
        /// </summary>
        private static string VerifyData(byte[] originalData, byte[] decryptData)
        {
            if (originalData.Length != decryptData.Length)
                return "Длина данных различна!!![msg]";

            for (int i = 0; i < originalData.Length; i ++)
                if (originalData[i] != decryptData[i])
                    return "Расшифрованные данные не совпадают с оригинальными!!![msg]";

            return string.Empty;
        }

        #endregion
    }

    /// <summary>
    /// Carries an optional extra text that Message appends to the base text; Load passes either an
    /// attribute name or a full sentence.
    /// </summary>
    public class LoadCryptoParametersException : Exception
    {
        public LoadCryptoParametersException()
        {

        }

        public LoadCryptoParametersException(string additionalMessage)
        {
            this._AdditionalMessage = additionalMessage;
        }

        private string _AdditionalMessage;

        /// <summary>
        /// The base text is always returned; the extra text follows on a new line only when it is
        /// non-empty.
        /// </summary>
        public override string Message
        {
            get
            {
                if (string.IsNullOrEmpty(this._AdditionalMessage))
                    return "Не удалось загрузить параметры шифрования[msg].";
                else
                    return "Не удалось загрузить параметры шифрования[msg]." + Environment.NewLine + this._AdditionalMessage;
            }
        }
    }
}
