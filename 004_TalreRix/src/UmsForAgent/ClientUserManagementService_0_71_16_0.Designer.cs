#pragma warning disable 1591

namespace UmsForAgent {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    public partial class ClientUserManagementService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/ExcludeDatabasesFromBackupSchedule", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString ExcludeDatabasesFromBackupSchedule(string sqlServerName, string[] databases) {
            object[] results = this.Invoke("ExcludeDatabasesFromBackupSchedule", new object[] {
                        sqlServerName,
                        databases});
            return (OperationResultString)(results[0]);
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginExcludeDatabasesFromBackupSchedule(string sqlServerName, string[] databases, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ExcludeDatabasesFromBackupSchedule", new object[] {
                        sqlServerName,
                        databases}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndExcludeDatabasesFromBackupSchedule(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void ExcludeDatabasesFromBackupScheduleAsync(string sqlServerName, string[] databases) {
            this.ExcludeDatabasesFromBackupScheduleAsync(sqlServerName, databases, null);
        }
        
        /// <remarks/>
        public void ExcludeDatabasesFromBackupScheduleAsync(string sqlServerName, string[] databases, object userState) {
            if ((this.ExcludeDatabasesFromBackupScheduleOperationCompleted == null)) {
                this.ExcludeDatabasesFromBackupScheduleOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExcludeDatabasesFromBackupScheduleOperationCompleted);
            }
            this.InvokeAsync("ExcludeDatabasesFromBackupSchedule", new object[] {
                        sqlServerName,
                        databases}, this.ExcludeDatabasesFromBackupScheduleOperationCompleted, userState);
        }
        
