namespace UmsForAgent {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// SOAP header that carries the session key issued at login. The proxies send it with every
    /// operation marked with SoapHeaderAttribute("AuthHeaderValue").
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://ws.service.example/", IsNullable=false)]
    public partial class AuthHeader : System.Web.Services.Protocols.SoapHeader {
        
        private System.Guid sessionKeyField;
        
        /// <remarks/>
        public System.Guid SessionKey {
            get {
                return this.sessionKeyField;
            }
            set {
                this.sessionKeyField = value;
            }
        }
    }
    
    /// <summary>
    /// Result of a service call. Type and FailReason carry the names of the shared ResultType and
    /// UmsFailReason values as text; RepoProxy2Common parses them back into the enums.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class OperationResultString {
        
        private int minutesToWaitField;
        
        private string failReasonField;
        
        private string typeField;
        
        /// <remarks/>
        public int MinutesToWait {
            get {
                return this.minutesToWaitField;
            }
            set {
                this.minutesToWaitField = value;
            }
        }
        
        /// <remarks/>
        public string FailReason {
            get {
                return this.failReasonField;
            }
            set {
                this.failReasonField = value;
            }
        }
        
        /// <remarks/>
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class OperationResultStringOfString : OperationResultString {
        
        private string dataField;
        
        /// <remarks/>
        public string Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class OperationResultStringOfBoolean : OperationResultString {
        
        private bool dataField;
        
        /// <remarks/>
        public bool Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class OperationResultString2OfString : OperationResultString {
        
        private string dataField;
        
        /// <remarks/>
        public string Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class AccountMessagesResponseString : OperationResultString {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class RegisterRevisionResponseString : OperationResultString {
        
        private bool isFirstRevisionField;
        
        private bool resumeField;
        
        private string repositoreServiceURLField;
        
        private string repositoreServiceUploadURLField;
        
        private string repositoreServiceDownloadHashlistUrlField;
        
        private int debugFlagsField;
        
        /// <remarks/>
        public bool IsFirstRevision {
            get {
                return this.isFirstRevisionField;
            }
            set {
                this.isFirstRevisionField = value;
            }
        }
        
        /// <remarks/>
        public bool Resume {
            get {
                return this.resumeField;
            }
            set {
                this.resumeField = value;
            }
        }
        
        /// <remarks/>
        public string RepositoreServiceURL {
            get {
                return this.repositoreServiceURLField;
            }
            set {
                this.repositoreServiceURLField = value;
            }
        }
        
        /// <remarks/>
        public string RepositoreServiceUploadURL {
            get {
                return this.repositoreServiceUploadURLField;
            }
            set {
                this.repositoreServiceUploadURLField = value;
            }
        }
        
        /// <remarks/>
        public string RepositoreServiceDownloadHashlistUrl {
            get {
                return this.repositoreServiceDownloadHashlistUrlField;
            }
            set {
                this.repositoreServiceDownloadHashlistUrlField = value;
            }
        }
        
        /// <remarks/>
        public int DebugFlags {
            get {
                return this.debugFlagsField;
            }
            set {
                this.debugFlagsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class EnqueueEmailResultString : OperationResultString {
        
        private string messageField;
        
        /// <remarks/>
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class UserInfoResponseString : OperationResultString {
        
        private UserInfoForAgentOfQuotaValuesInfoString userField;
        
        /// <remarks/>
        public UserInfoForAgentOfQuotaValuesInfoString User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class UserInfoLiteResponseString : OperationResultString {
        
        private UserInfoForAgentOfQuotaValuesInfoLiteString userField;
        
        /// <remarks/>
        public UserInfoForAgentOfQuotaValuesInfoLiteString User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class UserInfo2ResponseString : OperationResultString {
        
        private UserInfoForAgent2String dataField;
        
        /// <remarks/>
        public UserInfoForAgent2String Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class OperationResultString2OfRegisterRevisionAResponse : OperationResultString {
        
        private RegisterRevisionAResponse dataField;
        
        /// <remarks/>
        public RegisterRevisionAResponse Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class OperationResultString2OfCommitRevDataString : OperationResultString {
        
        private CommitRevDataString dataField;
        
        /// <remarks/>
        public CommitRevDataString Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class OperationResultString2OfArrayOfDbDataFilesInfo : OperationResultString {
        
        private DbDataFilesInfo[] dataField;
        
        /// <remarks/>
        public DbDataFilesInfo[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class OperationResultString2OfDownloadListInfoString : OperationResultString {
        
        private DownloadListInfoString dataField;
        
        /// <remarks/>
        public DownloadListInfoString Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class OperationResultString2OfListOfSqlServerInfoADString : OperationResultString {
        
        private System.Collections.Generic.List<SqlServerInfoADString> dataField;
        
        /// <remarks/>
        public System.Collections.Generic.List<SqlServerInfoADString> Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class OperationResultString2OfListOfRevisionInfoADString : OperationResultString {
        
        private System.Collections.Generic.List<RevisionInfoADString> dataField;
        
        /// <remarks/>
        public System.Collections.Generic.List<RevisionInfoADString> Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class OperationResultString2OfBulkDownloadRevsDataString : OperationResultString {
        
        private BulkDownloadRevsDataString dataField;
        
        /// <remarks/>
        public BulkDownloadRevsDataString Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class OperationResultString2OfArrayOfRev2BlobString : OperationResultString {
        
        private Rev2BlobString[] dataField;
        
        /// <remarks/>
        public Rev2BlobString[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class OperationResultString2OfContainerInfo : OperationResultString {
        
        private ContainerInfo dataField;
        
        /// <remarks/>
        public ContainerInfo Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class OperationResultString2OfArrayOfStartUploadingFilesResult_File : OperationResultString {
        
        private StartUploadingFilesResult_File[] dataField;
        
        /// <remarks/>
        public StartUploadingFilesResult_File[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class OperationResultString2OfArrayOfUploadedFileForDownloadString : OperationResultString {
        
        private UploadedFileForDownloadString[] dataField;
        
        /// <remarks/>
        public UploadedFileForDownloadString[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class OperationResultString2OfArrayOfFileServerInfo : OperationResultString {
        
        private FileServerInfo[] dataField;
        
        /// <remarks/>
        public FileServerInfo[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class OperationResultString2OfArrayOfDownloadedFileInfo : OperationResultString {
        
        private DownloadedFileInfo[] dataField;
        
        /// <remarks/>
        public DownloadedFileInfo[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class OperationResultString2OfArrayOfStorageInfo : OperationResultString {
        
        private StorageInfo[] dataField;
        
        /// <remarks/>
        public StorageInfo[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dbvault.example/")]
    public partial class OperationResultString2OfVersionApplicabilityString : OperationResultString {
        
        private VersionApplicabilityString dataField;
        
        /// <remarks/>
        public VersionApplicabilityString Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dbvault.example/")]
    public partial class OperationResultString2OfHubDetailsString : OperationResultString {
        
        private HubDetailsString dataField;
        
        /// <remarks/>
        public HubDetailsString Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class RegisteredRevisionInfo {
        
        private System.Guid revisionIdField;
        
        private System.DateTime backupCreationStartedField;
        
        private System.DateTime backupCreationEndedField;
        
        private long timeZoneOffsetField;
        
        private RevBackupType backupTypeField;
        
        private string fileSetInfoField;
        
        private System.DateTime expirationDateField;
        
        /// <remarks/>
        public System.Guid RevisionId {
            get {
                return this.revisionIdField;
            }
            set {
                this.revisionIdField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime BackupCreationStarted {
            get {
                return this.backupCreationStartedField;
            }
            set {
                this.backupCreationStartedField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime BackupCreationEnded {
            get {
                return this.backupCreationEndedField;
            }
            set {
                this.backupCreationEndedField = value;
            }
        }
        
        /// <remarks/>
        public long TimeZoneOffset {
            get {
                return this.timeZoneOffsetField;
            }
            set {
                this.timeZoneOffsetField = value;
            }
        }
        
        /// <remarks/>
        public RevBackupType BackupType {
            get {
                return this.backupTypeField;
            }
            set {
                this.backupTypeField = value;
            }
        }
        
        /// <remarks/>
        public string FileSetInfo {
            get {
                return this.fileSetInfoField;
            }
            set {
                this.fileSetInfoField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ExpirationDate {
            get {
                return this.expirationDateField;
            }
            set {
                this.expirationDateField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class RegisteredRevisionInfoA {
        
        private string sqlServerNameField;
        
        private string databaseNameField;
        
        private System.Guid revisionIdField;
        
        private System.DateTime backupCreationStartedField;
        
        private System.DateTime backupCreationEndedField;
        
        private long backupSizeField;
        
        private long dataSizeField;
        
        private long timeZoneOffsetField;
        
        private System.DateTime expirationDateField;
        
        private string fileSetInfoField;
        
        private byte[] passphraseHashField;
        
        private string backupScheduleNameField;
        
        private bool compressedField;
        
        private RevBackupType backupTypeField;
        
        private RevStorageType revStorageTypeField;
        
        private string sQLServerEditionField;
        
        private string sQLServerVersionField;
        
        private System.Nullable<System.DateTime> nextBackupTimeField;
        
        /// <remarks/>
        public string SqlServerName {
            get {
                return this.sqlServerNameField;
            }
            set {
                this.sqlServerNameField = value;
            }
        }
        
        /// <remarks/>
        public string DatabaseName {
            get {
                return this.databaseNameField;
            }
            set {
                this.databaseNameField = value;
            }
        }
        
        /// <remarks/>
        public System.Guid RevisionId {
            get {
                return this.revisionIdField;
            }
            set {
                this.revisionIdField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime BackupCreationStarted {
            get {
                return this.backupCreationStartedField;
            }
            set {
                this.backupCreationStartedField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime BackupCreationEnded {
            get {
                return this.backupCreationEndedField;
            }
            set {
                this.backupCreationEndedField = value;
            }
        }
        
        /// <remarks/>
        public long BackupSize {
            get {
                return this.backupSizeField;
            }
            set {
                this.backupSizeField = value;
            }
        }
        
        /// <remarks/>
        public long DataSize {
            get {
                return this.dataSizeField;
            }
            set {
                this.dataSizeField = value;
            }
        }
        
        /// <remarks/>
        public long TimeZoneOffset {
            get {
                return this.timeZoneOffsetField;
            }
            set {
                this.timeZoneOffsetField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ExpirationDate {
            get {
                return this.expirationDateField;
            }
            set {
                this.expirationDateField = value;
            }
        }
        
        /// <remarks/>
        public string FileSetInfo {
            get {
                return this.fileSetInfoField;
            }
            set {
                this.fileSetInfoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] PassphraseHash {
            get {
                return this.passphraseHashField;
            }
            set {
                this.passphraseHashField = value;
            }
        }
        
        /// <remarks/>
        public string BackupScheduleName {
            get {
                return this.backupScheduleNameField;
            }
            set {
                this.backupScheduleNameField = value;
            }
        }
        
        /// <remarks/>
        public bool Compressed {
            get {
                return this.compressedField;
            }
            set {
                this.compressedField = value;
            }
        }
        
        /// <remarks/>
        public RevBackupType BackupType {
            get {
                return this.backupTypeField;
            }
            set {
                this.backupTypeField = value;
            }
        }
        
        /// <remarks/>
        public RevStorageType RevStorageType {
            get {
                return this.revStorageTypeField;
            }
            set {
                this.revStorageTypeField = value;
            }
        }
        
        /// <remarks/>
        public string SQLServerEdition {
            get {
                return this.sQLServerEditionField;
            }
            set {
                this.sQLServerEditionField = value;
            }
        }
        
        /// <remarks/>
        public string SQLServerVersion {
            get {
                return this.sQLServerVersionField;
            }
            set {
                this.sQLServerVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> NextBackupTime {
            get {
                return this.nextBackupTimeField;
            }
            set {
                this.nextBackupTimeField = value;
            }
        }
    }
    
    /// <summary>
    /// Where an Azure upload of a registered revision goes: SasKey is the address of the storage
    /// container with its shared access signature, BlobId the name of the revision's blob in it.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class RegisterRevisionAResponse {
        
        private bool isFirstRevisionField;
        
        private bool resumeField;
        
        private int storageIdField;
        
        private string sasKeyField;
        
        private string blobIdField;
        
        /// <remarks/>
        public bool IsFirstRevision {
            get {
                return this.isFirstRevisionField;
            }
            set {
                this.isFirstRevisionField = value;
            }
        }
        
        /// <remarks/>
        public bool Resume {
            get {
                return this.resumeField;
            }
            set {
                this.resumeField = value;
            }
        }
        
        /// <remarks/>
        public int StorageId {
            get {
                return this.storageIdField;
            }
            set {
                this.storageIdField = value;
            }
        }
        
        /// <remarks/>
        public string SasKey {
            get {
                return this.sasKeyField;
            }
            set {
                this.sasKeyField = value;
            }
        }
        
        /// <remarks/>
        public string BlobId {
            get {
                return this.blobIdField;
            }
            set {
                this.blobIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class CommitRevDataString {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class SqlServerInfo {
        
        private string sQLServerNameField;
        
        private string sQLServerDisplayNameField;
        
        private string sQLServerEditionField;
        
        private string sQLServerVersionField;
        
        /// <remarks/>
        public string SQLServerName {
            get {
                return this.sQLServerNameField;
            }
            set {
                this.sQLServerNameField = value;
            }
        }
        
        /// <remarks/>
        public string SQLServerDisplayName {
            get {
                return this.sQLServerDisplayNameField;
            }
            set {
                this.sQLServerDisplayNameField = value;
            }
        }
        
        /// <remarks/>
        public string SQLServerEdition {
            get {
                return this.sQLServerEditionField;
            }
            set {
                this.sQLServerEditionField = value;
            }
        }
        
        /// <remarks/>
        public string SQLServerVersion {
            get {
                return this.sQLServerVersionField;
            }
            set {
                this.sQLServerVersionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class NamedProperty {
        
        private string nameField;
        
        private string valueField;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class DbDataFilesInfo {
        
        private int databaseIdField;
        
        private string databaseNameField;
        
        private string sqlServerNameField;
        
        private string dataFilesXmlField;
        
        /// <remarks/>
        public int DatabaseId {
            get {
                return this.databaseIdField;
            }
            set {
                this.databaseIdField = value;
            }
        }
        
        /// <remarks/>
        public string DatabaseName {
            get {
                return this.databaseNameField;
            }
            set {
                this.databaseNameField = value;
            }
        }
        
        /// <remarks/>
        public string SqlServerName {
            get {
                return this.sqlServerNameField;
            }
            set {
                this.sqlServerNameField = value;
            }
        }
        
        /// <remarks/>
        public string DataFilesXml {
            get {
                return this.dataFilesXmlField;
            }
            set {
                this.dataFilesXmlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class UserInfoForAgentOfQuotaValuesInfoString {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class UserInfoForAgentOfQuotaValuesInfoLiteString {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class UserInfoForAgent2String {
        
        private int accountIdField;
        
        private string statusField;
        
        private string agentStatusField;
        
        private bool isSLAAcceptedField;
        
        private bool isPaidField;
        
        private bool isBasicField;
        
        private string firstNameField;
        
        private string lastNameField;
        
        private string companyNameField;
        
        private string emailField;
        
        private string agentStorageTypeField;
        
        private int agentStorageIdField;
        
        private int diskSpaceThresholdField;
        
        private int diskSpaceThresholdNonStrictField;
        
        private long usedDiskSpaceField;
        
        private int numberOfActiveAgentsField;
        
        private System.DateTime accountInfoTimeStampField;
        
        private PlanForAgentString currentPlanField;
        
        private System.Collections.Generic.List<PlanForAgentString> previousPlansField;
        
        /// <remarks/>
        public int AccountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        /// <remarks/>
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public string AgentStatus {
            get {
                return this.agentStatusField;
            }
            set {
                this.agentStatusField = value;
            }
        }
        
        /// <remarks/>
        public bool IsSLAAccepted {
            get {
                return this.isSLAAcceptedField;
            }
            set {
                this.isSLAAcceptedField = value;
            }
        }
        
        /// <remarks/>
        public bool IsPaid {
            get {
                return this.isPaidField;
            }
            set {
                this.isPaidField = value;
            }
        }
        
        /// <remarks/>
        public bool IsBasic {
            get {
                return this.isBasicField;
            }
            set {
                this.isBasicField = value;
            }
        }
        
        /// <remarks/>
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        /// <remarks/>
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                this.lastNameField = value;
            }
        }
        
        /// <remarks/>
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
            }
        }
        
        /// <remarks/>
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public string AgentStorageType {
            get {
                return this.agentStorageTypeField;
            }
            set {
                this.agentStorageTypeField = value;
            }
        }
        
        /// <remarks/>
        public int AgentStorageId {
            get {
                return this.agentStorageIdField;
            }
            set {
                this.agentStorageIdField = value;
            }
        }
        
        /// <remarks/>
        public int DiskSpaceThreshold {
            get {
                return this.diskSpaceThresholdField;
            }
            set {
                this.diskSpaceThresholdField = value;
            }
        }
        
        /// <remarks/>
        public int DiskSpaceThresholdNonStrict {
            get {
                return this.diskSpaceThresholdNonStrictField;
            }
            set {
                this.diskSpaceThresholdNonStrictField = value;
            }
        }
        
        /// <remarks/>
        public long UsedDiskSpace {
            get {
                return this.usedDiskSpaceField;
            }
            set {
                this.usedDiskSpaceField = value;
            }
        }
        
        /// <remarks/>
        public int NumberOfActiveAgents {
            get {
                return this.numberOfActiveAgentsField;
            }
            set {
                this.numberOfActiveAgentsField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime AccountInfoTimeStamp {
            get {
                return this.accountInfoTimeStampField;
            }
            set {
                this.accountInfoTimeStampField = value;
            }
        }
        
        /// <remarks/>
        public PlanForAgentString CurrentPlan {
            get {
                return this.currentPlanField;
            }
            set {
                this.currentPlanField = value;
            }
        }
        
        /// <remarks/>
        public System.Collections.Generic.List<PlanForAgentString> PreviousPlans {
            get {
                return this.previousPlansField;
            }
            set {
                this.previousPlansField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class PlanForAgentString {
        
        private int planIdField;
        
        private string planNameField;
        
        private string paymentTypeField;
        
        private bool isTrialField;
        
        private System.Nullable<System.DateTime> trialStartDateField;
        
        private System.Nullable<System.DateTime> periodEndDateField;
        
        private System.Nullable<System.DateTime> gracePeriodEndDateField;
        
        private System.Collections.Generic.List<QuotaValuesInfoLiteString> quotasField;
        
        /// <remarks/>
        public int PlanId {
            get {
                return this.planIdField;
            }
            set {
                this.planIdField = value;
            }
        }
        
        /// <remarks/>
        public string PlanName {
            get {
                return this.planNameField;
            }
            set {
                this.planNameField = value;
            }
        }
        
        /// <remarks/>
        public string PaymentType {
            get {
                return this.paymentTypeField;
            }
            set {
                this.paymentTypeField = value;
            }
        }
        
        /// <remarks/>
        public bool IsTrial {
            get {
                return this.isTrialField;
            }
            set {
                this.isTrialField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> TrialStartDate {
            get {
                return this.trialStartDateField;
            }
            set {
                this.trialStartDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> PeriodEndDate {
            get {
                return this.periodEndDateField;
            }
            set {
                this.periodEndDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> GracePeriodEndDate {
            get {
                return this.gracePeriodEndDateField;
            }
            set {
                this.gracePeriodEndDateField = value;
            }
        }
        
        /// <remarks/>
        public System.Collections.Generic.List<QuotaValuesInfoLiteString> Quotas {
            get {
                return this.quotasField;
            }
            set {
                this.quotasField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public partial class QuotaValuesInfoLiteString {
        
        private string quotaCodeField;
        
        private string quotaNameField;
        
        private long quotaSizeField;
        
        private string quotaSizeTypeField;
        
        /// <remarks/>
        public string QuotaCode {
            get {
                return this.quotaCodeField;
            }
            set {
                this.quotaCodeField = value;
            }
        }
        
        /// <remarks/>
        public string QuotaName {
            get {
                return this.quotaNameField;
            }
            set {
                this.quotaNameField = value;
            }
        }
        
        /// <remarks/>
        public long QuotaSize {
            get {
                return this.quotaSizeField;
            }
            set {
                this.quotaSizeField = value;
            }
        }
        
        /// <remarks/>
        public string QuotaSizeType {
            get {
                return this.quotaSizeTypeField;
            }
            set {
                this.quotaSizeTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class DownloadListInfoString {
        
        private string statusField;
        
        private string repositoryURLField;
        
        private string downloadKeyField;
        
        /// <remarks/>
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public string RepositoryURL {
            get {
                return this.repositoryURLField;
            }
            set {
                this.repositoryURLField = value;
            }
        }
        
        /// <remarks/>
        public string DownloadKey {
            get {
                return this.downloadKeyField;
            }
            set {
                this.downloadKeyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class SqlServerInfoADString {
        
        private int idField;
        
        private string displayNameField;
        
        private System.Guid agentIdField;
        
        private System.Collections.Generic.List<DatabaseInfoADString> databasesField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        /// <remarks/>
        public System.Guid AgentId {
            get {
                return this.agentIdField;
            }
            set {
                this.agentIdField = value;
            }
        }
        
        /// <remarks/>
        public System.Collections.Generic.List<DatabaseInfoADString> Databases {
            get {
                return this.databasesField;
            }
            set {
                this.databasesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class DatabaseInfoADString {
        
        private int idField;
        
        private string databaseNameField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string DatabaseName {
            get {
                return this.databaseNameField;
            }
            set {
                this.databaseNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class RevisionInfoADString {
        
        private System.Guid revisionIdField;
        
        private System.DateTime backupCreationStartedField;
        
        private long visibleDataSizeField;
        
        private string backupTypeField;
        
        private string storageTypeField;
        
        private int storageIdField;
        
        private string blobIdField;
        
        /// <remarks/>
        public System.Guid RevisionId {
            get {
                return this.revisionIdField;
            }
            set {
                this.revisionIdField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime BackupCreationStarted {
            get {
                return this.backupCreationStartedField;
            }
            set {
                this.backupCreationStartedField = value;
            }
        }
        
        /// <remarks/>
        public long VisibleDataSize {
            get {
                return this.visibleDataSizeField;
            }
            set {
                this.visibleDataSizeField = value;
            }
        }
        
        /// <remarks/>
        public string BackupType {
            get {
                return this.backupTypeField;
            }
            set {
                this.backupTypeField = value;
            }
        }
        
        /// <remarks/>
        public string StorageType {
            get {
                return this.storageTypeField;
            }
            set {
                this.storageTypeField = value;
            }
        }
        
        /// <remarks/>
        public int StorageId {
            get {
                return this.storageIdField;
            }
            set {
                this.storageIdField = value;
            }
        }
        
        /// <remarks/>
        public string BlobId {
            get {
                return this.blobIdField;
            }
            set {
                this.blobIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class BulkDownloadRevsDataString {
        
        private System.Collections.Generic.List<RevisionInfoAD2String> revisionsField;
        
        /// <remarks/>
        public System.Collections.Generic.List<RevisionInfoAD2String> Revisions {
            get {
                return this.revisionsField;
            }
            set {
                this.revisionsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class RevisionInfoAD2String {
        
        private System.Guid revisionIdField;
        
        private System.Guid agentIdField;
        
        private int databaseIdField;
        
        private string databaseNameField;
        
        private string sqlServerNameField;
        
        private System.DateTime backupCreationStartedField;
        
        private long backupSizeField;
        
        private long visibleDataSizeField;
        
        private string backupTypeField;
        
        private string storageTypeField;
        
        private int storageIdField;
        
        private string blobIdField;
        
        private string statusField;
        
        /// <remarks/>
        public System.Guid RevisionId {
            get {
                return this.revisionIdField;
            }
            set {
                this.revisionIdField = value;
            }
        }
        
        /// <remarks/>
        public System.Guid AgentId {
            get {
                return this.agentIdField;
            }
            set {
                this.agentIdField = value;
            }
        }
        
        /// <remarks/>
        public int DatabaseId {
            get {
                return this.databaseIdField;
            }
            set {
                this.databaseIdField = value;
            }
        }
        
        /// <remarks/>
        public string DatabaseName {
            get {
                return this.databaseNameField;
            }
            set {
                this.databaseNameField = value;
            }
        }
        
        /// <remarks/>
        public string SqlServerName {
            get {
                return this.sqlServerNameField;
            }
            set {
                this.sqlServerNameField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime BackupCreationStarted {
            get {
                return this.backupCreationStartedField;
            }
            set {
                this.backupCreationStartedField = value;
            }
        }
        
        /// <remarks/>
        public long BackupSize {
            get {
                return this.backupSizeField;
            }
            set {
                this.backupSizeField = value;
            }
        }
        
        /// <remarks/>
        public long VisibleDataSize {
            get {
                return this.visibleDataSizeField;
            }
            set {
                this.visibleDataSizeField = value;
            }
        }
        
        /// <remarks/>
        public string BackupType {
            get {
                return this.backupTypeField;
            }
            set {
                this.backupTypeField = value;
            }
        }
        
        /// <remarks/>
        public string StorageType {
            get {
                return this.storageTypeField;
            }
            set {
                this.storageTypeField = value;
            }
        }
        
        /// <remarks/>
        public int StorageId {
            get {
                return this.storageIdField;
            }
            set {
                this.storageIdField = value;
            }
        }
        
        /// <remarks/>
        public string BlobId {
            get {
                return this.blobIdField;
            }
            set {
                this.blobIdField = value;
            }
        }
        
        /// <remarks/>
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class Rev2BlobString {
        
        private System.Guid revisionIdField;
        
        private int databaseIdField;
        
        private System.DateTime backupCreationStartedField;
        
        private long dataSizeField;
        
        private string backupTypeField;
        
        private string storageTypeField;
        
        private int storageIdField;
        
        private string blobIdField;
        
        /// <remarks/>
        public System.Guid RevisionId {
            get {
                return this.revisionIdField;
            }
            set {
                this.revisionIdField = value;
            }
        }
        
        /// <remarks/>
        public int DatabaseId {
            get {
                return this.databaseIdField;
            }
            set {
                this.databaseIdField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime BackupCreationStarted {
            get {
                return this.backupCreationStartedField;
            }
            set {
                this.backupCreationStartedField = value;
            }
        }
        
        /// <remarks/>
        public long DataSize {
            get {
                return this.dataSizeField;
            }
            set {
                this.dataSizeField = value;
            }
        }
        
        /// <remarks/>
        public string BackupType {
            get {
                return this.backupTypeField;
            }
            set {
                this.backupTypeField = value;
            }
        }
        
        /// <remarks/>
        public string StorageType {
            get {
                return this.storageTypeField;
            }
            set {
                this.storageTypeField = value;
            }
        }
        
        /// <remarks/>
        public int StorageId {
            get {
                return this.storageIdField;
            }
            set {
                this.storageIdField = value;
            }
        }
        
        /// <remarks/>
        public string BlobId {
            get {
                return this.blobIdField;
            }
            set {
                this.blobIdField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public partial class ContainerInfo {
        
        private int storageIdField;
        
        private string urlField;
        
        /// <remarks/>
        public int StorageId {
            get {
                return this.storageIdField;
            }
            set {
                this.storageIdField = value;
            }
        }
        
        /// <remarks/>
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class FileForUpload {
        
        private string fullNameField;
        
        private System.DateTime lastModifiedField;
        
        private long sizeField;
        
        private bool compressedField;
        
        private string passphraseHashField;
        
        /// <remarks/>
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastModified {
            get {
                return this.lastModifiedField;
            }
            set {
                this.lastModifiedField = value;
            }
        }
        
        /// <remarks/>
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        /// <remarks/>
        public bool Compressed {
            get {
                return this.compressedField;
            }
            set {
                this.compressedField = value;
            }
        }
        
        /// <remarks/>
        public string PassphraseHash {
            get {
                return this.passphraseHashField;
            }
            set {
                this.passphraseHashField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class FileForUpload2 {
        
        private string fullNameField;
        
        private System.DateTime lastModifiedField;
        
        private long sizeField;
        
        private bool compressedField;
        
        private string passphraseHashField;
        
        private string permissionsField;
        
        private int attributesField;
        
        /// <remarks/>
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastModified {
            get {
                return this.lastModifiedField;
            }
            set {
                this.lastModifiedField = value;
            }
        }
        
        /// <remarks/>
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        /// <remarks/>
        public bool Compressed {
            get {
                return this.compressedField;
            }
            set {
                this.compressedField = value;
            }
        }
        
        /// <remarks/>
        public string PassphraseHash {
            get {
                return this.passphraseHashField;
            }
            set {
                this.passphraseHashField = value;
            }
        }
        
        /// <remarks/>
        public string Permissions {
            get {
                return this.permissionsField;
            }
            set {
                this.permissionsField = value;
            }
        }
        
        /// <remarks/>
        public int Attributes {
            get {
                return this.attributesField;
            }
            set {
                this.attributesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class StartUploadingFilesResult_File {
        
        private int storageIdField;
        
        private string blobIdField;
        
        private bool wasUploadedField;
        
        /// <remarks/>
        public int StorageId {
            get {
                return this.storageIdField;
            }
            set {
                this.storageIdField = value;
            }
        }
        
        /// <remarks/>
        public string BlobId {
            get {
                return this.blobIdField;
            }
            set {
                this.blobIdField = value;
            }
        }
        
        /// <remarks/>
        public bool WasUploaded {
            get {
                return this.wasUploadedField;
            }
            set {
                this.wasUploadedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class CommittedFile {
        
        private string fullNameField;
        
        private string blobNameField;
        
        private long hashField;
        
        /// <remarks/>
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        /// <remarks/>
        public string BlobName {
            get {
                return this.blobNameField;
            }
            set {
                this.blobNameField = value;
            }
        }
        
        /// <remarks/>
        public long Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class UploadedFileForDownloadString {
        
        private int idField;
        
        private string treeIdField;
        
        private string nameField;
        
        private System.DateTime lastModifiedUtcField;
        
        private long originalSizeField;
        
        private string entityTypeField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string TreeId {
            get {
                return this.treeIdField;
            }
            set {
                this.treeIdField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastModifiedUtc {
            get {
                return this.lastModifiedUtcField;
            }
            set {
                this.lastModifiedUtcField = value;
            }
        }
        
        /// <remarks/>
        public long OriginalSize {
            get {
                return this.originalSizeField;
            }
            set {
                this.originalSizeField = value;
            }
        }
        
        /// <remarks/>
        public string EntityType {
            get {
                return this.entityTypeField;
            }
            set {
                this.entityTypeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class FileServerInfo {
        
        private System.Guid agentIdField;
        
        private string displayNameField;
        
        /// <remarks/>
        public System.Guid AgentId {
            get {
                return this.agentIdField;
            }
            set {
                this.agentIdField = value;
            }
        }
        
        /// <remarks/>
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class DownloadedFileInfo {
        
        private string fullNameField;
        
        private int storageIdField;
        
        private string blobIdField;
        
        private long sizeField;
        
        private System.DateTime lastModifiedField;
        
        private bool compressedField;
        
        private string passphraseHashField;
        
        private int attributesField;
        
        /// <remarks/>
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        /// <remarks/>
        public int StorageId {
            get {
                return this.storageIdField;
            }
            set {
                this.storageIdField = value;
            }
        }
        
        /// <remarks/>
        public string BlobId {
            get {
                return this.blobIdField;
            }
            set {
                this.blobIdField = value;
            }
        }
        
        /// <remarks/>
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastModified {
            get {
                return this.lastModifiedField;
            }
            set {
                this.lastModifiedField = value;
            }
        }
        
        /// <remarks/>
        public bool Compressed {
            get {
                return this.compressedField;
            }
            set {
                this.compressedField = value;
            }
        }
        
        /// <remarks/>
        public string PassphraseHash {
            get {
                return this.passphraseHashField;
            }
            set {
                this.passphraseHashField = value;
            }
        }
        
        /// <remarks/>
        public int Attributes {
            get {
                return this.attributesField;
            }
            set {
                this.attributesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.vendor.example/")]
    public partial class StorageInfo {
        
        private int idField;
        
        private string nameField;
        
        private bool isSelectedField;
        
        private int uploadSpeedField;
        
        private int downloadSpeedField;
        
        private string serviceContainerUrlField;
        
        private string testBlobNameField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public bool IsSelected {
            get {
                return this.isSelectedField;
            }
            set {
                this.isSelectedField = value;
            }
        }
        
        /// <remarks/>
        public int UploadSpeed {
            get {
                return this.uploadSpeedField;
            }
            set {
                this.uploadSpeedField = value;
            }
        }
        
        /// <remarks/>
        public int DownloadSpeed {
            get {
                return this.downloadSpeedField;
            }
            set {
                this.downloadSpeedField = value;
            }
        }
        
        /// <remarks/>
        public string ServiceContainerUrl {
            get {
                return this.serviceContainerUrlField;
            }
            set {
                this.serviceContainerUrlField = value;
            }
        }
        
        /// <remarks/>
        public string TestBlobName {
            get {
                return this.testBlobNameField;
            }
            set {
                this.testBlobNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dbvault.example/")]
    public partial class SpeedTestStorageInfo {
        
        private int idField;
        
        private long sizeField;
        
        private int uploadSpeedField;
        
        private int downloadSpeedField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        /// <remarks/>
        public int UploadSpeed {
            get {
                return this.uploadSpeedField;
            }
            set {
                this.uploadSpeedField = value;
            }
        }
        
        /// <remarks/>
        public int DownloadSpeed {
            get {
                return this.downloadSpeedField;
            }
            set {
                this.downloadSpeedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dbvault.example/")]
    public partial class ChecksumInfo {
        
        private System.Guid revisionIdField;
        
        private long checksumField;
        
        private bool corruptedField;
        
        /// <remarks/>
        public System.Guid RevisionId {
            get {
                return this.revisionIdField;
            }
            set {
                this.revisionIdField = value;
            }
        }
        
        /// <remarks/>
        public long Checksum {
            get {
                return this.checksumField;
            }
            set {
                this.checksumField = value;
            }
        }
        
        /// <remarks/>
        public bool Corrupted {
            get {
                return this.corruptedField;
            }
            set {
                this.corruptedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dbvault.example/")]
    public partial class VersionApplicabilityString {
        
        private string severityField;
        
        private bool canBeDismissedField;
        
        private string additionalUrlField;
        
        /// <remarks/>
        public string Severity {
            get {
                return this.severityField;
            }
            set {
                this.severityField = value;
            }
        }
        
        /// <remarks/>
        public bool CanBeDismissed {
            get {
                return this.canBeDismissedField;
            }
            set {
                this.canBeDismissedField = value;
            }
        }
        
        /// <remarks/>
        public string AdditionalUrl {
            get {
                return this.additionalUrlField;
            }
            set {
                this.additionalUrlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dbvault.example/")]
    public partial class HubDetailsString {
        
        private string nameField;
        
        private string urlField;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public enum RevBackupType {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Full,
        
        /// <remarks/>
        Differential,
        
        /// <remarks/>
        TransactionLog,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evrotro.net/")]
    public enum RevStorageType {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        AllFragments,
        
        /// <remarks/>
        ChangedFragments,
        
        /// <remarks/>
        Stream,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.agentservice.example/")]
    public enum RevRetrievingMode {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        AllNecessary,
        
        /// <remarks/>
        OnlyCurrent,
    }
}
