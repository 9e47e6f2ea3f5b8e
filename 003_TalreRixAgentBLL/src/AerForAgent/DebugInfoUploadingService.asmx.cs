#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Web.Services;
using System.Xml.Serialization;

namespace AerForAgent {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DebugInfoUploadingServiceSoap", Namespace="http://www.dataservice.example/")]
    public class DebugInfoUploadingService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback StartUploadDebugInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback FixFragmentSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitDebugInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback RollbackDebugInfoOperationCompleted;
        
        /// <remarks/>
        public DebugInfoUploadingService() {
            this.Url = "http://localhost:13229/DebugInfoUploadingService.asmx";
        }
        
        /// <remarks/>
        public event StartUploadDebugInfoCompletedEventHandler StartUploadDebugInfoCompleted;
        
        /// <remarks/>
        public event FixFragmentSetCompletedEventHandler FixFragmentSetCompleted;
        
        /// <remarks/>
        public event CommitDebugInfoCompletedEventHandler CommitDebugInfoCompleted;
        
        /// <remarks/>
        public event RollbackDebugInfoCompletedEventHandler RollbackDebugInfoCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservice.example/StartUploadDebugInfo", RequestNamespace="http://www.dataservice.example/", ResponseNamespace="http://www.dataservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AerPrepareUploadResult StartUploadDebugInfo(System.Guid sessionKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] checksum) {
            object[] results = this.Invoke("StartUploadDebugInfo", new object[] {
                        sessionKey,
                        checksum});
            return ((AerPrepareUploadResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginStartUploadDebugInfo(System.Guid sessionKey, byte[] checksum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("StartUploadDebugInfo", new object[] {
                        sessionKey,
                        checksum}, callback, asyncState);
        }
        
        /// <remarks/>
        public AerPrepareUploadResult EndStartUploadDebugInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AerPrepareUploadResult)(results[0]));
        }
        
        /// <remarks/>
        public void StartUploadDebugInfoAsync(System.Guid sessionKey, byte[] checksum) {
            this.StartUploadDebugInfoAsync(sessionKey, checksum, null);
        }
        
        /// <remarks/>
        public void StartUploadDebugInfoAsync(System.Guid sessionKey, byte[] checksum, object userState) {
            if ((this.StartUploadDebugInfoOperationCompleted == null)) {
                this.StartUploadDebugInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartUploadDebugInfoOperationCompleted);
            }
            this.InvokeAsync("StartUploadDebugInfo", new object[] {
                        sessionKey,
                        checksum}, this.StartUploadDebugInfoOperationCompleted, userState);
        }
        
        private void OnStartUploadDebugInfoOperationCompleted(object arg) {
            if ((this.StartUploadDebugInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StartUploadDebugInfoCompleted(this, new StartUploadDebugInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservice.example/FixFragmentSet", RequestNamespace="http://www.dataservice.example/", ResponseNamespace="http://www.dataservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AerOperationResult FixFragmentSet(System.Guid sessionKey, System.Guid dataSetId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] expectedTotalHash) {
            object[] results = this.Invoke("FixFragmentSet", new object[] {
                        sessionKey,
                        dataSetId,
                        expectedTotalHash});
            return ((AerOperationResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginFixFragmentSet(System.Guid sessionKey, System.Guid dataSetId, byte[] expectedTotalHash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FixFragmentSet", new object[] {
                        sessionKey,
                        dataSetId,
                        expectedTotalHash}, callback, asyncState);
        }
        
        /// <remarks/>
        public AerOperationResult EndFixFragmentSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AerOperationResult)(results[0]));
        }
        
        /// <remarks/>
        public void FixFragmentSetAsync(System.Guid sessionKey, System.Guid dataSetId, byte[] expectedTotalHash) {
            this.FixFragmentSetAsync(sessionKey, dataSetId, expectedTotalHash, null);
        }
        
        /// <remarks/>
        public void FixFragmentSetAsync(System.Guid sessionKey, System.Guid dataSetId, byte[] expectedTotalHash, object userState) {
            if ((this.FixFragmentSetOperationCompleted == null)) {
                this.FixFragmentSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnFixFragmentSetOperationCompleted);
            }
            this.InvokeAsync("FixFragmentSet", new object[] {
                        sessionKey,
                        dataSetId,
                        expectedTotalHash}, this.FixFragmentSetOperationCompleted, userState);
        }
        
        private void OnFixFragmentSetOperationCompleted(object arg) {
            if ((this.FixFragmentSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FixFragmentSetCompleted(this, new FixFragmentSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservice.example/CommitDebugInfo", RequestNamespace="http://www.dataservice.example/", ResponseNamespace="http://www.dataservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AerOperationResult CommitDebugInfo(System.Guid sessionKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] checksum) {
            object[] results = this.Invoke("CommitDebugInfo", new object[] {
                        sessionKey,
                        checksum});
            return ((AerOperationResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommitDebugInfo(System.Guid sessionKey, byte[] checksum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CommitDebugInfo", new object[] {
                        sessionKey,
                        checksum}, callback, asyncState);
        }
        
        /// <remarks/>
        public AerOperationResult EndCommitDebugInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AerOperationResult)(results[0]));
        }
        
        /// <remarks/>
        public void CommitDebugInfoAsync(System.Guid sessionKey, byte[] checksum) {
            this.CommitDebugInfoAsync(sessionKey, checksum, null);
        }
        
        /// <remarks/>
        public void CommitDebugInfoAsync(System.Guid sessionKey, byte[] checksum, object userState) {
            if ((this.CommitDebugInfoOperationCompleted == null)) {
                this.CommitDebugInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitDebugInfoOperationCompleted);
            }
            this.InvokeAsync("CommitDebugInfo", new object[] {
                        sessionKey,
                        checksum}, this.CommitDebugInfoOperationCompleted, userState);
        }
        
        private void OnCommitDebugInfoOperationCompleted(object arg) {
            if ((this.CommitDebugInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitDebugInfoCompleted(this, new CommitDebugInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dataservice.example/RollbackDebugInfo", RequestNamespace="http://www.dataservice.example/", ResponseNamespace="http://www.dataservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AerOperationResult RollbackDebugInfo(System.Guid sessionKey, string message) {
            object[] results = this.Invoke("RollbackDebugInfo", new object[] {
                        sessionKey,
                        message});
            return ((AerOperationResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRollbackDebugInfo(System.Guid sessionKey, string message, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RollbackDebugInfo", new object[] {
                        sessionKey,
                        message}, callback, asyncState);
        }
        
        /// <remarks/>
        public AerOperationResult EndRollbackDebugInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AerOperationResult)(results[0]));
        }
        
        /// <remarks/>
        public void RollbackDebugInfoAsync(System.Guid sessionKey, string message) {
            this.RollbackDebugInfoAsync(sessionKey, message, null);
        }
        
        /// <remarks/>
        public void RollbackDebugInfoAsync(System.Guid sessionKey, string message, object userState) {
            if ((this.RollbackDebugInfoOperationCompleted == null)) {
                this.RollbackDebugInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRollbackDebugInfoOperationCompleted);
            }
            this.InvokeAsync("RollbackDebugInfo", new object[] {
                        sessionKey,
                        message}, this.RollbackDebugInfoOperationCompleted, userState);
        }
        
        private void OnRollbackDebugInfoOperationCompleted(object arg) {
            if ((this.RollbackDebugInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RollbackDebugInfoCompleted(this, new RollbackDebugInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AerPrepareUploadResult))]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dataservice.example/")]
    public class AerOperationResult {
        
        private AerResultType typeField;
        
        private AerFailReason failReasonField;
        
        private int minutesToWaitField;
        
        /// <remarks/>
        public AerResultType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        public AerFailReason FailReason {
            get {
                return this.failReasonField;
            }
            set {
                this.failReasonField = value;
            }
        }
        
        /// <remarks/>
        public int MinutesToWait {
            get {
                return this.minutesToWaitField;
            }
            set {
                this.minutesToWaitField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dataservice.example/")]
    public class AerPrepareUploadResult : AerOperationResult {
        
        private long writerPositionField;
        
        /// <remarks/>
        public long WriterPosition {
            get {
                return this.writerPositionField;
            }
            set {
                this.writerPositionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class StartUploadDebugInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal StartUploadDebugInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AerPrepareUploadResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AerPrepareUploadResult)(this.results[0]));
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FixFragmentSetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal FixFragmentSetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AerOperationResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AerOperationResult)(this.results[0]));
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CommitDebugInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal CommitDebugInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AerOperationResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AerOperationResult)(this.results[0]));
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RollbackDebugInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal RollbackDebugInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AerOperationResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AerOperationResult)(this.results[0]));
            }
        }
    }

}
#pragma warning restore 1591
