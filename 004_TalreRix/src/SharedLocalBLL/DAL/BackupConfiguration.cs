using System;
using System.Linq;
using System.Xml.Serialization;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Workers;
using TalreRix.StorageSharedTypes;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;

namespace TalreRix.SharedLocalBLL.DAL {
    [Serializable]
    public class BackupConfiguration {
        public string Instance;
        public string Database;
        public string Login;
        public string Password;
        public bool WinAuth;
        public string FileName;
        public RevBackupType BackupType;
        public bool OverwriteFile;
        public bool Encrypt;
        public string Passphrase;
        public bool Compress;
        public bool CopyOnly;
        public bool LogOn;
        public Schedule2UploadLocationInfo[] UploadLocationLinks;
    }
}

namespace TalreRix.SharedLocalBLL {
    /// <summary>
    /// Identifies a revision by repository file name and numeric id; the copy constructor gives
    /// convert configurations independent keys.
    /// </summary>
    public class RevisionIntKey {
        public string FileName;
        public int RevisionId;

        public RevisionIntKey(string filename, int revisionId) {
            FileName = filename;
            RevisionId = revisionId;
        }

        public RevisionIntKey(RevisionIntKey info) {
            FileName = info.FileName;
            RevisionId = info.RevisionId;
        }
    }

    /// <summary>
    /// Configuration Backup which panel configured
    /// </summary>
    [Serializable]
    public class ConfigurationBackup {
        /// <summary>
        /// Read once from the registry when the type is first used; later registry changes do not
        /// affect running code.
        /// </summary>
        public static int VirtualDeviceTimeout = RegistryWorker.Instance.InternalVariables.Timeout_VirtualDevice;

