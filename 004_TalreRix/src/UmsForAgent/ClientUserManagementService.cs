namespace UmsForAgent {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlInclude(typeof(NamedProperty[]))]
    [System.Xml.Serialization.XmlInclude(typeof(UserInfoForAgentOfQuotaValuesInfoLiteString))]
    [System.Xml.Serialization.XmlInclude(typeof(UserInfoForAgentOfQuotaValuesInfoString))]
    [System.Web.Services.WebServiceBindingAttribute(Name="ClientUserManagementServiceSoap", Namespace="http://www.galvirenbackup.net/")]
    public partial class ClientUserManagementService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private AuthHeader authHeaderValueField;
        
        private System.Threading.SendOrPostCallback GetAccountMessagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback MarkAccountMessageAsReadOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterRevisionOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterRevisionAOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitRevisionAOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitRevisionBOperationCompleted;
        
        private System.Threading.SendOrPostCallback RollbackIncompleteRevisionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterDbOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterSqlServerOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExcludeDatabasesFromBackupScheduleOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserInfoForAgentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserInfoForAgent2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUserInfoForAgent3OperationCompleted;
        
        private System.Threading.SendOrPostCallback ComfirmSLAOperationCompleted;
        
        private System.Threading.SendOrPostCallback EnqueueSummaryReportEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback EnqueueCustomerErrorMessageEmailOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateServerInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback TestDbUploadPossibility2OperationCompleted;
        
        private System.Threading.SendOrPostCallback TestDbUploadPossibilityOperationCompleted;
        
        private System.Threading.SendOrPostCallback ValidateDbPassphrasesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ValidateRevisionPassphraseOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRevisionFileListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDataFilesForDbsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Upgrade_Agent_2_2OperationCompleted;
        
        private System.Threading.SendOrPostCallback PrepareBackupOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckBackupPreparationOperationCompleted;
        
        private System.Threading.SendOrPostCallback PrepareNextRevisionOperationCompleted;
        
        private System.Threading.SendOrPostCallback PrepareRevisionAfterDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAvailableSqlServersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAvailableRevisionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRevisionsForDownloadOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRevInfoForRestoreOperationCompleted;
        
        private System.Threading.SendOrPostCallback PrepareForUploadFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAzureCredentialsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetActiveContainerInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetContainerInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback StartUploadingFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback StartUploadingFilesAOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitUploadingFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitUploadingFilesAOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitUploadingFilesBOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitUploadingFilesCOperationCompleted;
        
        private System.Threading.SendOrPostCallback StopFilesUploadingOperationCompleted;
        
        private System.Threading.SendOrPostCallback MarkFilesAsDeletedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFolderContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServersWithFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFilesListForDownloadOperationCompleted;
        
        private System.Threading.SendOrPostCallback CanDownloadFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback MarkAllFilesAsDeletedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAvailableStoragesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveSpeedStatsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SelectStorageOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateUploadProgressOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendChecksumsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckVersionApplicabilityOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetNotificationHubDetailsOperationCompleted;
        
        public ClientUserManagementService() {
            this.Url = "http://localhost:3720/UserManagementService.asmx";
        }
        
        public AuthHeader AuthHeaderValue {
            get {
                return this.authHeaderValueField;
            }
            set {
                this.authHeaderValueField = value;
            }
        }
        
        public event GetAccountMessagesCompletedEventHandler GetAccountMessagesCompleted;
        
        public event MarkAccountMessageAsReadCompletedEventHandler MarkAccountMessageAsReadCompleted;
        
        public event RegisterRevisionCompletedEventHandler RegisterRevisionCompleted;
        
        public event RegisterRevisionACompletedEventHandler RegisterRevisionACompleted;
        
        public event CommitRevisionACompletedEventHandler CommitRevisionACompleted;
        
        public event CommitRevisionBCompletedEventHandler CommitRevisionBCompleted;
        
        public event RollbackIncompleteRevisionsCompletedEventHandler RollbackIncompleteRevisionsCompleted;
        
        public event RegisterDbCompletedEventHandler RegisterDbCompleted;
        
        public event RegisterSqlServerCompletedEventHandler RegisterSqlServerCompleted;
        
        public event ExcludeDatabasesFromBackupScheduleCompletedEventHandler ExcludeDatabasesFromBackupScheduleCompleted;
        
        public event GetUserInfoForAgentCompletedEventHandler GetUserInfoForAgentCompleted;
        
        public event GetUserInfoForAgent2CompletedEventHandler GetUserInfoForAgent2Completed;
        
        public event GetUserInfoForAgent3CompletedEventHandler GetUserInfoForAgent3Completed;
        
        public event ComfirmSLACompletedEventHandler ComfirmSLACompleted;
        
        public event EnqueueSummaryReportEmailCompletedEventHandler EnqueueSummaryReportEmailCompleted;
        
        public event EnqueueCustomerErrorMessageEmailCompletedEventHandler EnqueueCustomerErrorMessageEmailCompleted;
        
        public event UpdateServerInfoCompletedEventHandler UpdateServerInfoCompleted;
        
        public event TestDbUploadPossibility2CompletedEventHandler TestDbUploadPossibility2Completed;
        
        public event TestDbUploadPossibilityCompletedEventHandler TestDbUploadPossibilityCompleted;
    }
}
