namespace UmsForAgent {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <summary>
    /// Client of the authentication web service (AuthenticationService.asmx): login, handshake,
    /// activation, update checks and agent deactivation. Calls that act for a logged-in session
    /// send the session key from AuthHeaderValue as a SOAP header.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ClientAuthenticationSoap", Namespace="http://ws.service.example/")]
    public partial class ClientAuthentication : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private AuthHeader authHeaderValueField;
        
        /// <remarks/>
        public ClientAuthentication() {
            this.Url = "http://localhost:3720/AuthenticationService.asmx";
        }
        
        public AuthHeader AuthHeaderValue {
            get {
                return this.authHeaderValueField;
            }
            set {
                this.authHeaderValueField = value;
            }
        }
        
        /// <summary>
        /// Logs an agent in with the account's login and password. On success Token holds the session
        /// key that later calls send in AuthHeaderValue.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/Login", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginResultString Login(System.Guid agentId, string version, string login, string password) {
            object[] results = this.Invoke("Login", new object[] {
                        agentId,
                        version,
                        login,
                        password});
            return ((LoginResultString)(results[0]));
        }
        
        /// <summary>
        /// Logs in with login and password alone, for a client that has no agent id yet.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/LoginWithoutAgent", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginResultString LoginWithoutAgent(string version, string login, string password) {
            object[] results = this.Invoke("LoginWithoutAgent", new object[] {
                        version,
                        login,
                        password});
            return ((LoginResultString)(results[0]));
        }
        
        /// <summary>
        /// Logs an agent in with its token instead of a password; connectionReason tells the service
        /// what the session is for.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/LoginByKeyEx", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginResultString LoginByKeyEx(System.Guid agentId, string version, string token, bool loadBalancingAllowed, AgentConnectionReason connectionReason) {
            object[] results = this.Invoke("LoginByKeyEx", new object[] {
                        agentId,
                        version,
                        token,
                        loadBalancingAllowed,
                        connectionReason});
            return ((LoginResultString)(results[0]));
        }
        
        /// <summary>
        /// Reports the agent version and machine to the service after a login and returns the address of
        /// the user management service the session works with.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/AgentHandshake", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public HandshakeResponseString AgentHandshake(string agentVersion, ServerInfo serverInfo) {
            object[] results = this.Invoke("AgentHandshake", new object[] {
                        agentVersion,
                        serverInfo});
            return ((HandshakeResponseString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/Activate", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GuidMethodResultString Activate(string login, string password) {
            object[] results = this.Invoke("Activate", new object[] {
                        login,
                        password});
            return ((GuidMethodResultString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/Activate2", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserActivationResponseString Activate2(string login, string password, string version) {
            object[] results = this.Invoke("Activate2", new object[] {
                        login,
                        password,
                        version});
            return ((UserActivationResponseString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/Reactivate", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserActivationResponseString Reactivate(System.Guid agentId, string login, string password) {
            object[] results = this.Invoke("Reactivate", new object[] {
                        agentId,
                        login,
                        password});
            return ((UserActivationResponseString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/ActivateByKey2", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserActivationResponseString ActivateByKey2(string productKey, string version) {
            object[] results = this.Invoke("ActivateByKey2", new object[] {
                        productKey,
                        version});
            return ((UserActivationResponseString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/CreateAccount2", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CreateAccountResultString CreateAccount2(UserInfoForRegistration userInfo, string version) {
            object[] results = this.Invoke("CreateAccount2", new object[] {
                        userInfo,
                        version});
            return ((CreateAccountResultString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/CheckUpdates", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CheckUpdateResponseString CheckUpdates(System.Guid agentId, int productId, string agentVersion) {
            object[] results = this.Invoke("CheckUpdates", new object[] {
                        agentId,
                        productId,
                        agentVersion});
            return ((CheckUpdateResponseString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/CheckUpdates2", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CheckUpdateResponseString CheckUpdates2(System.Guid agentId, int productId, CheckUpdatesAgentInfo agentInfo) {
            object[] results = this.Invoke("CheckUpdates2", new object[] {
                        agentId,
                        productId,
                        agentInfo});
            return ((CheckUpdateResponseString)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/ResetUserPassword", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString ResetUserPassword(string email) {
            object[] results = this.Invoke("ResetUserPassword", new object[] {
                        email});
            return ((OperationResultString)(results[0]));
        }
        
        /// <summary>
        /// Returns in Data the token that LoginByKeyEx expects for this agent.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/GetTokenForAgent", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultStringOfString GetTokenForAgent(System.Guid agentId) {
            object[] results = this.Invoke("GetTokenForAgent", new object[] {
                        agentId});
            return ((OperationResultStringOfString)(results[0]));
        }
        
        /// <summary>
        /// Detaches the agent of the current session (AuthHeaderValue) from its account.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.service.example/Deactivate", RequestNamespace="http://ws.service.example/", ResponseNamespace="http://ws.service.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString Deactivate() {
            object[] results = this.Invoke("Deactivate", new object[0]);
            return ((OperationResultString)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class LoginResultString : OperationResultString {
        
        private System.Guid tokenField;
        
        private int clientIdField;
        
        private System.DateTime accountInfoTimeStampField;
        
        /// <remarks/>
        public System.Guid Token {
            get {
                return this.tokenField;
            }
            set {
                this.tokenField = value;
            }
        }
        
        /// <remarks/>
        public int ClientId {
            get {
                return this.clientIdField;
            }
            set {
                this.clientIdField = value;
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
    }
    
    /// <summary>
    /// Answer to AgentHandshake. DbgInfoParams, when set, is the XML of a debug information request.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class HandshakeResponseString : OperationResultString {
        
        private string userManagementServiceUrlField;
        
        private string dbgInfoParamsField;
        
        /// <remarks/>
        public string UserManagementServiceUrl {
            get {
                return this.userManagementServiceUrlField;
            }
            set {
                this.userManagementServiceUrlField = value;
            }
        }
        
        /// <remarks/>
        public string DbgInfoParams {
            get {
                return this.dbgInfoParamsField;
            }
            set {
                this.dbgInfoParamsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class UserActivationResponseString : OperationResultString {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class CreateAccountResultString : OperationResultString {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class CheckUpdateResponseString : OperationResultString {
        
        private NewVersionInfo versionInfoField;
        
        private bool needRetrieveDetailsField;
        
        /// <remarks/>
        public NewVersionInfo VersionInfo {
            get {
                return this.versionInfoField;
            }
            set {
                this.versionInfoField = value;
            }
        }
        
        /// <remarks/>
        public bool NeedRetrieveDetails {
            get {
                return this.needRetrieveDetailsField;
            }
            set {
                this.needRetrieveDetailsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class NewVersionInfo {
        
        private string newAgentVersionField;
        
        private string newAgentVersionURLField;
        
        private System.DateTime newAgentVersionBuildDateField;
        
        private System.DateTime yourAgentVersionBuildDateField;
        
        private bool canUploadRevisionsField;
        
        /// <remarks/>
        public string NewAgentVersion {
            get {
                return this.newAgentVersionField;
            }
            set {
                this.newAgentVersionField = value;
            }
        }
        
        /// <remarks/>
        public string NewAgentVersionURL {
            get {
                return this.newAgentVersionURLField;
            }
            set {
                this.newAgentVersionURLField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime NewAgentVersionBuildDate {
            get {
                return this.newAgentVersionBuildDateField;
            }
            set {
                this.newAgentVersionBuildDateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime YourAgentVersionBuildDate {
            get {
                return this.yourAgentVersionBuildDateField;
            }
            set {
                this.yourAgentVersionBuildDateField = value;
            }
        }
        
        /// <remarks/>
        public bool CanUploadRevisions {
            get {
                return this.canUploadRevisionsField;
            }
            set {
                this.canUploadRevisionsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class ServerInfo {
        
        private string serverNameField;
        
        private string oSVersionField;
        
        private string netVersionField;
        
        /// <remarks/>
        public string ServerName {
            get {
                return this.serverNameField;
            }
            set {
                this.serverNameField = value;
            }
        }
        
        /// <remarks/>
        public string OSVersion {
            get {
                return this.oSVersionField;
            }
            set {
                this.oSVersionField = value;
            }
        }
        
        /// <remarks/>
        public string NetVersion {
            get {
                return this.netVersionField;
            }
            set {
                this.netVersionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class CheckUpdatesAgentInfo {
        
        private string versionField;
        
        private int schedulesCountField;
        
        private int activeSchedulesCountField;
        
        /// <remarks/>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        public int SchedulesCount {
            get {
                return this.schedulesCountField;
            }
            set {
                this.schedulesCountField = value;
            }
        }
        
        /// <remarks/>
        public int ActiveSchedulesCount {
            get {
                return this.activeSchedulesCountField;
            }
            set {
                this.activeSchedulesCountField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public partial class UserInfoForRegistration {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.service.example/")]
    public enum AgentConnectionReason {
        
        /// <remarks/>
        Other,
        
        /// <remarks/>
        Regular,
        
        /// <remarks/>
        Settings,
        
        /// <remarks/>
        SelectStorage,
        
        /// <remarks/>
        Backup,
        
        /// <remarks/>
        BackupUpload,
        
        /// <remarks/>
        NonBackup,
        
        /// <remarks/>
        Download,
        
        /// <remarks/>
        ScheduledDownload,
        
        /// <remarks/>
        SyncFiles,
        
        /// <remarks/>
        FilesContinuousBackup,
        
        /// <remarks/>
        FilesContinuousDownload,
        
        /// <remarks/>
        CheckFtpConnection,
        
        /// <remarks/>
        SendNotification,
        
        /// <remarks/>
        ServiceAction,
        
        /// <remarks/>
        UserInfoUpdated,
    }
}