        #region required params
        public string Instance { get; set; }
        public string Database { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// BackupSet SQL ID
        /// </summary>
        public int BackupSetId { get; set; }

        /// <summary>
        /// For incremental use case: GUID of previous backup revision for this database
        /// </summary>
        public Guid PrevRevisionGuid { get; set; }

        /// <summary>
        /// For incremental use case: DateCreated of previous backup revision for this database
        /// </summary>
        public DateTime PrevRevisionDateCreatedUtc { get; set; }

        /// <summary>
        /// For incremental use case: Backup type (Full/Differential/Log) of previous backup revision for this database
        /// </summary>
        public RevBackupType PrevRevisionBackupType { get; set; }

        /// <summary>
        /// For incremental use case: Filename of previous backup revision for this database
        /// </summary>
        public string PrevFileName { get; set; }

        public bool SingleRevisionInFile { get; set; }

        /// <summary>
        /// Storage type (file or folder)
        /// </summary>
        public RevStorageType WantedStorageType { get; set; }

        /// <summary>
        /// Each operation (for restore, backup, etc) has own timeout settings
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// true if backup operation, false - if restore operation
        /// </summary>
        public bool IsBackupOperation {
            get {
                return OperationType == OperationType.Backup
                    || OperationType == OperationType.BackupTransactionLog
                    || OperationType == OperationType.BackupDifferential;
            }
        }

        /// <summary>
        /// Differential restore, restore, transaction log restore
        /// </summary>
        public bool IsRestoreOperation {
            get {
                return OperationType == OperationType.Restore
                    || OperationType == OperationType.RestoreDifferential
                    || OperationType == OperationType.RestoreTransactionLog;
            }
        }

        /// <summary>
        /// Instance for using with VDS interface (used bit left trimmed)
        /// </summary>
        public string InstanceForVDS {
            get {
                if(!string.IsNullOrEmpty(Instance)) {
                    var sName = Instance;
                    if(Instance.Contains("\\")) { //named instance
                        var mas = Instance.Split('\\');
                        sName = mas[1];
                    } else {  //default instance
                        return null;
                    }
                    int iTcpIndex = sName.LastIndexOf(",");
                    // Greater than 0, not greater or equal, so a name starting with a comma keeps
                    // its comma.
                    if(iTcpIndex > 0) {
                        return sName.Substring(0, iTcpIndex);
                    }
                    return sName;
                }
                return null;
            }
        }
        #endregion

        #region backup options

        /// <summary>
        /// need to truncate file. Is applied during backup or convertation of revisions to backups
        /// </summary>
        public bool NeedTruncate { get; set; }

        /// <summary>
        /// need to upload file to cloud/actual only for backup
        /// </summary>
        public bool NeedUpload {
            // Upload, overwrite and copy-only apply only to backup operations, so restore
            // configurations always read false whatever the backing fields hold.
            get { return IsBackupOperation && _NeedUpload; }
        }
        /// <summary>
        /// comma-separatated list of additional Upload Locations where the file should be uploaded
        /// </summary>
        public string TargetUploadLocationIds { get; set; }

        /// <summary>
        /// overwrite backup file. Will be applied only with backups
        /// </summary>
        public bool Overwrite {
            get { return IsBackupOperation && _Overwrite; }
        }
        /// <summary>
        /// Create backup copy - will not affect the differential base or log sequence
        /// </summary>
        public bool CopyOnly {
            get { return IsBackupOperation && _CopyOnly; }
        }

        /// <summary>
        /// Backup chain nodes
        /// </summary>
        public ChainNode ChainNodes = ChainNode.Compress | ChainNode.Save | ChainNode.Encrypt;
        #endregion
        /// <summary>
        /// Command introduction
        /// </summary>
        public virtual string CommandIntroduction {
            get {
                switch(OperationType) {
                    case SharedLocalBLL.OperationType.Backup:
                    case SharedLocalBLL.OperationType.BackupTransactionLog:
                    case SharedLocalBLL.OperationType.BackupDifferential:
                        return string.Format("Backing up {0}.{1} to {2}...", Instance, Database, StorageFile);
                    default:
                        // Only backup types have a text here; restore types throw.
                        throw new NotSupportedException(OperationType.ToString());
                }
            }
        }

        public ConfigurationBackup() {
            Timeout = VirtualDeviceTimeout;
        }

        /// <summary>
        /// Copy constructor. It does not copy BackupSetId, the
        /// previous-revision fields, SingleRevisionInFile or WantedStorageType, so copies fall back
        /// to their defaults.
        /// </summary>
        public ConfigurationBackup(ConfigurationBackup info) {
            _NeedUpload = info._NeedUpload;
            _Overwrite = info._Overwrite;
            _CopyOnly = info._CopyOnly;
            ChainNodes = info.ChainNodes;
            Database = info.Database;
            Instance = info.Instance;
            Login = info.Login;
            NeedLogging = info.NeedLogging;
            NeedTruncate = info.NeedTruncate;
            OperationType = info.OperationType;
            PassPhrase = info.PassPhrase;
            Password = info.Password;
            StorageFile = info.StorageFile;
            Timeout = info.Timeout;
            RevisionGuid = info.RevisionGuid;
        }


        private bool _NeedUpload;
        private bool _Overwrite;
        private bool _CopyOnly;

        /// <summary>
        /// Adds one pending upload entry per link. Null or empty links leave
        /// revision.UploadLocations untouched. A positive expirationPeriod sets expiry to now plus
        /// that many days, e.g. 30 gives 30 days ahead; otherwise a default DateTimeController is
        /// used.
        /// </summary>
        public void AddRev2LocsToRevision(LocalRevisionInfo revision, Schedule2UploadLocationInfo[] links) {
            if (links == null || links.Length == 0) {
                return;
            }
            revision.UploadLocations = new Rev2UploadLocation[links.Length];
            for (int i = 0; i < links.Length; i++) {
                var upl = links[i];
                var period = GetExpirationPeriod(upl.XmlParameters);
                var created = DateTime.Now;
                var deleteDate = period > 0 ? new DateTimeController(created.AddDays(period)) : new DateTimeController();
                revision.UploadLocations[i] = new Rev2UploadLocation {
                    UploadStatus = UploadStatus.Pending,
                    RevisionId = revision.Id,
                    CloudExpirationDate = deleteDate,
                    LocationId = upl.LocationId,
                    XmlParameters = upl.XmlParameters,
                    LocationType = upl.StorageInfo == null ? UploadStorageType.None : (UploadStorageType)upl.StorageInfo.Type
                };
            }
        }

        /// <summary>
        /// Reads expirationPeriod from the first node of the XML. Malformed XML, a missing
        /// attribute or empty input all give 0, which means no expiry.
        /// </summary>
        public static int GetExpirationPeriod(string xml) {
            int period = 0;
            if(!string.IsNullOrEmpty(xml)) {
                try {
                    var document = new System.Xml.XmlDocument();
                    document.LoadXml(xml);
                    var top = document.FirstChild;
                    period = XmlWorker.GetAttributeInt(top, "expirationPeriod", 0);
                } catch {
                    //do nothing
                }
            }
            return period;
        }

        public Guid RevisionGuid { get; set; }

        /// <summary>
        /// create configuration for backup
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="singleRevisionInFile"> </param>
        /// <returns></returns>
        public static ConfigurationBackup Create(BackupConfiguration configuration, bool singleRevisionInFile) {
            // Metadata is always on; encryption adds Encrypt and compression adds Compress.
            ChainNode node = ChainNode.Save;
            if(configuration.Encrypt) {
                node |= ChainNode.Encrypt;
            }
            if(configuration.Compress) {
                node |= ChainNode.Compress;
            }
            var result = new ConfigurationBackup(){
                    Instance = configuration.Instance,
                    Database = configuration.Database,
                    Login = configuration.Login,
                    Password = configuration.Password,
                    StorageFile = configuration.FileName,
                    OperationType = ConvertOperationType(configuration.BackupType),
                    _Overwrite = configuration.OverwriteFile,
                    ChainNodes = node,
                    PassPhrase = configuration.Passphrase,
                    _CopyOnly = configuration.CopyOnly,
                    SingleRevisionInFile = singleRevisionInFile,
                };
            // Empty strings become null so later code can use one null check for "not supplied".
            if(result.PassPhrase == "") {
                result.PassPhrase = null;
            }
            if(result.Password == "") {
                result.Password = null;
            }
            if(result.Login == "") {
                result.Login = null;
            }
            result.Timeout = VirtualDeviceTimeout;
            return result;
        }

        /// <summary>
        /// Maps the stored backup type to an operation. Unknown types throw rather than fall back
        /// to a full backup.
        /// </summary>
        private static OperationType ConvertOperationType(RevBackupType revBackupType) {
            switch (revBackupType) {
                case RevBackupType.Full:
                    return SharedLocalBLL.OperationType.Backup;
                case RevBackupType.Differential:
                    return SharedLocalBLL.OperationType.BackupDifferential;
                case RevBackupType.TransactionLog:
                    return SharedLocalBLL.OperationType.BackupTransactionLog;
                default:
                    throw new NotSupportedException(revBackupType.ToString());
            }
        }

        public OperationType OperationType { get; set; }
        public string StorageFile { get; set; }
        /// <summary>
        /// Enable/disable logging
        /// </summary>
        public bool NeedLogging { get; set; }
        /// <summary>
        /// Password-phrase for encryption
        /// </summary>
        public string PassPhrase { get; set; }

        public string GetOperationString() {
            switch(OperationType) {
                case SharedLocalBLL.OperationType.Backup:
                    return "Backup";
                case SharedLocalBLL.OperationType.BackupTransactionLog:
                    return "Transaction log backup";
                case SharedLocalBLL.OperationType.BackupDifferential:
                    return "Differential backup";

                case SharedLocalBLL.OperationType.Restore:
                case SharedLocalBLL.OperationType.RestoreFileListOnly:
                    return "Restore";
                case SharedLocalBLL.OperationType.RestoreDifferential:
                    return "Differential backup restore";
                case SharedLocalBLL.OperationType.RestoreTransactionLog:
                    return "Transaction log restore";
                default:
                    return "Operation";
            }
        }
    }

