/*
 * Holds the description of a storage: source instance and database, DBMS and host details, crypto
 * options, the passphrase hash, and chain nodes that say whether compression and encryption are
 * used. It formats a readable summary of these values. It checks whether another StorageInfo
 * matches closely enough to upload a revision, returning an error text when it does not. It also
 * hashes passphrases and verifies them against the stored hash.
 */
using System;
using System.Text;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class StorageInfo
    {
        #region Static Fields

        /// <summary>
        /// SectionStartMarker в StorageInfo
        /// </summary>
        public static readonly SectionStartMarker StartMarker =
            new SectionStartMarker(new byte[] { 83, 73 }, 1);

        #endregion

        #region Fields

        public string Instance;

        public string Database;

        public CryptoOptions CryptoOption;

        /// <summary>
        /// Null means no passphrase is set, and IsValidPassphrase then accepts any passphrase.
        /// </summary>
        public byte[] PassPhraseHash;

        /// <summary>
        /// Функциональность данной цепи: сжатие, шифрование,
        /// это внутренняя особенность хранилища
        /// </summary>
        public ChainNode ChainNodes;

        #endregion

        #region Constructors and Destructors

        public StorageInfo()
        {
        }

        public StorageInfo(string instance, string database,
            string sqlServerEdition, Version sqlServerVersion,
            CryptoOptions cryptoOptions, byte[] passPhrase,
            string computerName, string osVersion, string netVersion,
            ChainNode chainNodes)
        {
            // The given bytes are stored as the hash as they are, without hashing.
            PassPhraseHash = passPhrase;
            Instance = instance;
            Database = database;
            DBMSEdition = sqlServerEdition;
            // The version is kept in string form, so a Version built from "15.0.2000" is stored as
            // "15.0.2000".
            DBMSVersion = sqlServerVersion.ToString();
            CryptoOption = cryptoOptions;
            ComputerName = computerName;
            OSVersion = osVersion;
            NetVersion = netVersion;
            ChainNodes = chainNodes;
        }
        #endregion

        public string ComputerName;

        public string OSVersion;

        public string NetVersion;

        public string DBMSEdition;

        public string DBMSVersion;

        /// <summary>
        /// Filled only from format version 2 on; CopyTo copies neither this nor
        /// SingleRevisionInFile.
        /// </summary>
        public string PreviousFileName;

        public bool SingleRevisionInFile;

        #region Public Properties

        public bool CompressEnabled
        {
            get
            {
                // Masks only the Compress bit, so other bits in ChainNodes do not affect the
                // result.
                return ((ChainNode)((byte)this.ChainNodes & (byte)ChainNode.Compress)) != ChainNode.None;
            }
        }

        public bool EncryptEnabled
        {
            get
            {
                return ((ChainNode)((byte)this.ChainNodes & (byte)ChainNode.Encrypt)) != ChainNode.None;
            }
        }

        public string FullDbName
        {
            // A null part is shown as "(unknown)", so instance "SRV" with a null database gives
            // "SRV.(unknown)".
            get { return string.Format("{0}.{1}", Instance ?? "(unknown)", Database ?? "(unknown)"); }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Assigns references, so the target shares CryptoOption and the passphrase hash array with
        /// this instance.
        /// </summary>
        public void CopyTo(StorageInfo info)
        {
            info.Instance = this.Instance;
            info.Database = this.Database;
            info.DBMSVersion = this.DBMSVersion;
            info.DBMSEdition = this.DBMSEdition;
            info.CryptoOption = this.CryptoOption;
            info.PassPhraseHash = this.PassPhraseHash;
            info.ComputerName = this.ComputerName;
            info.OSVersion = this.OSVersion;
            info.NetVersion = this.NetVersion;
            info.ChainNodes = this.ChainNodes;
        }

        public override string ToString()
        {
            var res = "Server information: \r\n";
            res += string.Format("\tComputer Name: {0} \r\n", this.ComputerName);
            res += string.Format("\tOS version: {0} \r\n", this.OSVersion);
            res += string.Format("\t.NET version: {0} \r\n", this.NetVersion);
            res += "SQL Server information: \r\n";
            res += string.Format("\tInstance: {0} \r\n", this.Instance);
            res += string.Format("\tDatabase: {0} \r\n", this.Database);
            res += string.Format("\tVersion: {0} \r\n", this.DBMSVersion);
            res += string.Format("\tEdition: {0} \r\n", this.DBMSEdition);
            res += "Crypting Options: \r\n";
            if (this.CryptoOption != null)
            {
                res += string.Format("\tCrypto Provider: {0}\r\n", CryptoOption.CryptoProvider);
            }
            // Each enabled operation is appended with a trailing ", ", and the last two characters
            // are then cut, so both flags give "Operations: Compress, Encrypt".
            res += "Operations: ";
            if ((this.ChainNodes & ChainNode.Compress) == ChainNode.Compress)
            {
                res += "Compress, ";
            }
            if ((this.ChainNodes & ChainNode.Encrypt) == ChainNode.Encrypt)
            {
                res += "Encrypt, ";
            }

            res = res.Remove(res.Length - 2, 2);
            res += "\r\n";

            return res;
        }

        public string CompareWith(StorageInfo info)
        {
            return this.CompareWith(info, false);
        }

        /// <summary>
        /// Reports only the first mismatch: first the instance and database names, compared
        /// case-insensitively, then the crypto options, and then the chain nodes unless
        /// ignoreChainsNode is true. Returns null when everything matches.
        /// </summary>
        public string CompareWith(StorageInfo info, bool ignoreChainsNode)
        {
            string err = null;

            if (string.Compare(Instance, info.Instance, true) != 0 ||
                string.Compare(Database, info.Database, true) != 0)
            {
                err = string.Format(
                    "Попытка выгрузить ревизию для источника {0}.{1} в хранилище источника {2}.{3}[msg].",
                    info.Instance, info.Database, Instance, Database);
            }
            else if (!CryptoOptions.IsEquals(info.CryptoOption, CryptoOption))
            {
                err =
                    string.Format(
                        "Выгрузка ревизии невозможна, так как параметры шифрования выгружаемой ревизии не соответсвуют параметрам шифрования серверного хранилища[msg].");
            }
            else if (!ignoreChainsNode && ChainNodes != info.ChainNodes)
            {
                err = string.Format("Выгрузка ревизии невозможна, так как необходимо использовать {0}", GetChainNodes());
            }

            return err;
        }

        #endregion

        /// <summary>
        /// Lists the enabled operations in Russian, joined by ", " with the trailing separator
        /// removed; the result is empty when neither bit is set.
        /// </summary>
        private string GetChainNodes()
        {
            string str = string.Empty;

            if ((this.ChainNodes & ChainNode.Compress) == ChainNode.Compress)
            {
                str += "сжатие, ";
            }
            if ((this.ChainNodes & ChainNode.Encrypt) == ChainNode.Encrypt)
            {
                str += "ширование, ";
            }
            if (str != string.Empty)
            {
                str = str.Remove(str.Length - 2, 2);
            }

            return str;
        }

        /// <summary>
        /// Вычисляет хэш-значение для пасс-фразы.
        /// </summary>
        public static byte[] GetHashOfPassphrase(string passphrase)
        {
            var ch = new HashCalculator();
            // The passphrase is encoded as ASCII before hashing, so characters outside ASCII are
            // replaced first; a null or empty passphrase gives null.
            return !string.IsNullOrEmpty(passphrase) ? ch.ComputeHash(Encoding.ASCII.GetBytes(passphrase)) : null;
        }

        /// <summary>
        /// проверяет, является ли корректной указанная пасс-фраза.
        /// </summary>
        public bool IsValidPassphrase(string passphrase)
        {
            // Without a stored hash every passphrase is accepted; otherwise the computed hash must
            // compare equal to the stored one.
            if (this.PassPhraseHash != null)
            {
                byte[] hash = StorageInfo.GetHashOfPassphrase(passphrase);

                // A null or empty passphrase gives a null hash, and that null is what CompareBytes
                // receives.
                return ByteArray.CompareBytes(hash, this.PassPhraseHash) == 0;
            }

            return true;
        }

        /// <summary>
        /// проверяет, является ли корректной указанная пасс-фраза.
        /// </summary>
        public static bool IsValidPassphrase(string passphrase, byte[] passPhraseHash)
        {
            // Applies the same rule as the instance method to a hash that is not held in a
            // StorageInfo.
            if (passPhraseHash != null)
            {
                var hash = GetHashOfPassphrase(passphrase);
                return ByteArray.CompareBytes(hash, passPhraseHash) == 0;
            }
            return true;
        }
    }
}
