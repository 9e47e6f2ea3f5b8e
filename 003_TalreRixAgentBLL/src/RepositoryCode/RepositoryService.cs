namespace RepositoryCode {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RepositoryServiceSoap", Namespace="http://www.storage-repository.example/")]
    public class RepositoryService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback PrepareUploadRevisionOperationCompleted;
        
        private System.Threading.SendOrPostCallback PrepareUploadRevision_3OperationCompleted;
        
        private System.Threading.SendOrPostCallback StartUploadRevisionOperationCompleted;
        
        private System.Threading.SendOrPostCallback StartUploadRevision_3OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetHashHashListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetHashHashList_3OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTailHashListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTailHashList_3OperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitRevisionOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitRevision_3OperationCompleted;
        
        private System.Threading.SendOrPostCallback RollbackRevisionOperationCompleted;
        
        private System.Threading.SendOrPostCallback RollbackRevision_3OperationCompleted;
        
        private System.Threading.SendOrPostCallback RollbackRevision_3_1OperationCompleted;
        
        private System.Threading.SendOrPostCallback FixFragmentSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback FixFragmentSet2OperationCompleted;
        
        private System.Threading.SendOrPostCallback FixFragmentSet_3OperationCompleted;
        
        private System.Threading.SendOrPostCallback FixFragmentSet_3_2OperationCompleted;
        
        private System.Threading.SendOrPostCallback SendChecksumsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendChecksums_v2OperationCompleted;
        
        private System.Threading.SendOrPostCallback ConfirmChecksumsOperationCompleted;
        
        private System.Threading.SendOrPostCallback StartUploadDebugInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitDebugInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback RollbackDebugInfoOperationCompleted;
        
        public RepositoryService() {
            this.Url = "http://localhost:3721/StorageService.asmx";
        }

        public event PrepareUploadRevisionCompletedEventHandler PrepareUploadRevisionCompleted;

        public event PrepareUploadRevision_3CompletedEventHandler PrepareUploadRevision_3Completed;

        public event StartUploadRevisionCompletedEventHandler StartUploadRevisionCompleted;

        public event StartUploadRevision_3CompletedEventHandler StartUploadRevision_3Completed;

        public event GetHashHashListCompletedEventHandler GetHashHashListCompleted;

        public event GetHashHashList_3CompletedEventHandler GetHashHashList_3Completed;

        public event GetTailHashListCompletedEventHandler GetTailHashListCompleted;

        public event GetTailHashList_3CompletedEventHandler GetTailHashList_3Completed;

        public event CommitRevisionCompletedEventHandler CommitRevisionCompleted;

        public event CommitRevision_3CompletedEventHandler CommitRevision_3Completed;

        public event RollbackRevisionCompletedEventHandler RollbackRevisionCompleted;

        public event RollbackRevision_3CompletedEventHandler RollbackRevision_3Completed;

        public event RollbackRevision_3_1CompletedEventHandler RollbackRevision_3_1Completed;

        public event FixFragmentSetCompletedEventHandler FixFragmentSetCompleted;

        public event FixFragmentSet2CompletedEventHandler FixFragmentSet2Completed;

        public event FixFragmentSet_3CompletedEventHandler FixFragmentSet_3Completed;

        public event FixFragmentSet_3_2CompletedEventHandler FixFragmentSet_3_2Completed;

        public event SendChecksumsCompletedEventHandler SendChecksumsCompleted;

        public event SendChecksums_v2CompletedEventHandler SendChecksums_v2Completed;

        public event ConfirmChecksumsCompletedEventHandler ConfirmChecksumsCompleted;

        public event StartUploadDebugInfoCompletedEventHandler StartUploadDebugInfoCompleted;

        public event CommitDebugInfoCompletedEventHandler CommitDebugInfoCompleted;

        public event RollbackDebugInfoCompletedEventHandler RollbackDebugInfoCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/PrepareUploadRevision", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PrepareUploadResultString PrepareUploadRevision(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload) {
            object[] results = this.Invoke("PrepareUploadRevision", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionId,
                        resumeUpload});
            return ((PrepareUploadResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginPrepareUploadRevision(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PrepareUploadRevision", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionId,
                        resumeUpload}, callback, asyncState);
        }
        
        public PrepareUploadResultString EndPrepareUploadRevision(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PrepareUploadResultString)(results[0]));
        }
        
        public void PrepareUploadRevisionAsync(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload) {
            this.PrepareUploadRevisionAsync(sessionKey, storageInfo, revisionId, resumeUpload, null);
        }
        
        public void PrepareUploadRevisionAsync(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload, object userState) {
            if ((this.PrepareUploadRevisionOperationCompleted == null)) {
                this.PrepareUploadRevisionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareUploadRevisionOperationCompleted);
            }
            this.InvokeAsync("PrepareUploadRevision", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionId,
                        resumeUpload}, this.PrepareUploadRevisionOperationCompleted, userState);
        }
        
        private void OnPrepareUploadRevisionOperationCompleted(object arg) {
            if ((this.PrepareUploadRevisionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PrepareUploadRevisionCompleted(this, new PrepareUploadRevisionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/PrepareUploadRevision_3", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PrepareUploadResultString PrepareUploadRevision_3(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload) {
            object[] results = this.Invoke("PrepareUploadRevision_3", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionId,
                        resumeUpload});
            return ((PrepareUploadResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginPrepareUploadRevision_3(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PrepareUploadRevision_3", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionId,
                        resumeUpload}, callback, asyncState);
        }
        
        public PrepareUploadResultString EndPrepareUploadRevision_3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PrepareUploadResultString)(results[0]));
        }
        
        public void PrepareUploadRevision_3Async(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload) {
            this.PrepareUploadRevision_3Async(sessionKey, storageInfo, revisionId, resumeUpload, null);
        }
        
        public void PrepareUploadRevision_3Async(System.Guid sessionKey, StorageInfo storageInfo, System.Guid revisionId, bool resumeUpload, object userState) {
            if ((this.PrepareUploadRevision_3OperationCompleted == null)) {
                this.PrepareUploadRevision_3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareUploadRevision_3OperationCompleted);
            }
            this.InvokeAsync("PrepareUploadRevision_3", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionId,
                        resumeUpload}, this.PrepareUploadRevision_3OperationCompleted, userState);
        }
        
        private void OnPrepareUploadRevision_3OperationCompleted(object arg) {
            if ((this.PrepareUploadRevision_3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PrepareUploadRevision_3Completed(this, new PrepareUploadRevision_3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/StartUploadRevision", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString StartUploadRevision(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion) {
            object[] results = this.Invoke("StartUploadRevision", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        agentVersion});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginStartUploadRevision(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("StartUploadRevision", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        agentVersion}, callback, asyncState);
        }
        
        public OperationResultString EndStartUploadRevision(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void StartUploadRevisionAsync(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion) {
            this.StartUploadRevisionAsync(sessionKey, storageInfo, revisionInfo, agentVersion, null);
        }
        
        public void StartUploadRevisionAsync(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion, object userState) {
            if ((this.StartUploadRevisionOperationCompleted == null)) {
                this.StartUploadRevisionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartUploadRevisionOperationCompleted);
            }
            this.InvokeAsync("StartUploadRevision", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        agentVersion}, this.StartUploadRevisionOperationCompleted, userState);
        }
        
        private void OnStartUploadRevisionOperationCompleted(object arg) {
            if ((this.StartUploadRevisionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StartUploadRevisionCompleted(this, new StartUploadRevisionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/StartUploadRevision_3", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString StartUploadRevision_3(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion) {
            object[] results = this.Invoke("StartUploadRevision_3", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        agentVersion});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginStartUploadRevision_3(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("StartUploadRevision_3", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        agentVersion}, callback, asyncState);
        }
        
        public OperationResultString EndStartUploadRevision_3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void StartUploadRevision_3Async(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion) {
            this.StartUploadRevision_3Async(sessionKey, storageInfo, revisionInfo, agentVersion, null);
        }
        
        public void StartUploadRevision_3Async(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, string agentVersion, object userState) {
            if ((this.StartUploadRevision_3OperationCompleted == null)) {
                this.StartUploadRevision_3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartUploadRevision_3OperationCompleted);
            }
            this.InvokeAsync("StartUploadRevision_3", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        agentVersion}, this.StartUploadRevision_3OperationCompleted, userState);
        }
        
        private void OnStartUploadRevision_3OperationCompleted(object arg) {
            if ((this.StartUploadRevision_3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StartUploadRevision_3Completed(this, new StartUploadRevision_3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/GetHashHashList", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BinaryMethodResultString GetHashHashList(System.Guid sessionKey) {
            object[] results = this.Invoke("GetHashHashList", new object[] {
                        sessionKey});
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetHashHashList(System.Guid sessionKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetHashHashList", new object[] {
                        sessionKey}, callback, asyncState);
        }
        
        public BinaryMethodResultString EndGetHashHashList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public void GetHashHashListAsync(System.Guid sessionKey) {
            this.GetHashHashListAsync(sessionKey, null);
        }
        
        public void GetHashHashListAsync(System.Guid sessionKey, object userState) {
            if ((this.GetHashHashListOperationCompleted == null)) {
                this.GetHashHashListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHashHashListOperationCompleted);
            }
            this.InvokeAsync("GetHashHashList", new object[] {
                        sessionKey}, this.GetHashHashListOperationCompleted, userState);
        }
        
        private void OnGetHashHashListOperationCompleted(object arg) {
            if ((this.GetHashHashListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHashHashListCompleted(this, new GetHashHashListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/GetHashHashList_3", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BinaryMethodResultString GetHashHashList_3(System.Guid sessionKey, System.Guid revisionId) {
            object[] results = this.Invoke("GetHashHashList_3", new object[] {
                        sessionKey,
                        revisionId});
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetHashHashList_3(System.Guid sessionKey, System.Guid revisionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetHashHashList_3", new object[] {
                        sessionKey,
                        revisionId}, callback, asyncState);
        }
        
        public BinaryMethodResultString EndGetHashHashList_3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public void GetHashHashList_3Async(System.Guid sessionKey, System.Guid revisionId) {
            this.GetHashHashList_3Async(sessionKey, revisionId, null);
        }
        
        public void GetHashHashList_3Async(System.Guid sessionKey, System.Guid revisionId, object userState) {
            if ((this.GetHashHashList_3OperationCompleted == null)) {
                this.GetHashHashList_3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHashHashList_3OperationCompleted);
            }
            this.InvokeAsync("GetHashHashList_3", new object[] {
                        sessionKey,
                        revisionId}, this.GetHashHashList_3OperationCompleted, userState);
        }
        
        private void OnGetHashHashList_3OperationCompleted(object arg) {
            if ((this.GetHashHashList_3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHashHashList_3Completed(this, new GetHashHashList_3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/GetTailHashList", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BinaryMethodResultString GetTailHashList(System.Guid sessionKey, int tailNumber) {
            object[] results = this.Invoke("GetTailHashList", new object[] {
                        sessionKey,
                        tailNumber});
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetTailHashList(System.Guid sessionKey, int tailNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTailHashList", new object[] {
                        sessionKey,
                        tailNumber}, callback, asyncState);
        }
        
        public BinaryMethodResultString EndGetTailHashList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public void GetTailHashListAsync(System.Guid sessionKey, int tailNumber) {
            this.GetTailHashListAsync(sessionKey, tailNumber, null);
        }
        
        public void GetTailHashListAsync(System.Guid sessionKey, int tailNumber, object userState) {
            if ((this.GetTailHashListOperationCompleted == null)) {
                this.GetTailHashListOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTailHashListOperationCompleted);
            }
            this.InvokeAsync("GetTailHashList", new object[] {
                        sessionKey,
                        tailNumber}, this.GetTailHashListOperationCompleted, userState);
        }
        
        private void OnGetTailHashListOperationCompleted(object arg) {
            if ((this.GetTailHashListCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTailHashListCompleted(this, new GetTailHashListCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/GetTailHashList_3", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BinaryMethodResultString GetTailHashList_3(System.Guid sessionKey, System.Guid revisionId, int tailNumber) {
            object[] results = this.Invoke("GetTailHashList_3", new object[] {
                        sessionKey,
                        revisionId,
                        tailNumber});
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetTailHashList_3(System.Guid sessionKey, System.Guid revisionId, int tailNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTailHashList_3", new object[] {
                        sessionKey,
                        revisionId,
                        tailNumber}, callback, asyncState);
        }
        
        public BinaryMethodResultString EndGetTailHashList_3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((BinaryMethodResultString)(results[0]));
        }
        
        public void GetTailHashList_3Async(System.Guid sessionKey, System.Guid revisionId, int tailNumber) {
            this.GetTailHashList_3Async(sessionKey, revisionId, tailNumber, null);
        }
        
        public void GetTailHashList_3Async(System.Guid sessionKey, System.Guid revisionId, int tailNumber, object userState) {
            if ((this.GetTailHashList_3OperationCompleted == null)) {
                this.GetTailHashList_3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTailHashList_3OperationCompleted);
            }
            this.InvokeAsync("GetTailHashList_3", new object[] {
                        sessionKey,
                        revisionId,
                        tailNumber}, this.GetTailHashList_3OperationCompleted, userState);
        }
        
        private void OnGetTailHashList_3OperationCompleted(object arg) {
            if ((this.GetTailHashList_3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTailHashList_3Completed(this, new GetTailHashList_3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/CommitRevision", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CommitRevision(System.Guid sessionKey) {
            object[] results = this.Invoke("CommitRevision", new object[] {
                        sessionKey});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginCommitRevision(System.Guid sessionKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CommitRevision", new object[] {
                        sessionKey}, callback, asyncState);
        }
        
        public OperationResultString EndCommitRevision(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void CommitRevisionAsync(System.Guid sessionKey) {
            this.CommitRevisionAsync(sessionKey, null);
        }
        
        public void CommitRevisionAsync(System.Guid sessionKey, object userState) {
            if ((this.CommitRevisionOperationCompleted == null)) {
                this.CommitRevisionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitRevisionOperationCompleted);
            }
            this.InvokeAsync("CommitRevision", new object[] {
                        sessionKey}, this.CommitRevisionOperationCompleted, userState);
        }
        
        private void OnCommitRevisionOperationCompleted(object arg) {
            if ((this.CommitRevisionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitRevisionCompleted(this, new CommitRevisionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/CommitRevision_3", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CommitRevision_3(System.Guid sessionKey, System.Guid revisionId) {
            object[] results = this.Invoke("CommitRevision_3", new object[] {
                        sessionKey,
                        revisionId});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginCommitRevision_3(System.Guid sessionKey, System.Guid revisionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CommitRevision_3", new object[] {
                        sessionKey,
                        revisionId}, callback, asyncState);
        }
        
        public OperationResultString EndCommitRevision_3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void CommitRevision_3Async(System.Guid sessionKey, System.Guid revisionId) {
            this.CommitRevision_3Async(sessionKey, revisionId, null);
        }
        
        public void CommitRevision_3Async(System.Guid sessionKey, System.Guid revisionId, object userState) {
            if ((this.CommitRevision_3OperationCompleted == null)) {
                this.CommitRevision_3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitRevision_3OperationCompleted);
            }
            this.InvokeAsync("CommitRevision_3", new object[] {
                        sessionKey,
                        revisionId}, this.CommitRevision_3OperationCompleted, userState);
        }
        
        private void OnCommitRevision_3OperationCompleted(object arg) {
            if ((this.CommitRevision_3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitRevision_3Completed(this, new CommitRevision_3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/RollbackRevision", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString RollbackRevision(System.Guid sessionKey) {
            object[] results = this.Invoke("RollbackRevision", new object[] {
                        sessionKey});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginRollbackRevision(System.Guid sessionKey, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RollbackRevision", new object[] {
                        sessionKey}, callback, asyncState);
        }
        
        public OperationResultString EndRollbackRevision(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void RollbackRevisionAsync(System.Guid sessionKey) {
            this.RollbackRevisionAsync(sessionKey, null);
        }
        
        public void RollbackRevisionAsync(System.Guid sessionKey, object userState) {
            if ((this.RollbackRevisionOperationCompleted == null)) {
                this.RollbackRevisionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRollbackRevisionOperationCompleted);
            }
            this.InvokeAsync("RollbackRevision", new object[] {
                        sessionKey}, this.RollbackRevisionOperationCompleted, userState);
        }
        
        private void OnRollbackRevisionOperationCompleted(object arg) {
            if ((this.RollbackRevisionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RollbackRevisionCompleted(this, new RollbackRevisionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/RollbackRevision_3", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString RollbackRevision_3(System.Guid sessionKey, System.Guid revisionId) {
            object[] results = this.Invoke("RollbackRevision_3", new object[] {
                        sessionKey,
                        revisionId});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginRollbackRevision_3(System.Guid sessionKey, System.Guid revisionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RollbackRevision_3", new object[] {
                        sessionKey,
                        revisionId}, callback, asyncState);
        }
        
        public OperationResultString EndRollbackRevision_3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void RollbackRevision_3Async(System.Guid sessionKey, System.Guid revisionId) {
            this.RollbackRevision_3Async(sessionKey, revisionId, null);
        }
        
        public void RollbackRevision_3Async(System.Guid sessionKey, System.Guid revisionId, object userState) {
            if ((this.RollbackRevision_3OperationCompleted == null)) {
                this.RollbackRevision_3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRollbackRevision_3OperationCompleted);
            }
            this.InvokeAsync("RollbackRevision_3", new object[] {
                        sessionKey,
                        revisionId}, this.RollbackRevision_3OperationCompleted, userState);
        }
        
        private void OnRollbackRevision_3OperationCompleted(object arg) {
            if ((this.RollbackRevision_3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RollbackRevision_3Completed(this, new RollbackRevision_3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/RollbackRevision_3_1", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString RollbackRevision_3_1(System.Guid sessionKey, System.Guid revisionId, string instanceName, string databaseName) {
            object[] results = this.Invoke("RollbackRevision_3_1", new object[] {
                        sessionKey,
                        revisionId,
                        instanceName,
                        databaseName});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginRollbackRevision_3_1(System.Guid sessionKey, System.Guid revisionId, string instanceName, string databaseName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RollbackRevision_3_1", new object[] {
                        sessionKey,
                        revisionId,
                        instanceName,
                        databaseName}, callback, asyncState);
        }
        
        public OperationResultString EndRollbackRevision_3_1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void RollbackRevision_3_1Async(System.Guid sessionKey, System.Guid revisionId, string instanceName, string databaseName) {
            this.RollbackRevision_3_1Async(sessionKey, revisionId, instanceName, databaseName, null);
        }
        
        public void RollbackRevision_3_1Async(System.Guid sessionKey, System.Guid revisionId, string instanceName, string databaseName, object userState) {
            if ((this.RollbackRevision_3_1OperationCompleted == null)) {
                this.RollbackRevision_3_1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRollbackRevision_3_1OperationCompleted);
            }
            this.InvokeAsync("RollbackRevision_3_1", new object[] {
                        sessionKey,
                        revisionId,
                        instanceName,
                        databaseName}, this.RollbackRevision_3_1OperationCompleted, userState);
        }
        
        private void OnRollbackRevision_3_1OperationCompleted(object arg) {
            if ((this.RollbackRevision_3_1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RollbackRevision_3_1Completed(this, new RollbackRevision_3_1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/FixFragmentSet", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString FixFragmentSet(System.Guid sessionKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] expectedTotalHash, TransmittedSectionType nextSection) {
            object[] results = this.Invoke("FixFragmentSet", new object[] {
                        sessionKey,
                        expectedTotalHash,
                        nextSection});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginFixFragmentSet(System.Guid sessionKey, byte[] expectedTotalHash, TransmittedSectionType nextSection, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FixFragmentSet", new object[] {
                        sessionKey,
                        expectedTotalHash,
                        nextSection}, callback, asyncState);
        }
        
        public OperationResultString EndFixFragmentSet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void FixFragmentSetAsync(System.Guid sessionKey, byte[] expectedTotalHash, TransmittedSectionType nextSection) {
            this.FixFragmentSetAsync(sessionKey, expectedTotalHash, nextSection, null);
        }
        
        public void FixFragmentSetAsync(System.Guid sessionKey, byte[] expectedTotalHash, TransmittedSectionType nextSection, object userState) {
            if ((this.FixFragmentSetOperationCompleted == null)) {
                this.FixFragmentSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnFixFragmentSetOperationCompleted);
            }
            this.InvokeAsync("FixFragmentSet", new object[] {
                        sessionKey,
                        expectedTotalHash,
                        nextSection}, this.FixFragmentSetOperationCompleted, userState);
        }
        
        private void OnFixFragmentSetOperationCompleted(object arg) {
            if ((this.FixFragmentSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FixFragmentSetCompleted(this, new FixFragmentSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/FixFragmentSet2", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString FixFragmentSet2(System.Guid sessionKey, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] expectedTotalHash, TransmittedSectionType nextSection) {
            object[] results = this.Invoke("FixFragmentSet2", new object[] {
                        sessionKey,
                        expectedTotalHash,
                        nextSection});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginFixFragmentSet2(System.Guid sessionKey, byte[] expectedTotalHash, TransmittedSectionType nextSection, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FixFragmentSet2", new object[] {
                        sessionKey,
                        expectedTotalHash,
                        nextSection}, callback, asyncState);
        }
        
        public OperationResultString EndFixFragmentSet2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void FixFragmentSet2Async(System.Guid sessionKey, byte[] expectedTotalHash, TransmittedSectionType nextSection) {
            this.FixFragmentSet2Async(sessionKey, expectedTotalHash, nextSection, null);
        }
        
        public void FixFragmentSet2Async(System.Guid sessionKey, byte[] expectedTotalHash, TransmittedSectionType nextSection, object userState) {
            if ((this.FixFragmentSet2OperationCompleted == null)) {
                this.FixFragmentSet2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnFixFragmentSet2OperationCompleted);
            }
            this.InvokeAsync("FixFragmentSet2", new object[] {
                        sessionKey,
                        expectedTotalHash,
                        nextSection}, this.FixFragmentSet2OperationCompleted, userState);
        }
        
        private void OnFixFragmentSet2OperationCompleted(object arg) {
            if ((this.FixFragmentSet2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FixFragmentSet2Completed(this, new FixFragmentSet2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/FixFragmentSet_3", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString FixFragmentSet_3(System.Guid sessionKey, System.Guid revisionId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] expectedTotalHash, TransmittedSectionType nextSection) {
            object[] results = this.Invoke("FixFragmentSet_3", new object[] {
                        sessionKey,
                        revisionId,
                        expectedTotalHash,
                        nextSection});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginFixFragmentSet_3(System.Guid sessionKey, System.Guid revisionId, byte[] expectedTotalHash, TransmittedSectionType nextSection, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FixFragmentSet_3", new object[] {
                        sessionKey,
                        revisionId,
                        expectedTotalHash,
                        nextSection}, callback, asyncState);
        }
        
        public OperationResultString EndFixFragmentSet_3(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void FixFragmentSet_3Async(System.Guid sessionKey, System.Guid revisionId, byte[] expectedTotalHash, TransmittedSectionType nextSection) {
            this.FixFragmentSet_3Async(sessionKey, revisionId, expectedTotalHash, nextSection, null);
        }
        
        public void FixFragmentSet_3Async(System.Guid sessionKey, System.Guid revisionId, byte[] expectedTotalHash, TransmittedSectionType nextSection, object userState) {
            if ((this.FixFragmentSet_3OperationCompleted == null)) {
                this.FixFragmentSet_3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnFixFragmentSet_3OperationCompleted);
            }
            this.InvokeAsync("FixFragmentSet_3", new object[] {
                        sessionKey,
                        revisionId,
                        expectedTotalHash,
                        nextSection}, this.FixFragmentSet_3OperationCompleted, userState);
        }
        
        private void OnFixFragmentSet_3OperationCompleted(object arg) {
            if ((this.FixFragmentSet_3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FixFragmentSet_3Completed(this, new FixFragmentSet_3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/FixFragmentSet_3_2", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString FixFragmentSet_3_2(System.Guid sessionKey, System.Guid revisionId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] expectedTotalHash, TransmittedSectionType nextSection, long timestamp) {
            object[] results = this.Invoke("FixFragmentSet_3_2", new object[] {
                        sessionKey,
                        revisionId,
                        expectedTotalHash,
                        nextSection,
                        timestamp});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginFixFragmentSet_3_2(System.Guid sessionKey, System.Guid revisionId, byte[] expectedTotalHash, TransmittedSectionType nextSection, long timestamp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FixFragmentSet_3_2", new object[] {
                        sessionKey,
                        revisionId,
                        expectedTotalHash,
                        nextSection,
                        timestamp}, callback, asyncState);
        }
        
        public OperationResultString EndFixFragmentSet_3_2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void FixFragmentSet_3_2Async(System.Guid sessionKey, System.Guid revisionId, byte[] expectedTotalHash, TransmittedSectionType nextSection, long timestamp) {
            this.FixFragmentSet_3_2Async(sessionKey, revisionId, expectedTotalHash, nextSection, timestamp, null);
        }
        
        public void FixFragmentSet_3_2Async(System.Guid sessionKey, System.Guid revisionId, byte[] expectedTotalHash, TransmittedSectionType nextSection, long timestamp, object userState) {
            if ((this.FixFragmentSet_3_2OperationCompleted == null)) {
                this.FixFragmentSet_3_2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnFixFragmentSet_3_2OperationCompleted);
            }
            this.InvokeAsync("FixFragmentSet_3_2", new object[] {
                        sessionKey,
                        revisionId,
                        expectedTotalHash,
                        nextSection,
                        timestamp}, this.FixFragmentSet_3_2OperationCompleted, userState);
        }
        
        private void OnFixFragmentSet_3_2OperationCompleted(object arg) {
            if ((this.FixFragmentSet_3_2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FixFragmentSet_3_2Completed(this, new FixFragmentSet_3_2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/SendChecksums", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString SendChecksums(System.Guid sessionKey, ChecksumInfo[] checksums) {
            object[] results = this.Invoke("SendChecksums", new object[] {
                        sessionKey,
                        checksums});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginSendChecksums(System.Guid sessionKey, ChecksumInfo[] checksums, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendChecksums", new object[] {
                        sessionKey,
                        checksums}, callback, asyncState);
        }
        
        public OperationResultString EndSendChecksums(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void SendChecksumsAsync(System.Guid sessionKey, ChecksumInfo[] checksums) {
            this.SendChecksumsAsync(sessionKey, checksums, null);
        }
        
        public void SendChecksumsAsync(System.Guid sessionKey, ChecksumInfo[] checksums, object userState) {
            if ((this.SendChecksumsOperationCompleted == null)) {
                this.SendChecksumsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendChecksumsOperationCompleted);
            }
            this.InvokeAsync("SendChecksums", new object[] {
                        sessionKey,
                        checksums}, this.SendChecksumsOperationCompleted, userState);
        }
        
        private void OnSendChecksumsOperationCompleted(object arg) {
            if ((this.SendChecksumsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendChecksumsCompleted(this, new SendChecksumsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/SendChecksums_v2", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RevisionUploadResultString SendChecksums_v2(System.Guid sessionKey, ChecksumInfo[] checksums) {
            object[] results = this.Invoke("SendChecksums_v2", new object[] {
                        sessionKey,
                        checksums});
            return ((RevisionUploadResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginSendChecksums_v2(System.Guid sessionKey, ChecksumInfo[] checksums, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendChecksums_v2", new object[] {
                        sessionKey,
                        checksums}, callback, asyncState);
        }
        
        public RevisionUploadResultString EndSendChecksums_v2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RevisionUploadResultString)(results[0]));
        }
        
        public void SendChecksums_v2Async(System.Guid sessionKey, ChecksumInfo[] checksums) {
            this.SendChecksums_v2Async(sessionKey, checksums, null);
        }
        
        public void SendChecksums_v2Async(System.Guid sessionKey, ChecksumInfo[] checksums, object userState) {
            if ((this.SendChecksums_v2OperationCompleted == null)) {
                this.SendChecksums_v2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendChecksums_v2OperationCompleted);
            }
            this.InvokeAsync("SendChecksums_v2", new object[] {
                        sessionKey,
                        checksums}, this.SendChecksums_v2OperationCompleted, userState);
        }
        
        private void OnSendChecksums_v2OperationCompleted(object arg) {
            if ((this.SendChecksums_v2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendChecksums_v2Completed(this, new SendChecksums_v2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/ConfirmChecksums", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString ConfirmChecksums(System.Guid sessionKey, System.Guid[] revisionCheckResults) {
            object[] results = this.Invoke("ConfirmChecksums", new object[] {
                        sessionKey,
                        revisionCheckResults});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginConfirmChecksums(System.Guid sessionKey, System.Guid[] revisionCheckResults, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConfirmChecksums", new object[] {
                        sessionKey,
                        revisionCheckResults}, callback, asyncState);
        }
        
        public OperationResultString EndConfirmChecksums(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void ConfirmChecksumsAsync(System.Guid sessionKey, System.Guid[] revisionCheckResults) {
            this.ConfirmChecksumsAsync(sessionKey, revisionCheckResults, null);
        }
        
        public void ConfirmChecksumsAsync(System.Guid sessionKey, System.Guid[] revisionCheckResults, object userState) {
            if ((this.ConfirmChecksumsOperationCompleted == null)) {
                this.ConfirmChecksumsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnConfirmChecksumsOperationCompleted);
            }
            this.InvokeAsync("ConfirmChecksums", new object[] {
                        sessionKey,
                        revisionCheckResults}, this.ConfirmChecksumsOperationCompleted, userState);
        }
        
        private void OnConfirmChecksumsOperationCompleted(object arg) {
            if ((this.ConfirmChecksumsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ConfirmChecksumsCompleted(this, new ConfirmChecksumsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/StartUploadDebugInfo", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PrepareUploadResultString StartUploadDebugInfo(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, int debugMode, bool resume) {
            object[] results = this.Invoke("StartUploadDebugInfo", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        debugMode,
                        resume});
            return ((PrepareUploadResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginStartUploadDebugInfo(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, int debugMode, bool resume, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("StartUploadDebugInfo", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        debugMode,
                        resume}, callback, asyncState);
        }
        
        public PrepareUploadResultString EndStartUploadDebugInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PrepareUploadResultString)(results[0]));
        }
        
        public void StartUploadDebugInfoAsync(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, int debugMode, bool resume) {
            this.StartUploadDebugInfoAsync(sessionKey, storageInfo, revisionInfo, debugMode, resume, null);
        }
        
        public void StartUploadDebugInfoAsync(System.Guid sessionKey, StorageInfo storageInfo, RevisionInfo revisionInfo, int debugMode, bool resume, object userState) {
            if ((this.StartUploadDebugInfoOperationCompleted == null)) {
                this.StartUploadDebugInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartUploadDebugInfoOperationCompleted);
            }
            this.InvokeAsync("StartUploadDebugInfo", new object[] {
                        sessionKey,
                        storageInfo,
                        revisionInfo,
                        debugMode,
                        resume}, this.StartUploadDebugInfoOperationCompleted, userState);
        }
        
        private void OnStartUploadDebugInfoOperationCompleted(object arg) {
            if ((this.StartUploadDebugInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StartUploadDebugInfoCompleted(this, new StartUploadDebugInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/CommitDebugInfo", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CommitDebugInfo(System.Guid sessionKey, System.Guid revisionId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] checksum) {
            object[] results = this.Invoke("CommitDebugInfo", new object[] {
                        sessionKey,
                        revisionId,
                        checksum});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginCommitDebugInfo(System.Guid sessionKey, System.Guid revisionId, byte[] checksum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CommitDebugInfo", new object[] {
                        sessionKey,
                        revisionId,
                        checksum}, callback, asyncState);
        }
        
        public OperationResultString EndCommitDebugInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void CommitDebugInfoAsync(System.Guid sessionKey, System.Guid revisionId, byte[] checksum) {
            this.CommitDebugInfoAsync(sessionKey, revisionId, checksum, null);
        }
        
        public void CommitDebugInfoAsync(System.Guid sessionKey, System.Guid revisionId, byte[] checksum, object userState) {
            if ((this.CommitDebugInfoOperationCompleted == null)) {
                this.CommitDebugInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitDebugInfoOperationCompleted);
            }
            this.InvokeAsync("CommitDebugInfo", new object[] {
                        sessionKey,
                        revisionId,
                        checksum}, this.CommitDebugInfoOperationCompleted, userState);
        }
        
        private void OnCommitDebugInfoOperationCompleted(object arg) {
            if ((this.CommitDebugInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitDebugInfoCompleted(this, new CommitDebugInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.storage-repository.example/RollbackDebugInfo", RequestNamespace="http://www.storage-repository.example/", ResponseNamespace="http://www.storage-repository.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString RollbackDebugInfo(System.Guid sessionKey, System.Guid revisionId, string message) {
            object[] results = this.Invoke("RollbackDebugInfo", new object[] {
                        sessionKey,
                        revisionId,
                        message});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginRollbackDebugInfo(System.Guid sessionKey, System.Guid revisionId, string message, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RollbackDebugInfo", new object[] {
                        sessionKey,
                        revisionId,
                        message}, callback, asyncState);
        }
        
        public OperationResultString EndRollbackDebugInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void RollbackDebugInfoAsync(System.Guid sessionKey, System.Guid revisionId, string message) {
            this.RollbackDebugInfoAsync(sessionKey, revisionId, message, null);
        }
        
        public void RollbackDebugInfoAsync(System.Guid sessionKey, System.Guid revisionId, string message, object userState) {
            if ((this.RollbackDebugInfoOperationCompleted == null)) {
                this.RollbackDebugInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRollbackDebugInfoOperationCompleted);
            }
            this.InvokeAsync("RollbackDebugInfo", new object[] {
                        sessionKey,
                        revisionId,
                        message}, this.RollbackDebugInfoOperationCompleted, userState);
        }
        
        private void OnRollbackDebugInfoOperationCompleted(object arg) {
            if ((this.RollbackDebugInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RollbackDebugInfoCompleted(this, new RollbackDebugInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        protected override System.Net.WebRequest GetWebRequest(System.Uri uri) {
            System.Net.HttpWebRequest req = ((System.Net.HttpWebRequest)(base.GetWebRequest(uri)));
            req.KeepAlive = false;
            return req;
        }
    }
}