    public class ConfigurationConvert : ConfigurationBackup {
        public RevisionIntKey[] RevisionSet { get; set; }
        public string BackupFilenameTemplate { get; set; }

        public ConfigurationConvert() {
            RevisionSet = new RevisionIntKey[0];
        }

        public ConfigurationConvert(ConfigurationConvert info) : base(info) {
            BackupFilenameTemplate = info.BackupFilenameTemplate;
            // The revision keys are copied one by one, so changing the copy does not change the
            // source configuration.
            RevisionSet = new RevisionIntKey[info.RevisionSet.Length];
            for (int i = 0; i < RevisionSet.Length; i++) {
                RevisionSet[i] = new RevisionIntKey(info.RevisionSet[i]);
            }
        }
    }

    /// <summary>
    /// Резервная копия для восстановоениия
    /// </summary>
    public class ConfigurationRestore : ConfigurationBackup {
        /// <summary>
        /// Идентификатор резервной копии в хранилище
        /// </summary>
        public int RevisionId { get; set; }
        /// <summary>
        /// Настройки восстановления
        /// </summary>
        public RestoringSettings RestoreSettings { get; set; }


        /// <summary>
        /// With own authentication, login and password are set to empty strings rather than null,
        /// unlike Create, which nulls them.
        /// </summary>
        public static ConfigurationRestore CreateRestoreConfiguration(string fileName, int revisionId, Guid revisionGuid,
            string passphrase, ConnectionSettings connectionSettings, RestoringSettings restoringSettings) {
            var result = new ConfigurationRestore {
                OperationType = OperationType.Restore,
                RevisionId = revisionId,
                RevisionGuid = revisionGuid,
                StorageFile = fileName,
                Instance = connectionSettings.Instance,
                Database = connectionSettings.Database,
                Login = connectionSettings.OwnAuth ? string.Empty : connectionSettings.Login,
                Password = connectionSettings.OwnAuth ? string.Empty : connectionSettings.Password,
                PassPhrase = passphrase,
                RestoreSettings = restoringSettings
            };
            var internalVs = RegistryWorker.Instance.InternalVariables;
            if(internalVs.LoggingEnabled) {
                result.NeedLogging = true;
            }
            return result;
        }

        public ConfigurationRestore() {
            RestoreSettings = new RestoringSettings();
        }

        public ConfigurationRestore(ConfigurationRestore info)
            : base(info) {
            RevisionId = info.RevisionId;
            // The restore settings are copied into a new object so the two configurations do not
            // share them.
            RestoreSettings = new RestoringSettings(info.RestoreSettings);
        }

        /// <summary>
        /// Устанавливает необходимые параметры для того, чтобы запустить восстановление
        /// </summary>
        /// <param name="filename">Полный путь к файлу в локальном хранилище</param>
        /// <param name="revisionId">Идентификатор восстанавливаемой резервной копии</param>
        /// <param name="operationType">Тип операции</param>
        /// <param name="recoveryType">Блок: Тип восстановления</param>
        /// <param name="isLastChain">признак восстановления из последней цепочки</param>
        public void SetRestoreParams(string filename, int revisionId, OperationType operationType,
            RestoreRecoveryType recoveryType, bool isLastChain) {
            StorageFile = filename;
            RevisionId = revisionId;
            OperationType = operationType;
            RestoreSettings.RecoveryMode = recoveryType;
            // Stop settings apply only when restoring from the last chain.
            RestoreSettings.UseStopSettings = isLastChain;
        }
    }
}
