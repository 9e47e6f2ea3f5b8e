/*
 * Saves and loads a CryptoKey's provider, algorithms and pass phrase as an XML document, encrypted
 * with Rijndael under a key and IV fixed in the constructor. It also supplies default parameters
 * and a round-trip check of a key. Save writes a Provider element, two Algorithm elements and the
 * pass phrase. Load reads them back, sorts each Algorithm by its class bits into the encryption or
 * hash slot, and checks that the named provider supports it. TestKey encrypts sample data with
 * CryptoManager, decrypts it again and compares the bytes.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using TalreRix.SharedLocalBLL.Workers;
using System.Xml.Schema;
using TalreRix.RepositoryBLL.Crypting;

namespace TalreRix.AgentBLL.Crypting {
	public class CryptoParamsLoader {
		/// <summary>
		/// This property is static, so every caller shares it. GetDefaultProvider sets it when the
		/// default provider is missing, and GetDefaultCryptoParams(string) resets it to null.
		/// </summary>
		public static string ErrorMessage { get; private set; }

		/// <summary>
		/// The name depends on CryptoOptions' operating system check, and GetDefaultProvider
		/// matches it together with DEFAULT_PROVIDER_TYPE.
		/// </summary>
		private static string DEFAULT_PROVIDER_NAME {
			get {
				if(CryptoOptions.OsIsOlderWindowsXP())
					return "Microsoft Enhanced RSA and AES Cryptographic Provider";
				return "Microsoft Enhanced RSA and AES Cryptographic Provider (Prototype)";
			}
		}
		private const uint DEFAULT_PROVIDER_TYPE = 24;

		private readonly byte[] key;
		private readonly byte[] iv;

		/// <summary>
		/// Save and Load must use the same bytes. The IV length must equal Rijndael's block size
		/// and the key length must be a valid Rijndael key size, or creating the transform throws.
		/// </summary>
		public CryptoParamsLoader() {
			this.key = ASCIIEncoding.ASCII.GetBytes("KEY_PLACEHOLDER_0123456789ABCDEF");
			this.iv = ASCIIEncoding.ASCII.GetBytes("IV_PLACEHOLDER00");
		}

		public void Save(CryptoKey cryptoKey, string filename) {
			// FileMode.Create replaces the contents of an existing file.
			using(FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
				Rijndael crypto = Rijndael.Create();
				using(CryptoStream cryptoStream = new CryptoStream(fileStream, crypto.CreateEncryptor(this.key, this.iv), CryptoStreamMode.Write)) {
					// The XML is written as UTF-16, and Load's StreamReader depends on the written
					// byte order mark to read it back.
					using(XmlTextWriter writer = new XmlTextWriter(cryptoStream, ASCIIEncoding.Unicode)) {
						writer.WriteStartDocument();
						writer.WriteStartElement("CryptoParameters");

						writer.WriteStartElement("Provider");
						writer.WriteAttributeString("name", cryptoKey.Options.CryptoProvider);
						writer.WriteAttributeString("type", cryptoKey.Options.CryptoProviderType.ToString());
						writer.WriteEndElement();	// Provider

						writer.WriteStartElement("Algorithm");
						writer.WriteAttributeString("id", cryptoKey.Options.CryptoAlgorithmID.ToString());
						writer.WriteEndElement();	// Algorithm

						// The encryption algorithm is written first and the hash algorithm second.
						// Load does not rely on this order, because it classifies each element by
						// its ID.
						writer.WriteStartElement("Algorithm");
						writer.WriteAttributeString("id", cryptoKey.Options.HashAlgorithmID.ToString());
						writer.WriteEndElement();	// Algorithm

                        writer.WriteElementString("PassPhrase", cryptoKey.PassPhrase);

						// These attributes are written but Load never reads them; it builds the
						// key from the provider, the two algorithm IDs and the pass phrase only.
						writer.WriteStartElement("CryptoKey");
						writer.WriteAttributeString("padding", cryptoKey.Options.Padding.ToString());
						writer.WriteAttributeString("cipherMode", cryptoKey.Options.CipherMode.ToString());
						writer.WriteAttributeString("modeBits", cryptoKey.Options.CipherMode.ToString());
						writer.WriteAttributeString("rc2KeyLength", cryptoKey.Options.RC2EffectiveKeyLength.ToString());
						writer.WriteEndElement();	// CryptoKey

						writer.WriteEndElement();	// CryptoParameters
						writer.WriteEndDocument();
					}
				}
			}
		}

		public CryptoKey Load(string filename) {
			// FileShare.Read lets other readers open the file at the same time.
			using(FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				Rijndael crypto = Rijndael.Create();
				using(CryptoStream cryptoStream = new CryptoStream(fileStream, crypto.CreateDecryptor(this.key, this.iv), CryptoStreamMode.Read)) {
					using(StreamReader reader = new StreamReader(cryptoStream)) {
						// The whole decrypted text is read before parsing. A file written with
						// other key bytes therefore fails here with a cryptographic exception, not
						// with a null result.
						string data = reader.ReadToEnd();
						XmlDocument doc = new XmlDocument();
						// With no resolver, external DTDs and entities are never fetched while
						// parsing.
						doc.XmlResolver = null;
						try {
							doc.LoadXml(data);
						} catch(XmlException) {
							// Malformed XML returns null, while well-formed XML with missing parts
							// throws LoadCryptoParametersException, so callers must handle both
							// outcomes.
							return null;
						}

						XmlNode node = doc.SelectSingleNode("/CryptoParameters/Provider");
						if(node == null) {
							throw new LoadCryptoParametersException();
						}
						string name = XmlWorker.GetAttributeString(node, "name", String.Empty);
						if(String.IsNullOrEmpty(name)) {
							throw new LoadCryptoParametersException("name");
						}
						// -1 is the default for a missing attribute, so an explicit type of -1 is
						// rejected as well.
						Int32 type_ = XmlWorker.GetAttributeInt(node, "type", -1);
						if(type_ == -1) {
							throw new LoadCryptoParametersException("type");
						}
						// Constructing the provider acquires a context and enumerates its
						// algorithms, so the named provider must exist on this machine.
						CryptoProvider provider = new CryptoProvider(name, (uint) type_);

						AlgorithmInfo cryptAlg = null,
							hashAlg = null;
						UInt32 algID = 0;
						// A later element of the same class overwrites an earlier one. An ID the
						// provider does not support leaves its slot null, and any class other than
						// encryption or hash throws at once.
						foreach(XmlNode n in doc.SelectNodes("/CryptoParameters/Algorithm")) {
							string algIDs = XmlWorker.GetAttributeString(n, "id", String.Empty);
							if(!uint.TryParse(algIDs, out algID)) {
								throw new LoadCryptoParametersException("algID");
							}

							if((algID & CryptStyle.ALGCLASS_MASK) == CryptStyle.ALGCLASS_DATA_ENCRYPT) {	// алгоритм криптования
								cryptAlg = provider.GetCryptoAlgorithm(algID);
							} else if((algID & CryptStyle.ALGCLASS_MASK) == CryptStyle.ALGCLASS_HASH) {	// алгоритм хеширования
								hashAlg = provider.GetHashAlgorithm(algID);
							} else
								throw new LoadCryptoParametersException("algID");
						}
						// This also fails when there are no Algorithm elements at all, and the
						// message then shows 0.
						if(cryptAlg == null || hashAlg == null) {
							throw new LoadCryptoParametersException(String.Format("Криптопровайдер не поддерживает алгоритм {0}[msg]", algID));
						}

						// The pass phrase is taken from the element's text, and a missing or empty
						// one rejects the file.
						string passPhrase = XmlWorker.GetXmlString(doc.SelectSingleNode("/CryptoParameters"), "PassPhrase/text()");
						if(String.IsNullOrEmpty(passPhrase)) {
							throw new LoadCryptoParametersException();
						}

						return new CryptoKey(provider.Name, provider.Type, cryptAlg.AlgID, hashAlg.AlgID, passPhrase);
					}
				}
			}
		}

		public static CryptoKey GetDefaultCryptoParams() {
			// Uses a fixed pass phrase.
			return CryptoParamsLoader.GetDefaultCryptoParams("testing");
		}
		/// <summary>
		/// Builds an AES-128 key from CryptoOptions without consulting the system's provider list.
		/// </summary>
		public static CryptoKey GetDefaultCryptoParams(string passPhrase) {
			CryptoParamsLoader.ErrorMessage = null;
            return new CryptoKey(CryptoOptions.GetAES_128(), passPhrase);
		}
		/// <summary>
		/// Looks for an exact match of both name and type. When there is none, it records the
		/// reason in ErrorMessage and returns null.
		/// </summary>
		private static CryptoProvider GetDefaultProvider() {
			foreach(CryptoProvider provider in CryptoManager.GetProviders()) {
				if(provider.Name == DEFAULT_PROVIDER_NAME && provider.Type == DEFAULT_PROVIDER_TYPE)
					return provider;
			}
			CryptoParamsLoader.ErrorMessage = String.Format("Provider {0} типа {1} не найден в системе.[msg]", DEFAULT_PROVIDER_NAME, DEFAULT_PROVIDER_TYPE);
			return null;
		}

		/// <summary>
		/// Uses a new CryptoManager and copies each result out, because the manager reuses
		/// ProcessedData between calls. Any exception returns false with its message in error,
		/// while a byte mismatch returns false with error left empty.
		/// </summary>
		public static bool TestKey(CryptoKey key, byte[] originalData, out string error) {
			error = String.Empty;
			try {
				CryptoManager manager = new CryptoManager(key);
				manager.Encrypt(originalData, 0, originalData.Length, true);

				byte[] encrData = new byte[(int) manager.ProcessedCount];
				Buffer.BlockCopy(manager.ProcessedData, 0, encrData, 0, (int) manager.ProcessedCount);

				manager.Decrypt(encrData, 0, encrData.Length, true);
				byte[] decrData = new byte[manager.ProcessedCount];
				Buffer.BlockCopy(manager.ProcessedData, 0, decrData, 0, (int) manager.ProcessedCount);

				string s = CryptoParamsLoader.VerifyData(originalData, decrData);
				return (String.IsNullOrEmpty(s));
			} catch(Exception ex) {
				error = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// Returns an empty string when the lengths and every byte match, and otherwise a message;
		/// TestKey only checks whether the result is empty.
		/// </summary>
		private static string VerifyData(byte[] originalData, byte[] decryptData) {
			if(originalData.Length != decryptData.Length) {
				return "Длина данных различна!!![msg]";
			}
			for(int i = 0; i < originalData.Length; i++) {
				if(originalData[i] != decryptData[i]) {
					return "Расшифрованные данные не совпадают с оригинальными!!![msg]";
				}
			}
			return String.Empty;
		}
	}

	/// <summary>
	/// Message always starts with the same fixed text, and the optional additional text, often just
	/// the name of the field that failed, goes on a new line.
	/// </summary>
	public class LoadCryptoParametersException : Exception {
		private string _AdditionalMessage; 

		public override string Message {
			get {
				if(String.IsNullOrEmpty(this._AdditionalMessage))
					return "Не удалось загрузить параметры шифрования[msg].";
				return "Не удалось загрузить параметры шифрования[msg].\r\n" + _AdditionalMessage;
			}
		}
		public LoadCryptoParametersException() : base() {
		}
		public LoadCryptoParametersException(string additionalMessage) : base() {
			_AdditionalMessage = additionalMessage;

		}
	}
}