        private void OnExcludeDatabasesFromBackupScheduleOperationCompleted(object arg) {
            if ((this.ExcludeDatabasesFromBackupScheduleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExcludeDatabasesFromBackupScheduleCompleted(this, new ExcludeDatabasesFromBackupScheduleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/GetUserInfoForAgent", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserInfoResponseString GetUserInfoForAgent() {
            object[] results = this.Invoke("GetUserInfoForAgent", new object[0]);
            return ((UserInfoResponseString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetUserInfoForAgent(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUserInfoForAgent", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public UserInfoResponseString EndGetUserInfoForAgent(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UserInfoResponseString)(results[0]));
        }
        
        /// <remarks/>
        public void GetUserInfoForAgentAsync() {
            this.GetUserInfoForAgentAsync(null);
        }
        
        /// <remarks/>
        public void GetUserInfoForAgentAsync(object userState) {
            if ((this.GetUserInfoForAgentOperationCompleted == null)) {
                this.GetUserInfoForAgentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUserInfoForAgentOperationCompleted);
            }
            this.InvokeAsync("GetUserInfoForAgent", new object[0], this.GetUserInfoForAgentOperationCompleted, userState);
        }
        
        private void OnGetUserInfoForAgentOperationCompleted(object arg) {
            if ((this.GetUserInfoForAgentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUserInfoForAgentCompleted(this, new GetUserInfoForAgentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/GetUserInfoForAgent2", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserInfoLiteResponseString GetUserInfoForAgent2() {
            object[] results = this.Invoke("GetUserInfoForAgent2", new object[0]);
            return ((UserInfoLiteResponseString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetUserInfoForAgent2(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUserInfoForAgent2", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public UserInfoLiteResponseString EndGetUserInfoForAgent2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UserInfoLiteResponseString)(results[0]));
        }
        
        /// <remarks/>
        public void GetUserInfoForAgent2Async() {
            this.GetUserInfoForAgent2Async(null);
        }
        
        /// <remarks/>
        public void GetUserInfoForAgent2Async(object userState) {
            if ((this.GetUserInfoForAgent2OperationCompleted == null)) {
                this.GetUserInfoForAgent2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUserInfoForAgent2OperationCompleted);
            }
            this.InvokeAsync("GetUserInfoForAgent2", new object[0], this.GetUserInfoForAgent2OperationCompleted, userState);
        }
        
        private void OnGetUserInfoForAgent2OperationCompleted(object arg) {
            if ((this.GetUserInfoForAgent2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUserInfoForAgent2Completed(this, new GetUserInfoForAgent2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/GetUserInfoForAgent3", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserInfo2ResponseString GetUserInfoForAgent3() {
            object[] results = this.Invoke("GetUserInfoForAgent3", new object[0]);
            return ((UserInfo2ResponseString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetUserInfoForAgent3(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUserInfoForAgent3", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public UserInfo2ResponseString EndGetUserInfoForAgent3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UserInfo2ResponseString)(results[0]));
        }
        
        /// <remarks/>
        public void GetUserInfoForAgent3Async() {
            this.GetUserInfoForAgent3Async(null);
        }
        
        /// <remarks/>
        public void GetUserInfoForAgent3Async(object userState) {
            if ((this.GetUserInfoForAgent3OperationCompleted == null)) {
                this.GetUserInfoForAgent3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUserInfoForAgent3OperationCompleted);
            }
            this.InvokeAsync("GetUserInfoForAgent3", new object[0], this.GetUserInfoForAgent3OperationCompleted, userState);
        }
        
        private void OnGetUserInfoForAgent3OperationCompleted(object arg) {
            if ((this.GetUserInfoForAgent3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUserInfoForAgent3Completed(this, new GetUserInfoForAgent3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/ComfirmSLA", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString ComfirmSLA() {
            object[] results = this.Invoke("ComfirmSLA", new object[0]);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginComfirmSLA(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ComfirmSLA", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndComfirmSLA(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void ComfirmSLAAsync() {
            this.ComfirmSLAAsync(null);
        }
        
        /// <remarks/>
        public void ComfirmSLAAsync(object userState) {
            if ((this.ComfirmSLAOperationCompleted == null)) {
                this.ComfirmSLAOperationCompleted = new System.Threading.SendOrPostCallback(this.OnComfirmSLAOperationCompleted);
            }
            this.InvokeAsync("ComfirmSLA", new object[0], this.ComfirmSLAOperationCompleted, userState);
        }
        
        private void OnComfirmSLAOperationCompleted(object arg) {
            if ((this.ComfirmSLACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ComfirmSLACompleted(this, new ComfirmSLACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/EnqueueSummaryReportEmail", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EnqueueEmailResultString EnqueueSummaryReportEmail(string addressee, string subject, string body, int templateId) {
            object[] results = this.Invoke("EnqueueSummaryReportEmail", new object[] {
                        addressee,
                        subject,
                        body,
                        templateId});
            return ((EnqueueEmailResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEnqueueSummaryReportEmail(string addressee, string subject, string body, int templateId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EnqueueSummaryReportEmail", new object[] {
                        addressee,
                        subject,
                        body,
                        templateId}, callback, asyncState);
        }
        
        /// <remarks/>
        public EnqueueEmailResultString EndEnqueueSummaryReportEmail(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((EnqueueEmailResultString)(results[0]));
        }
        
        /// <remarks/>
        public void EnqueueSummaryReportEmailAsync(string addressee, string subject, string body, int templateId) {
            this.EnqueueSummaryReportEmailAsync(addressee, subject, body, templateId, null);
        }
        
        /// <remarks/>
        public void EnqueueSummaryReportEmailAsync(string addressee, string subject, string body, int templateId, object userState) {
            if ((this.EnqueueSummaryReportEmailOperationCompleted == null)) {
                this.EnqueueSummaryReportEmailOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEnqueueSummaryReportEmailOperationCompleted);
            }
            this.InvokeAsync("EnqueueSummaryReportEmail", new object[] {
                        addressee,
                        subject,
                        body,
                        templateId}, this.EnqueueSummaryReportEmailOperationCompleted, userState);
        }
        
        private void OnEnqueueSummaryReportEmailOperationCompleted(object arg) {
            if ((this.EnqueueSummaryReportEmailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EnqueueSummaryReportEmailCompleted(this, new EnqueueSummaryReportEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/EnqueueCustomerErrorMessageEmail", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EnqueueEmailResultString EnqueueCustomerErrorMessageEmail(string addressee, string subject, string body, int templateId) {
            object[] results = this.Invoke("EnqueueCustomerErrorMessageEmail", new object[] {
                        addressee,
                        subject,
                        body,
                        templateId});
            return ((EnqueueEmailResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEnqueueCustomerErrorMessageEmail(string addressee, string subject, string body, int templateId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EnqueueCustomerErrorMessageEmail", new object[] {
                        addressee,
                        subject,
                        body,
                        templateId}, callback, asyncState);
        }
        
        /// <remarks/>
        public EnqueueEmailResultString EndEnqueueCustomerErrorMessageEmail(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((EnqueueEmailResultString)(results[0]));
        }
        
        /// <remarks/>
        public void EnqueueCustomerErrorMessageEmailAsync(string addressee, string subject, string body, int templateId) {
            this.EnqueueCustomerErrorMessageEmailAsync(addressee, subject, body, templateId, null);
        }
        
        /// <remarks/>
        public void EnqueueCustomerErrorMessageEmailAsync(string addressee, string subject, string body, int templateId, object userState) {
            if ((this.EnqueueCustomerErrorMessageEmailOperationCompleted == null)) {
                this.EnqueueCustomerErrorMessageEmailOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEnqueueCustomerErrorMessageEmailOperationCompleted);
            }
            this.InvokeAsync("EnqueueCustomerErrorMessageEmail", new object[] {
                        addressee,
                        subject,
                        body,
                        templateId}, this.EnqueueCustomerErrorMessageEmailOperationCompleted, userState);
        }
        
        private void OnEnqueueCustomerErrorMessageEmailOperationCompleted(object arg) {
            if ((this.EnqueueCustomerErrorMessageEmailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EnqueueCustomerErrorMessageEmailCompleted(this, new EnqueueCustomerErrorMessageEmailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
			
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/UpdateServerInfo", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString UpdateServerInfo(string sqlServerName, NamedProperty[] properties) {
            object[] results = this.Invoke("UpdateServerInfo", new object[] {
                        sqlServerName,
                        properties});
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateServerInfo(string sqlServerName, NamedProperty[] properties, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateServerInfo", new object[] {
                        sqlServerName,
                        properties}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndUpdateServerInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void UpdateServerInfoAsync(string sqlServerName, NamedProperty[] properties) {
            this.UpdateServerInfoAsync(sqlServerName, properties, null);
        }
        
        /// <remarks/>
        public void UpdateServerInfoAsync(string sqlServerName, NamedProperty[] properties, object userState) {
            if ((this.UpdateServerInfoOperationCompleted == null)) {
                this.UpdateServerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateServerInfoOperationCompleted);
            }
            this.InvokeAsync("UpdateServerInfo", new object[] {
                        sqlServerName,
                        properties}, this.UpdateServerInfoOperationCompleted, userState);
        }
        
        private void OnUpdateServerInfoOperationCompleted(object arg) {
            if ((this.UpdateServerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateServerInfoCompleted(this, new UpdateServerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/TestDbUploadPossibility2", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultStringOfBoolean TestDbUploadPossibility2(string sqlServerName, string databaseName, string passphraseHash, bool compressed) {
            object[] results = this.Invoke("TestDbUploadPossibility2", new object[] {
                        sqlServerName,
                        databaseName,
                        passphraseHash,
                        compressed});
            return ((OperationResultStringOfBoolean)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTestDbUploadPossibility2(string sqlServerName, string databaseName, string passphraseHash, bool compressed, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestDbUploadPossibility2", new object[] {
                        sqlServerName,
                        databaseName,
                        passphraseHash,
                        compressed}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultStringOfBoolean EndTestDbUploadPossibility2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultStringOfBoolean)(results[0]));
        }
        
        /// <remarks/>
        public void TestDbUploadPossibility2Async(string sqlServerName, string databaseName, string passphraseHash, bool compressed) {
            this.TestDbUploadPossibility2Async(sqlServerName, databaseName, passphraseHash, compressed, null);
        }
        
        /// <remarks/>
        public void TestDbUploadPossibility2Async(string sqlServerName, string databaseName, string passphraseHash, bool compressed, object userState) {
            if ((this.TestDbUploadPossibility2OperationCompleted == null)) {
                this.TestDbUploadPossibility2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestDbUploadPossibility2OperationCompleted);
            }
            this.InvokeAsync("TestDbUploadPossibility2", new object[] {
                        sqlServerName,
                        databaseName,
                        passphraseHash,
                        compressed}, this.TestDbUploadPossibility2OperationCompleted, userState);
        }
        
        private void OnTestDbUploadPossibility2OperationCompleted(object arg) {
            if ((this.TestDbUploadPossibility2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestDbUploadPossibility2Completed(this, new TestDbUploadPossibility2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/TestDbUploadPossibility", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultStringOfBoolean TestDbUploadPossibility(string sqlServerName, string databaseName, string passphraseHash) {
            object[] results = this.Invoke("TestDbUploadPossibility", new object[] {
                        sqlServerName,
                        databaseName,
                        passphraseHash});
            return ((OperationResultStringOfBoolean)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTestDbUploadPossibility(string sqlServerName, string databaseName, string passphraseHash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestDbUploadPossibility", new object[] {
                        sqlServerName,
                        databaseName,
                        passphraseHash}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultStringOfBoolean EndTestDbUploadPossibility(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultStringOfBoolean)(results[0]));
        }
        
        /// <remarks/>
        public void TestDbUploadPossibilityAsync(string sqlServerName, string databaseName, string passphraseHash) {
            this.TestDbUploadPossibilityAsync(sqlServerName, databaseName, passphraseHash, null);
        }
        
        /// <remarks/>
        public void TestDbUploadPossibilityAsync(string sqlServerName, string databaseName, string passphraseHash, object userState) {
            if ((this.TestDbUploadPossibilityOperationCompleted == null)) {
                this.TestDbUploadPossibilityOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTestDbUploadPossibilityOperationCompleted);
            }
            this.InvokeAsync("TestDbUploadPossibility", new object[] {
                        sqlServerName,
                        databaseName,
                        passphraseHash}, this.TestDbUploadPossibilityOperationCompleted, userState);
        }
        
        private void OnTestDbUploadPossibilityOperationCompleted(object arg) {
            if ((this.TestDbUploadPossibilityCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TestDbUploadPossibilityCompleted(this, new TestDbUploadPossibilityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/ValidateDbPassphrases", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfString ValidateDbPassphrases(int[] databaseIds, string passphraseHash) {
            object[] results = this.Invoke("ValidateDbPassphrases", new object[] {
                        databaseIds,
                        passphraseHash});
            return ((OperationResultString2OfString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginValidateDbPassphrases(int[] databaseIds, string passphraseHash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ValidateDbPassphrases", new object[] {
                        databaseIds,
                        passphraseHash}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfString EndValidateDbPassphrases(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfString)(results[0]));
        }
        
        /// <remarks/>
        public void ValidateDbPassphrasesAsync(int[] databaseIds, string passphraseHash) {
            this.ValidateDbPassphrasesAsync(databaseIds, passphraseHash, null);
        }
        
        /// <remarks/>
        public void ValidateDbPassphrasesAsync(int[] databaseIds, string passphraseHash, object userState) {
            if ((this.ValidateDbPassphrasesOperationCompleted == null)) {
                this.ValidateDbPassphrasesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnValidateDbPassphrasesOperationCompleted);
            }
            this.InvokeAsync("ValidateDbPassphrases", new object[] {
                        databaseIds,
                        passphraseHash}, this.ValidateDbPassphrasesOperationCompleted, userState);
        }
        
        private void OnValidateDbPassphrasesOperationCompleted(object arg) {
            if ((this.validateDbPassphrasesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.validateDbPassphrasesCompleted(this, new ValidateDbPassphrasesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/ValidateRevisionPassphrase", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultStringOfBoolean ValidateRevisionPassphrase(System.Guid revisionId, string passphraseHash) {
            object[] results = this.Invoke("ValidateRevisionPassphrase", new object[] {
                        revisionId,
                        passphraseHash});
            return ((OperationResultStringOfBoolean)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginValidateRevisionPassphrase(System.Guid revisionId, string passphraseHash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ValidateRevisionPassphrase", new object[] {
                        revisionId,
                        passphraseHash}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultStringOfBoolean EndValidateRevisionPassphrase(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultStringOfBoolean)(results[0]));
        }
        
        /// <remarks/>
        public void ValidateRevisionPassphraseAsync(System.Guid revisionId, string passphraseHash) {
            this.ValidateRevisionPassphraseAsync(revisionId, passphraseHash, null);
        }
        
        /// <remarks/>
        public void ValidateRevisionPassphraseAsync(System.Guid revisionId, string passphraseHash, object userState) {
            if ((this.ValidateRevisionPassphraseOperationCompleted == null)) {
                this.ValidateRevisionPassphraseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnValidateRevisionPassphraseOperationCompleted);
            }
            this.InvokeAsync("ValidateRevisionPassphrase", new object[] {
                        revisionId,
                        passphraseHash}, this.ValidateRevisionPassphraseOperationCompleted, userState);
        }
        
        private void OnValidateRevisionPassphraseOperationCompleted(object arg) {
            if ((this.validateRevisionPassphraseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.validateRevisionPassphraseCompleted(this, new ValidateRevisionPassphraseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/GetRevisionFileList", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultStringOfString GetRevisionFileList(System.Guid revisionId) {
            object[] results = this.Invoke("GetRevisionFileList", new object[] {
                        revisionId});
            return ((OperationResultStringOfString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetRevisionFileList(System.Guid revisionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRevisionFileList", new object[] {
                        revisionId}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultStringOfString EndGetRevisionFileList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultStringOfString)(results[0]));
        }
        
        /// <remarks/>
        public void GetRevisionFileListAsync(System.Guid revisionId) {
            this.GetRevisionFileListAsync(revisionId, null);
        }
        
        /// <remarks/>
        public void GetRevisionFileListAsync(System.Guid revisionId, object userState) {
            if ((this.GetRevisionFileListOperationCompleted == null)) {
                this.GetRevisionFileListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRevisionFileListOperationCompleted);
            }
            this.InvokeAsync("GetRevisionFileList", new object[] {
                        revisionId}, this.GetRevisionFileListOperationCompleted, userState);
        }
        
        private void OnGetRevisionFileListOperationCompleted(object arg) {
            if ((this.getRevisionFileListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRevisionFileListCompleted(this, new GetRevisionFileListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
      
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/GetDataFilesForDbs", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfDbDataFilesInfo GetDataFilesForDbs(int[] databaseIds) {
            object[] results = this.Invoke("GetDataFilesForDbs", new object[] {
                        databaseIds});
            return ((OperationResultString2OfArrayOfDbDataFilesInfo)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDataFilesForDbs(int[] databaseIds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDataFilesForDbs", new object[] {
                        databaseIds}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfArrayOfDbDataFilesInfo EndGetDataFilesForDbs(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfArrayOfDbDataFilesInfo)(results[0]));
        }
        
        /// <remarks/>
        public void GetDataFilesForDbsAsync(int[] databaseIds) {
            this.GetDataFilesForDbsAsync(databaseIds, null);
        }
    }
}

#pragma warning restore 1591
