/*
 * Keeps the agent's settings as rows of the ConfigurationItems table, with one integer id per
 * setting, and exposes each setting as a typed ConfigurationItem bound to that id and a default.
 * Reads go through GetOption and writes through UpdateValueInDb, each in its own transaction.
 * Non-empty values of ids 4, 5, 12 and 15 are encrypted on write and decrypted on read.
 * InitDefaultConfigurationItems fills the table inside a caller's transaction, and
 * ResetAccountLinks resets the account-related items through SetValue so that their caches match.
 * The cloud storage list is held as XML in item 19.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using TalreRix.RepositoryBLL.Interfaces;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using System.Data;

namespace TalreRix.AgentBLL.DAL.Factories
{
    public class ConfigurationFactory : BaseDbFactory
    {
        #region Consts

        /// <summary>
        /// Base id; each row id is this value plus an offset.
        /// </summary>
        private const int I_COL_ID = 0;
        private const int I_COL_NAME = 1;

        /// <summary>
        /// These defaults are shared by the items built in the constructor and the rows written in
        /// InitDefaultConfigurationItems, so both agree.
        /// </summary>
        private const int DF_SERVICE_EXCEPTION_TIMEOUT = 1;
        private const bool DF_UPLOAD_ONLY_LAST_REVISION = false;
        private const int DF_ATTEMPT_COUNT = 3;

        public const string CONFIRM_SLA_UNKNOWN = "Unknown";
        public const string CONFIRM_SLA_DECLINE = "Decline";
        public const string CONFIRM_SLA_ACCEPT_LOCAL = "Accept Local";
        public const string CONFIRM_SLA_ACCEPT = "Accept";

        #endregion Consts

        #region Constructors (1)

        public readonly ConfigurationItem<int> WantedUploadSpeed;
        public readonly ConfigurationItem<bool> UploadOnlyLastRevision;
        public readonly ConfigurationItem<Guid> AgentID;
        public readonly ConfigurationItem<string> Login;
        public readonly ConfigurationItem<string> Password;
        public readonly ConfigurationItem<string> AuthenticationServiceURL;
        public readonly ConfigurationItem<int> AttemptCount;
        public readonly ConfigurationItem<int> DefaultServiceExceptionTimeout;
        public readonly ConfigurationItem<int> FormatVersion;
        public readonly ConfigurationItem<bool> ValidateIntegrity;
        public readonly ConfigurationItem<bool> SendReportsFromAgent;
        public readonly ConfigurationItem<string> ProductStateInfoXml;
        public readonly ConfigurationItem<string> ServersAndLogins;
        public readonly ConfigurationItem<string> DownloadRevFilePathTemplate;
        public readonly ConfigurationItem<string> DownloadRevFolderPathTemplate;
        public readonly ConfigurationItem<bool> EnableFileBackup;
        /// <summary>
        /// Raw XML of the storage list, reached from outside only through CloudStorageList and
        /// SelectedCloudStorage.
        /// </summary>
        private readonly ConfigurationItem<string> _CloudStorageInfo;
        public readonly ConfigurationItem<int> StorageId;
        public readonly ConfigurationItem<int> StorageType;
        public readonly ConfigurationItem<bool> DisableAD;
        public readonly ConfigurationItem<int> ValidationCPUUsage;
        public readonly ConfigurationItem<string> Token;
        public readonly ConfigurationItem<int> AccountId;
        public readonly ConfigurationItem<DateTime> LastHistoryCleaningDate;
        public readonly ConfigurationItem<int> StoredHistoryLengthInMonths;
        public readonly ConfigurationItem<bool> NeedCompactDatabases;
        public readonly ConfigurationItem<string> ErrorReportingServiceURL;
        public readonly ConfigurationItem<string> GuiErrorReportingServiceURL;
        #endregion Constructors

        /// <summary>
        /// The getter and setter round-trip the array as XML in item 19. Each get returns newly
        /// deserialized objects, so changing an entry has no effect until the array is assigned
        /// back.
        /// </summary>
        public CloudStorageInfo[] CloudStorageList
        {
            get
            {
                // The serializer uses this array for its type, and the getter returns it as the
                // empty fallback on parse failure.
                var result = new CloudStorageInfo[0];
                string sCloudInfoXml = _CloudStorageInfo.GetValue();
                if (String.IsNullOrEmpty(sCloudInfoXml))
                {
                    return new CloudStorageInfo[0];
                }
                try
                {
                    var serializer = new XmlSerializer(result.GetType());
                    return (CloudStorageInfo[])serializer.Deserialize(new StringReader(sCloudInfoXml));
                }
                catch (InvalidOperationException)
                {
                    // XmlSerializer reports malformed XML as InvalidOperationException, so bad
                    // stored text reads as an empty list.
                    return result;
                }
            }
            set
            {
                // A null or empty array clears the stored XML instead of serializing an empty
                // array.
                if (value == null || value.Length <= 0)
                {
                    _CloudStorageInfo.SetValue(String.Empty);
                    return;
                }
                var s = new XmlSerializer(value.GetType());
                var builder = new StringBuilder();
                s.Serialize(new StringWriter(builder), value);
                // SetValue writes only when this XML differs from the cached text.
                _CloudStorageInfo.SetValue(builder.ToString());
            }
        }

        public CloudStorageInfo SelectedCloudStorage
        {
            get
            {
                // Deserializes the list on every access and returns the first flagged entry, or
                // null when no entry is flagged.
                CloudStorageInfo[] cloudStorage = CloudStorageList;
                foreach (var info in cloudStorage)
                    if (info.IsSelected)
                        return info;
                
                return null;
            }
            set
            {
                // Works on a fresh copy: it clears every flag, flags the first entry whose Id
                // matches, and writes the whole list back. For example, selecting Id 7 in [3, 7]
                // stores flags [false, true], while a null value or an Id that is not in the list
                // leaves every flag false.
                CloudStorageInfo[] cloudStorage = CloudStorageList;
                foreach (var info in cloudStorage)
                    info.IsSelected = false;
                if (value != null)
                {
                    foreach (var info in cloudStorage)
                        if (info.Id == value.Id)
                        {
                            info.IsSelected = true;
                            break;
                        }
                }
                CloudStorageList = cloudStorage;
            }
        }

        public ConfigurationFactory(SyncCeEngine connection)
            : base(connection)
        {
            // These ids must match the rows inserted in InitDefaultConfigurationItems and the
            // cases in SetOption.
            WantedUploadSpeed = new ConfigurationItem<int>(this, 0, I_COL_ID + 3);
            UploadOnlyLastRevision = new ConfigurationItem<bool>(this, DF_UPLOAD_ONLY_LAST_REVISION, I_COL_ID + 2);
            AttemptCount = new ConfigurationItem<int>(this, DF_ATTEMPT_COUNT, I_COL_ID + 7);
        
            // AgentID falls back to Guid.Empty when the stored text is empty or is not a Guid.
            AgentID = new ConfigurationItem<Guid>(this, Guid.Empty, I_COL_ID);
            Login = new ConfigurationItem<string>(this, String.Empty, I_COL_ID + 4);
            Password = new ConfigurationItem<string>(this, String.Empty, I_COL_ID + 5);
            AuthenticationServiceURL = new ConfigurationItem<string>(this, "https://login.service.example/AuthenticationService.asmx", I_COL_ID + 1);
            
            DefaultServiceExceptionTimeout = new ConfigurationItem<int>(this, DF_SERVICE_EXCEPTION_TIMEOUT, I_COL_ID + 6);
            
            FormatVersion = new ConfigurationItem<int>(this, 65, I_COL_ID + 8);
            ValidateIntegrity = new ConfigurationItem<bool>(this, true, I_COL_ID + 9);
            EnableFileBackup = new ConfigurationItem<bool>(this, false, I_COL_ID + 18);
            _CloudStorageInfo = new ConfigurationItem<string>(this, "", I_COL_ID + 19);
            DisableAD = new ConfigurationItem<bool>(this, false, I_COL_ID + 20);
            SendReportsFromAgent = new ConfigurationItem<bool>(this, true, I_COL_ID + 10);
            // This default is computed once, when the factory is built.
            ProductStateInfoXml = new ConfigurationItem<string>(this, AccountStateInfo.CreateDefault().ToXml(), I_COL_ID + 12);
            ServersAndLogins = new ConfigurationItem<string>(this, String.Empty, I_COL_ID + 15);
            DownloadRevFilePathTemplate = new ConfigurationItem<string>(this, String.Empty, I_COL_ID + 16);
            DownloadRevFolderPathTemplate = new ConfigurationItem<string>(this, String.Empty, I_COL_ID + 17);
            Token = new ConfigurationItem<string>(this, String.Empty, I_COL_ID + 13);
            AccountId = new ConfigurationItem<int>(this, -1, I_COL_ID + 14);
            // From StorageType on, the ids 21–29 are written as bare numbers, and they equal the
            // I_COL_ID + n ids of the inserted rows only while I_COL_ID is 0.
            StorageType = new ConfigurationItem<int>(this, 0, 21);
            StorageId = new ConfigurationItem<int>(this, 0, 22);
            ValidationCPUUsage = new ConfigurationItem<int>(this, 100, 23);
            // InitDefaultConfigurationItems inserts no row with id 25, so this item reads empty
            // and falls back to this default.
            LastHistoryCleaningDate = new ConfigurationItem<DateTime>(this, new DateTime(1900, 01, 01), 25);
            StoredHistoryLengthInMonths = new ConfigurationItem<int>(this, 6, 26);
            NeedCompactDatabases = new ConfigurationItem<bool>(this, false, 27);
            ErrorReportingServiceURL = new ConfigurationItem<string>(this, "https://reports.vendor.example/ErrorReportingService.asmx", 28);
            GuiErrorReportingServiceURL = new ConfigurationItem<string>(this, "https://aer.errorreports.example/ErrorReportingService.asmx", 29);
        }

        /// <summary>
        /// Writes every row with INSERT rather than UPDATE, inside the caller's transaction.
        /// AgentDeactivation calls this right after deleting every configuration row.
        /// </summary>
        public void InitDefaultConfigurationItems(SqlCeTransaction transaction)
        {
            #region Validation

            // server id
            Insert(I_COL_ID, "AgentId", Guid.Empty.ToString(), transaction);

            Insert(I_COL_ID + 1, "AuthenticationServiceURL",
                "https://login.service.example/AuthenticationService.asmx", transaction);

            // upload only last revision
            Insert(I_COL_ID + 2, "UploadOnlyLastRevision", false.ToString(), transaction);

            // wanted upload speed
            Insert(I_COL_ID + 3, "WantedUploadSpeed", "0", transaction);

            //login and password
            string sPassword = string.Empty;
            string sLogin = string.Empty;
            // The Login, Password and ProductInfo rows are stored encrypted because GetOption
            // decrypts those ids. Id 15 is inserted empty, and GetOption returns empty text
            // unchanged.
            Insert(I_COL_ID + 4, "Login", StringEncrypter.EncryptValue(sLogin), transaction);
            Insert(I_COL_ID + 5, "Password", StringEncrypter.EncryptValue(sPassword), transaction);

            // service exception timeout
            Insert(I_COL_ID + 6, "Default service exception timeout", DF_SERVICE_EXCEPTION_TIMEOUT.ToString(), transaction);

            // attempt count
            Insert(I_COL_ID + 7, "Attempt count", DF_ATTEMPT_COUNT.ToString(), transaction);

            // format version
            SetCurrentVersion(transaction, 65);

            // Bools are stored here as "1" or "0" and above as "False", and
            // ConfigurationItem<bool> reads both forms.
            Insert(I_COL_ID + 9, "Validate integrity", "1", transaction);

            //Send reports from Agent service
            Insert(I_COL_ID + 10, "Allow program to automatically send error reports to developers", "1", transaction);
            Insert(I_COL_ID + 15, "Servers and logins", "", transaction);
            Insert(I_COL_ID + 16, "Download revision file path template", "", transaction);
            Insert(I_COL_ID + 17, "Download revision folder path template", "", transaction);
            Insert(I_COL_ID + 18, "Enable File Backup", "0", transaction);
            Insert(I_COL_ID + 19, "Cloud Storage", "", transaction);
            Insert(I_COL_ID + 20, "Disable AD", "0", transaction);

            Insert(I_COL_ID + 23, "Validation CPU usage", 100.ToString(), transaction);
            Insert(I_COL_ID + 26, "Stored history length", "6", transaction);
            Insert(I_COL_ID + 27, "Db shrink request", "0", transaction);
            Insert(I_COL_ID + 28, "ErrorReportingServiceURL", "https://reports.vendor.example/ErrorReportingService.asmx", transaction);
            Insert(I_COL_ID + 29, "GuiErrorReportingServiceURL", "https://aer.errorreports.example/ErrorReportingService.asmx", transaction);

            var assignedState = AccountStateInfo.CreateDefault();
            
            Insert(I_COL_ID + 12, "ProductInfo", StringEncrypter.EncryptValue(assignedState.ToXml()), transaction);
            Insert(I_COL_ID + 13, "Token", String.Empty, transaction);
            // The -1 stored here matches the AccountId item's default.
            Insert(I_COL_ID + 14, "AccountId", (-1).ToString(), transaction);
            Insert(I_COL_ID + 21, "StorageType", "0", transaction);
            Insert(I_COL_ID + 22, "StorageId", "0", transaction);

            #endregion Validation
        }

        /// <summary>
        /// Writes each account-related item through SetValue, which also updates its cache. After
        /// InitDefaultConfigurationItems the rows already hold defaults, but the caches may still
        /// hold the old values.
        /// </summary>
        public void ResetAccountLinks()
        {
            AgentID.SetValue(Guid.Empty);
            string encryptedEmpty = StringEncrypter.EncryptValue(String.Empty);
            // Encrypting an empty value leaves it empty, and UpdateValueInDb stores empty values as
            // they are, so both are stored empty.
            Login.SetValue(encryptedEmpty);
            Password.SetValue(encryptedEmpty);
            ServersAndLogins.SetValue(String.Empty);
            DownloadRevFilePathTemplate.SetValue(String.Empty);
            DownloadRevFolderPathTemplate.SetValue(String.Empty);
            EnableFileBackup.SetValue(false);
            _CloudStorageInfo.SetValue(String.Empty);
            DisableAD.SetValue(false);
             AccountStateInfo newState = AccountStateInfo.CreateDefault();
            string xml = newState.ToXml();
            ProductStateInfoXml.SetValue(xml);
            Token.SetValue(String.Empty);
            AccountId.SetValue(-1);
        }

        /// <summary>
        /// Uses INSERT too, so it adds a row with id 8 rather than changing an existing one.
        /// </summary>
        public void SetCurrentVersion(SqlCeTransaction transaction, int version)
        {
            Insert(I_COL_ID + 8, "Format version", version.ToString(), transaction);
        }

        /// <summary>
        /// Writes through UpdateValueInDb, then refreshes the matching item's cache from the plain
        /// value. ProductStateInfoXml, ServersAndLogins, both download path templates, StorageType
        /// and StorageId have no case here, so their rows are written but their cached items keep
        /// the old value.
        /// </summary>
        public void SetOption(int itemId, string value)
        {
            UpdateValueInDb(itemId, value);
            
            switch (itemId)
            {
                case I_COL_ID:
                    AgentID.UpdateValue(value);
                    break;

                case I_COL_ID + 6:
                    DefaultServiceExceptionTimeout.UpdateValue(value);
                    break;

                case I_COL_ID + 7:
                    AttemptCount.UpdateValue(value);
                    break;
                case I_COL_ID + 19:
                    _CloudStorageInfo.UpdateValue(value);
                    break;
                case I_COL_ID + 1:
                    AuthenticationServiceURL.UpdateValue(value);
                    break;

                case I_COL_ID + 8:
                    FormatVersion.UpdateValue(value);
                    break;

                // UpdateValue receives the plain value, not the encrypted text that
                // UpdateValueInDb stores for Login and Password.
                case I_COL_ID + 4:
                    Login.UpdateValue(value);
                    break;

                case I_COL_ID + 5:
                    Password.UpdateValue(value);
                    break;

                case I_COL_ID + 18:
                    EnableFileBackup.UpdateValue(value);
                    break;

                case I_COL_ID + 20:
                    DisableAD.UpdateValue(value);
                    break;
                    
                case I_COL_ID + 23:
                    ValidationCPUUsage.UpdateValue(value);
                    break;
                
                case I_COL_ID + 9:
                    ValidateIntegrity.UpdateValue(value);
                    break;

                case I_COL_ID + 2:
                    UploadOnlyLastRevision.UpdateValue(value);
                    break;

                case I_COL_ID + 3:
                    WantedUploadSpeed.UpdateValue(value);
                    break;

                case I_COL_ID + 10:
                    SendReportsFromAgent.UpdateValue(value);
                    break;

                case I_COL_ID + 13:
                    Token.UpdateValue(value);
                    break;

                case I_COL_ID + 14:
                    AccountId.UpdateValue(value);
                    break;
                case I_COL_ID + 25:
                    LastHistoryCleaningDate.UpdateValue(value);
                    break;
                case I_COL_ID + 26:
                    StoredHistoryLengthInMonths.UpdateValue(value);
                    break;
                case I_COL_ID + 27:
                    NeedCompactDatabases.UpdateValue(value);
                    break;
                case I_COL_ID + 28:
                    ErrorReportingServiceURL.UpdateValue(value);
                    break;
                case I_COL_ID + 29:
                    GuiErrorReportingServiceURL.UpdateValue(value);
                    break;
            }
        }

        internal void UpdateValueInDb(int itemId, string value)
        {
            // Empty values skip encryption and are stored as given, which matches GetOption
            // skipping decryption for empty text.
            if (!string.IsNullOrEmpty(value))
                if (itemId == I_COL_ID + 5 || itemId == I_COL_ID + 4 || itemId == I_COL_ID + 12 || itemId == I_COL_ID + 15)
                {
                    value = StringEncrypter.EncryptValue(value);
                }
            // Each write runs in its own transaction from the base class, and an UPDATE for an id
            // with no row changes nothing.
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                const string sqlCommand = "UPDATE [ConfigurationItems] SET [Value] = @value WHERE Id = @Id";
                using (IDbCommand command = CreateCommand(transaction, sqlCommand))
                {
                    AddParameterWithValue(command, "@value", value);
                    AddParameterWithValue(command, "@Id", itemId);

                    TryExecuteNonQuery(command);
                }
            });
        }

        /// <summary>
        /// Returns String.Empty when the row is missing or NULL; a return inside the delegate only
        /// leaves the delegate.
        /// </summary>
        public string GetOption(int itemId)
        {
            string sValue = String.Empty;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                const string sqlCommand = "SELECT [Value] FROM [ConfigurationItems] WHERE Id = @Id";
                using (IDbCommand command = CreateCommand(transaction, sqlCommand))
                {
                    AddParameterWithValue(command, "@Id", itemId);
                    object sqlValue = TryExecuteScalar(command);
                    if (sqlValue is DBNull || sqlValue == null)
                        return;
                    // A column value that is not a string is not converted and throws
                    // NotSupportedException.
                    if (sqlValue is string)
                    {
                        string encrypred = (string)sqlValue;
                        // When decryption of a protected id fails, the method returns an empty
                        // string instead of raising an error.
                        if (!String.IsNullOrEmpty(encrypred) && (itemId == I_COL_ID + 5 || itemId == I_COL_ID + 4 || itemId == I_COL_ID + 12 || itemId == I_COL_ID + 15))
                        {
                            try
                            {
                                sValue = StringEncrypter.DecryptValue(encrypred);
                            }
                            catch 
                            {
                                sValue = String.Empty;
                            }
                        }
                        else
                            sValue = (string)sqlValue;
                    }
                    else
                        throw new NotSupportedException(sqlValue.GetType().ToString());
                }
            });
            return sValue;
        }

        public void Insert(int id, string name, string value, SqlCeTransaction transaction)
        {
            // VALUES without a column list depends on the table's columns being in the order id,
            // name, value.
            const string sqlCommand = "INSERT [ConfigurationItems] VALUES(@id, @name, @value)";
            using (IDbCommand command = CreateCommand(transaction, sqlCommand))
            {
                AddParameterWithValue(command, "@id", id);
                AddParameterWithValue(command, "@name", name);
                AddParameterWithValue(command, "@value", value);

                TryExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Parses the stored XML and overlays the storage id and type from their own items. An
        /// empty value or any failure yields AccountStateInfo.CreateDefault(), and a failure is
        /// also recorded when errorManager is not null.
        /// </summary>
        public AccountStateInfo GetProductStateInfo(IErrorManager errorManager)
        {
            string xml = ProductStateInfoXml.GetValue();
            if (string.IsNullOrEmpty(xml))
                return AccountStateInfo.CreateDefault();

            try
            {
                var info = AccountStateInfo.CreateFromXML(xml);
                info.AgentStorageId = StorageId.GetValue();
                // The stored int is cast straight to the storage enum.
                info.AgentStorageType = (CloudBLL.BLL.StorageType)StorageType.GetValue();
                return info;
            }
            catch (Exception err)
            {
                if (errorManager != null)
                    errorManager.AddError(err);
                return AccountStateInfo.CreateDefault();
            }
        }

        /// <summary>
        /// Table name given to the base factory, the same table that the SQL in this class names.
        /// </summary>
        protected override string TableName
        {
            get { return "ConfigurationItems"; }
        }
    }
}
