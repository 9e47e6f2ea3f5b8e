/*
 * A SOAP client proxy for a file service's upload, commit, delete, listing and download-check
 * operations. Each remote operation is exposed in three ways. There is a blocking call, a
 * Begin/End pair built on IAsyncResult, and an event-based Async method whose result comes back
 * through a private completion callback. Every call sends the object held in the AuthHeaderValue
 * member as a SOAP header, so that member should be set before any request goes out. Callbacks and
 * handler fields are kept per operation, so overlapping calls to different operations report to
 * different events.
 */
namespace UmsForAgent {
    /// <remarks/>
    public partial class ClientUserManagementService {
        
        /// <summary>
        /// This call blocks the calling thread until the server answers. The action URI and the
        /// request and response namespaces in the attribute must match the service contract. With
        /// the Wrapped parameter style, the files argument is serialized inside an element named
        /// after the operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/StartUploadingFiles", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfStartUploadingFilesResult_File StartUploadingFiles(FileForUpload[] files) {
            // Invoke finds this proxy method's serialization metadata by the name string, so the
            // string must equal the method name. The entries in the object array map by position
            // to the method's parameters. A SOAP fault or transport failure is thrown from here as
            // an exception; it is not returned as a result.
            object[] results = this.Invoke("StartUploadingFiles", new object[] {
                        files});
            // Element 0 of the returned array holds the operation's return value. If the response
            // carries no such element, the value is null, and the cast passes that null through to
            // the caller.
            return ((OperationResultString2OfArrayOfStartUploadingFilesResult_File)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginStartUploadingFiles(FileForUpload[] files, System.AsyncCallback callback, object asyncState) {
            // This starts the request and returns at once without waiting for the reply. The
            // callback receives the IAsyncResult when the reply arrives. This path never raises
            // the StartUploadingFiles completed event; that event belongs only to
            // StartUploadingFilesAsync.
            return this.BeginInvoke("StartUploadingFiles", new object[] {
                        files}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfArrayOfStartUploadingFilesResult_File EndStartUploadingFiles(System.IAsyncResult asyncResult) {
            // EndInvoke waits if the request has not finished yet. It rethrows any exception the
            // call produced. The argument must be the IAsyncResult returned by
            // BeginStartUploadingFiles on this same proxy instance.
            object[] results = this.EndInvoke(asyncResult);
            // The cast is the same as in the blocking call, so both paths give the caller the same
            // result type.
            return ((OperationResultString2OfArrayOfStartUploadingFilesResult_File)(results[0]));
        }
        
        /// <remarks/>
        public void StartUploadingFilesAsync(FileForUpload[] files) {
            // Passing a null user state means the completed event arguments carry null in
            // UserState.
            this.StartUploadingFilesAsync(files, null);
        }
        
        /// <remarks/>
        public void StartUploadingFilesAsync(FileForUpload[] files, object userState) {
            // The completion callback delegate is created on the first async call and reused by
            // every later call of this operation. Both StartUploadingFilesAsync overloads share
            // it.
            if ((this.StartUploadingFilesOperationCompleted == null)) {
                // The callback points at OnStartUploadingFilesOperationCompleted, which turns the
                // framework's generic completion data into the operation-specific event.
                this.StartUploadingFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartUploadingFilesOperationCompleted);
            }
            // InvokeAsync captures the caller's synchronization context through the async
            // operation manager. When called from a UI thread, the completion callback is
            // therefore posted back to that thread.
            this.InvokeAsync("StartUploadingFiles", new object[] {
                        files}, this.StartUploadingFilesOperationCompleted, userState);
        }
        
        /// <summary>
        /// This runs through the stored SendOrPostCallback once the request ends, whether it
        /// succeeded, failed or was cancelled.
        /// </summary>
        private void OnStartUploadingFilesOperationCompleted(object arg) {
            // If no handler is attached, the outcome is dropped, and that includes any error,
            // which is not thrown anywhere else.
            if ((this.startUploadingFilesCompleted != null)) {
                // The argument is the InvokeCompletedEventArgs that the framework hands to the
                // callback registered in StartUploadingFilesAsync.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are copied into the operation-specific
                // arguments in that order, so handlers can tell a fault apart from a cancellation.
                this.startUploadingFilesCompleted(this, new StartUploadingFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This works like StartUploadingFiles, but it takes FileForUpload2 elements and posts to
        /// its own action URI. It returns the same wrapper type, so callers can handle both
        /// variants' responses with one code path.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/StartUploadingFilesA", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfStartUploadingFilesResult_File StartUploadingFilesA(FileForUpload2[] files) {
            // The name must stay StartUploadingFilesA so that the framework uses this method's
            // metadata and action, not those of StartUploadingFiles.
            object[] results = this.Invoke("StartUploadingFilesA", new object[] {
                        files});
            // Element 0 is the return value; a missing value arrives as null.
            return ((OperationResultString2OfArrayOfStartUploadingFilesResult_File)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginStartUploadingFilesA(FileForUpload2[] files, System.AsyncCallback callback, object asyncState) {
            // The Begin path reports only to the callback given here and never to the
            // StartUploadingFilesA completed event.
            return this.BeginInvoke("StartUploadingFilesA", new object[] {
                        files}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfArrayOfStartUploadingFilesResult_File EndStartUploadingFilesA(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginStartUploadingFilesA; errors from the call surface
            // here.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfArrayOfStartUploadingFilesResult_File)(results[0]));
        }
        
        /// <remarks/>
        public void StartUploadingFilesAAsync(FileForUpload2[] files) {
            // This delegates with a null user state.
            this.StartUploadingFilesAAsync(files, null);
        }
        
        /// <remarks/>
        public void StartUploadingFilesAAsync(FileForUpload2[] files, object userState) {
            // This callback field is separate from the one StartUploadingFiles uses, so
            // completions of the two variants reach their own events.
            if ((this.StartUploadingFilesAOperationCompleted == null)) {
                this.StartUploadingFilesAOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartUploadingFilesAOperationCompleted);
            }
            // The completion is posted to the synchronization context captured at this call.
            this.InvokeAsync("StartUploadingFilesA", new object[] {
                        files}, this.StartUploadingFilesAOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for StartUploadingFilesAAsync, and it runs after
        /// success, failure or cancellation.
        /// </summary>
        private void OnStartUploadingFilesAOperationCompleted(object arg) {
            // With no subscriber, the result and any error are discarded.
            if ((this.startUploadingFilesACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The four framework values are forwarded unchanged into
                // StartUploadingFilesACompletedEventArgs.
                this.startUploadingFilesACompleted(this, new StartUploadingFilesACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This takes two parallel string arrays. The proxy sends both exactly as given and does
        /// not compare their lengths or contents.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/CommitUploadingFiles", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CommitUploadingFiles(string[] files, string[] blobIds) {
            // The array order, files first and then blobIds, follows the parameter order. Because
            // both are string arrays, swapping them here would compile and send each list under
            // the other's element name without any error.
            object[] results = this.Invoke("CommitUploadingFiles", new object[] {
                        files,
                        blobIds});
            // The reply is a plain string-result wrapper, not an array result as in the upload
            // start calls.
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommitUploadingFiles(string[] files, string[] blobIds, System.AsyncCallback callback, object asyncState) {
            // The same position rule applies as in the blocking call: files first, then blobIds.
            return this.BeginInvoke("CommitUploadingFiles", new object[] {
                        files,
                        blobIds}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndCommitUploadingFiles(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginCommitUploadingFiles; exceptions from the request
            // are rethrown here.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void CommitUploadingFilesAsync(string[] files, string[] blobIds) {
            // This forwards both arrays with a null user state.
            this.CommitUploadingFilesAsync(files, blobIds, null);
        }
        
        /// <remarks/>
        public void CommitUploadingFilesAsync(string[] files, string[] blobIds, object userState) {
            // The callback is created lazily and then shared by both CommitUploadingFilesAsync
            // overloads.
            if ((this.CommitUploadingFilesOperationCompleted == null)) {
                this.CommitUploadingFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitUploadingFilesOperationCompleted);
            }
            // The arguments are packed in parameter order, with the callback and user state passed
            // through to the framework.
            this.InvokeAsync("CommitUploadingFiles", new object[] {
                        files,
                        blobIds}, this.CommitUploadingFilesOperationCompleted, userState);
        }
        
        /// <summary>
        /// This runs when a CommitUploadingFilesAsync request finishes in any way.
        /// </summary>
        private void OnCommitUploadingFilesOperationCompleted(object arg) {
            // If no handler is attached, the completion and any error are ignored.
            if ((this.commitUploadingFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are wrapped into
                // CommitUploadingFilesCompletedEventArgs.
                this.commitUploadingFilesCompleted(this, new CommitUploadingFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This adds an integer storageId ahead of the same two parallel arrays used by
        /// CommitUploadingFiles. The proxy does not check its value, so zero or a negative number
        /// is sent as is.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/CommitUploadingFilesA", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CommitUploadingFilesA(int storageId, string[] files, string[] blobIds) {
            // storageId is boxed as the first element to match the first parameter; files and
            // blobIds follow in order.
            object[] results = this.Invoke("CommitUploadingFilesA", new object[] {
                        storageId,
                        files,
                        blobIds});
            // Element 0 is the string-result wrapper, or null if the reply has none.
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommitUploadingFilesA(int storageId, string[] files, string[] blobIds, System.AsyncCallback callback, object asyncState) {
            // Same argument order as the blocking call: storageId, files, blobIds.
            return this.BeginInvoke("CommitUploadingFilesA", new object[] {
                        storageId,
                        files,
                        blobIds}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndCommitUploadingFilesA(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginCommitUploadingFilesA; failures rethrow here.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void CommitUploadingFilesAAsync(int storageId, string[] files, string[] blobIds) {
            // This forwards all three arguments with a null user state.
            this.CommitUploadingFilesAAsync(storageId, files, blobIds, null);
        }
        
        /// <remarks/>
        public void CommitUploadingFilesAAsync(int storageId, string[] files, string[] blobIds, object userState) {
            // This operation's own callback field is created once and reused.
            if ((this.CommitUploadingFilesAOperationCompleted == null)) {
                this.CommitUploadingFilesAOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitUploadingFilesAOperationCompleted);
            }
            // The argument array follows the parameter order, and the completion is posted to the
            // captured context.
            this.InvokeAsync("CommitUploadingFilesA", new object[] {
                        storageId,
                        files,
                        blobIds}, this.CommitUploadingFilesAOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for CommitUploadingFilesAAsync.
        /// </summary>
        private void OnCommitUploadingFilesAOperationCompleted(object arg) {
            // If no handler is attached, the completion is lost.
            if ((this.commitUploadingFilesACompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The framework values are copied into CommitUploadingFilesACompletedEventArgs.
                this.commitUploadingFilesACompleted(this, new CommitUploadingFilesACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This replaces the two parallel string arrays with one CommittedFile array, so each
        /// element carries its own fields instead of relying on matching positions across two
        /// arrays. storageId is sent first, as in CommitUploadingFilesA.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/CommitUploadingFilesB", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CommitUploadingFilesB(int storageId, CommittedFile[] files) {
            // The two entries map to storageId and files in that order.
            object[] results = this.Invoke("CommitUploadingFilesB", new object[] {
                        storageId,
                        files});
            // The cast gives the string-result wrapper, or null if the reply has none.
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommitUploadingFilesB(int storageId, CommittedFile[] files, System.AsyncCallback callback, object asyncState) {
            // The Begin variant uses the same argument order and reports only to the given
            // callback.
            return this.BeginInvoke("CommitUploadingFilesB", new object[] {
                        storageId,
                        files}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndCommitUploadingFilesB(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginCommitUploadingFilesB; exceptions surface here.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void CommitUploadingFilesBAsync(int storageId, CommittedFile[] files) {
            // This delegates with a null user state.
            this.CommitUploadingFilesBAsync(storageId, files, null);
        }
        
        /// <remarks/>
        public void CommitUploadingFilesBAsync(int storageId, CommittedFile[] files, object userState) {
            // This callback field is distinct from those of the A and C commit variants.
            if ((this.CommitUploadingFilesBOperationCompleted == null)) {
                this.CommitUploadingFilesBOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitUploadingFilesBOperationCompleted);
            }
            // The request is queued with this operation's callback and the caller's user state.
            this.InvokeAsync("CommitUploadingFilesB", new object[] {
                        storageId,
                        files}, this.CommitUploadingFilesBOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for CommitUploadingFilesBAsync.
        /// </summary>
        private void OnCommitUploadingFilesBOperationCompleted(object arg) {
            // Without a subscriber, the outcome is discarded.
            if ((this.commitUploadingFilesBCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The four values are forwarded into CommitUploadingFilesBCompletedEventArgs.
                this.commitUploadingFilesBCompleted(this, new CommitUploadingFilesBCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This extends CommitUploadingFilesB with expireAfterDays. The integer goes out unchanged:
        /// for example, 30 is serialized as 30, and the proxy passes 0 or a negative value through
        /// without any range check.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/CommitUploadingFilesC", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CommitUploadingFilesC(int storageId, CommittedFile[] files, int expireAfterDays) {
            // The array positions follow storageId, files, expireAfterDays. The two integers could
            // be swapped here without a compile error.
            object[] results = this.Invoke("CommitUploadingFilesC", new object[] {
                        storageId,
                        files,
                        expireAfterDays});
            // Element 0 holds the result wrapper.
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommitUploadingFilesC(int storageId, CommittedFile[] files, int expireAfterDays, System.AsyncCallback callback, object asyncState) {
            // Same three-argument order as the blocking call.
            return this.BeginInvoke("CommitUploadingFilesC", new object[] {
                        storageId,
                        files,
                        expireAfterDays}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndCommitUploadingFilesC(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginCommitUploadingFilesC.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void CommitUploadingFilesCAsync(int storageId, CommittedFile[] files, int expireAfterDays) {
            // This forwards all arguments with a null user state.
            this.CommitUploadingFilesCAsync(storageId, files, expireAfterDays, null);
        }
        
        /// <remarks/>
        public void CommitUploadingFilesCAsync(int storageId, CommittedFile[] files, int expireAfterDays, object userState) {
            // This operation's callback is created lazily once.
            if ((this.CommitUploadingFilesCOperationCompleted == null)) {
                this.CommitUploadingFilesCOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitUploadingFilesCOperationCompleted);
            }
            // The arguments are packed in parameter order for InvokeAsync.
            this.InvokeAsync("CommitUploadingFilesC", new object[] {
                        storageId,
                        files,
                        expireAfterDays}, this.CommitUploadingFilesCOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for CommitUploadingFilesCAsync.
        /// </summary>
        private void OnCommitUploadingFilesCOperationCompleted(object arg) {
            // If no handler is attached, the completion is dropped.
            if ((this.commitUploadingFilesCCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The four values are wrapped into CommitUploadingFilesCCompletedEventArgs.
                this.commitUploadingFilesCCompleted(this, new CommitUploadingFilesCCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This takes no arguments, so the request body holds only the empty operation wrapper
        /// element alongside the auth header.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/StopFilesUploading", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString StopFilesUploading() {
            // An empty array stands for "no parameters"; Invoke still needs an array instance.
            object[] results = this.Invoke("StopFilesUploading", new object[0]);
            // Element 0 is the string-result wrapper.
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginStopFilesUploading(System.AsyncCallback callback, object asyncState) {
            // The Begin form likewise passes an empty argument array.
            return this.BeginInvoke("StopFilesUploading", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndStopFilesUploading(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginStopFilesUploading; errors rethrow here.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void StopFilesUploadingAsync() {
            // This delegates with a null user state.
            this.StopFilesUploadingAsync(null);
        }
        
        /// <remarks/>
        public void StopFilesUploadingAsync(object userState) {
            // The callback field is created once for this operation.
            if ((this.StopFilesUploadingOperationCompleted == null)) {
                this.StopFilesUploadingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStopFilesUploadingOperationCompleted);
            }
            // The completion is posted back through the captured synchronization context.
            this.InvokeAsync("StopFilesUploading", new object[0], this.StopFilesUploadingOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for StopFilesUploadingAsync.
        /// </summary>
        private void OnStopFilesUploadingOperationCompleted(object arg) {
            // Without a subscriber, the outcome is ignored.
            if ((this.stopFilesUploadingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The values are forwarded into StopFilesUploadingCompletedEventArgs.
                this.stopFilesUploadingCompleted(this, new StopFilesUploadingCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This sends a list of file identifiers as strings. The proxy sends the list as given,
        /// including duplicates or an empty array.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/MarkFilesAsDeleted", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString MarkFilesAsDeleted(string[] files) {
            // The single array maps to the files parameter.
            object[] results = this.Invoke("MarkFilesAsDeleted", new object[] {
                        files});
            // The cast gives the string-result wrapper or null.
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginMarkFilesAsDeleted(string[] files, System.AsyncCallback callback, object asyncState) {
            // Same single-argument array as the blocking call.
            return this.BeginInvoke("MarkFilesAsDeleted", new object[] {
                        files}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndMarkFilesAsDeleted(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginMarkFilesAsDeleted.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void MarkFilesAsDeletedAsync(string[] files) {
            // This delegates with a null user state.
            this.MarkFilesAsDeletedAsync(files, null);
        }
        
        /// <remarks/>
        public void MarkFilesAsDeletedAsync(string[] files, object userState) {
            // This operation's callback is created on first use.
            if ((this.MarkFilesAsDeletedOperationCompleted == null)) {
                this.MarkFilesAsDeletedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMarkFilesAsDeletedOperationCompleted);
            }
            // The file list is queued for sending with this operation's callback.
            this.InvokeAsync("MarkFilesAsDeleted", new object[] {
                        files}, this.MarkFilesAsDeletedOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for MarkFilesAsDeletedAsync.
        /// </summary>
        private void OnMarkFilesAsDeletedOperationCompleted(object arg) {
            // If no handler is attached, the completion and any error are dropped.
            if ((this.markFilesAsDeletedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The four values are copied into MarkFilesAsDeletedCompletedEventArgs.
                this.markFilesAsDeletedCompleted(this, new MarkFilesAsDeletedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This sends a Guid, an integer folder id and a flag. The XML serializer writes the Guid
        /// in its standard hyphenated text form and the flag as true or false.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/GetFolderContent", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfUploadedFileForDownloadString GetFolderContent(System.Guid agentId, int folderId, bool showDeleted) {
            // The array order agentId, folderId, showDeleted must match the parameter order.
            object[] results = this.Invoke("GetFolderContent", new object[] {
                        agentId,
                        folderId,
                        showDeleted});
            // The result is an array-bearing wrapper type, different from the plain string result
            // of the commit calls.
            return ((OperationResultString2OfArrayOfUploadedFileForDownloadString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFolderContent(System.Guid agentId, int folderId, bool showDeleted, System.AsyncCallback callback, object asyncState) {
            // Same three-argument order for the Begin form.
            return this.BeginInvoke("GetFolderContent", new object[] {
                        agentId,
                        folderId,
                        showDeleted}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfArrayOfUploadedFileForDownloadString EndGetFolderContent(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginGetFolderContent.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfArrayOfUploadedFileForDownloadString)(results[0]));
        }
        
        /// <remarks/>
        public void GetFolderContentAsync(System.Guid agentId, int folderId, bool showDeleted) {
            // This forwards the arguments with a null user state.
            this.GetFolderContentAsync(agentId, folderId, showDeleted, null);
        }
        
        /// <remarks/>
        public void GetFolderContentAsync(System.Guid agentId, int folderId, bool showDeleted, object userState) {
            // The callback field is created once and shared by both GetFolderContentAsync
            // overloads.
            if ((this.GetFolderContentOperationCompleted == null)) {
                this.GetFolderContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFolderContentOperationCompleted);
            }
            // The arguments are queued in parameter order.
            this.InvokeAsync("GetFolderContent", new object[] {
                        agentId,
                        folderId,
                        showDeleted}, this.GetFolderContentOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for GetFolderContentAsync.
        /// </summary>
        private void OnGetFolderContentOperationCompleted(object arg) {
            // Without a subscriber, the result is discarded.
            if ((this.getFolderContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The values are wrapped into GetFolderContentCompletedEventArgs.
                this.getFolderContentCompleted(this, new GetFolderContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This takes no arguments and returns a wrapper around an array of FileServerInfo.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/GetServersWithFiles", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfFileServerInfo GetServersWithFiles() {
            // An empty argument array is passed because the operation has no parameters.
            object[] results = this.Invoke("GetServersWithFiles", new object[0]);
            return ((OperationResultString2OfArrayOfFileServerInfo)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetServersWithFiles(System.AsyncCallback callback, object asyncState) {
            // The Begin form also sends no arguments.
            return this.BeginInvoke("GetServersWithFiles", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfArrayOfFileServerInfo EndGetServersWithFiles(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginGetServersWithFiles.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfArrayOfFileServerInfo)(results[0]));
        }
        
        /// <remarks/>
        public void GetServersWithFilesAsync() {
            // This delegates with a null user state.
            this.GetServersWithFilesAsync(null);
        }
        
        /// <remarks/>
        public void GetServersWithFilesAsync(object userState) {
            // The callback field for this operation is created lazily.
            if ((this.GetServersWithFilesOperationCompleted == null)) {
                this.GetServersWithFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServersWithFilesOperationCompleted);
            }
            // The request is queued with no arguments.
            this.InvokeAsync("GetServersWithFiles", new object[0], this.GetServersWithFilesOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for GetServersWithFilesAsync.
        /// </summary>
        private void OnGetServersWithFilesOperationCompleted(object arg) {
            // If no handler is attached, the completion is dropped.
            if ((this.getServersWithFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The values are forwarded into GetServersWithFilesCompletedEventArgs.
                this.getServersWithFilesCompleted(this, new GetServersWithFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The date is serialized by the XML serializer according to its Kind. A Utc value is
        /// written with a Z suffix, a Local value with the machine's offset, and an Unspecified
        /// value with no offset, so the same clock time can reach the server as different instants.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/GetFilesListForDownload", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfDownloadedFileInfo GetFilesListForDownload(System.Guid agentId, System.DateTime date, string[] objectIds) {
            // The positions must stay agentId, date, objectIds.
            object[] results = this.Invoke("GetFilesListForDownload", new object[] {
                        agentId,
                        date,
                        objectIds});
            // The result wraps an array of DownloadedFileInfo.
            return ((OperationResultString2OfArrayOfDownloadedFileInfo)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetFilesListForDownload(System.Guid agentId, System.DateTime date, string[] objectIds, System.AsyncCallback callback, object asyncState) {
            // Same argument order as the blocking call.
            return this.BeginInvoke("GetFilesListForDownload", new object[] {
                        agentId,
                        date,
                        objectIds}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfArrayOfDownloadedFileInfo EndGetFilesListForDownload(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginGetFilesListForDownload.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfArrayOfDownloadedFileInfo)(results[0]));
        }
        
        /// <remarks/>
        public void GetFilesListForDownloadAsync(System.Guid agentId, System.DateTime date, string[] objectIds) {
            // This forwards the arguments with a null user state.
            this.GetFilesListForDownloadAsync(agentId, date, objectIds, null);
        }
        
        /// <remarks/>
        public void GetFilesListForDownloadAsync(System.Guid agentId, System.DateTime date, string[] objectIds, object userState) {
            // The callback field for this operation is created once.
            if ((this.GetFilesListForDownloadOperationCompleted == null)) {
                this.GetFilesListForDownloadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFilesListForDownloadOperationCompleted);
            }
            // The arguments are queued in parameter order.
            this.InvokeAsync("GetFilesListForDownload", new object[] {
                        agentId,
                        date,
                        objectIds}, this.GetFilesListForDownloadOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for GetFilesListForDownloadAsync.
        /// </summary>
        private void OnGetFilesListForDownloadOperationCompleted(object arg) {
            // Without a subscriber, the outcome is ignored.
            if ((this.getFilesListForDownloadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The values are wrapped into GetFilesListForDownloadCompletedEventArgs.
                this.getFilesListForDownloadCompleted(this, new GetFilesListForDownloadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This takes the same three arguments as GetFilesListForDownload plus passphraseHash. The
        /// proxy sends that string exactly as given, so any hashing has to happen before this call,
        /// and the date follows the same Kind rules.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/CanDownloadFiles", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString CanDownloadFiles(System.Guid agentId, System.DateTime date, string[] objectIds, string passphraseHash) {
            // The four values are packed in parameter order; passphraseHash is last.
            object[] results = this.Invoke("CanDownloadFiles", new object[] {
                        agentId,
                        date,
                        objectIds,
                        passphraseHash});
            // Element 0 holds the string-result wrapper.
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCanDownloadFiles(System.Guid agentId, System.DateTime date, string[] objectIds, string passphraseHash, System.AsyncCallback callback, object asyncState) {
            // Same four-argument order for the Begin form.
            return this.BeginInvoke("CanDownloadFiles", new object[] {
                        agentId,
                        date,
                        objectIds,
                        passphraseHash}, callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndCanDownloadFiles(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginCanDownloadFiles.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void CanDownloadFilesAsync(System.Guid agentId, System.DateTime date, string[] objectIds, string passphraseHash) {
            // This forwards all four arguments with a null user state.
            this.CanDownloadFilesAsync(agentId, date, objectIds, passphraseHash, null);
        }
        
        /// <remarks/>
        public void CanDownloadFilesAsync(System.Guid agentId, System.DateTime date, string[] objectIds, string passphraseHash, object userState) {
            // The callback field is created lazily for this operation.
            if ((this.CanDownloadFilesOperationCompleted == null)) {
                this.CanDownloadFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCanDownloadFilesOperationCompleted);
            }
            // The arguments are queued in parameter order with this operation's callback.
            this.InvokeAsync("CanDownloadFiles", new object[] {
                        agentId,
                        date,
                        objectIds,
                        passphraseHash}, this.CanDownloadFilesOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for CanDownloadFilesAsync.
        /// </summary>
        private void OnCanDownloadFilesOperationCompleted(object arg) {
            // If no handler is attached, the completion is dropped.
            if ((this.canDownloadFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The values are forwarded into CanDownloadFilesCompletedEventArgs.
                this.canDownloadFilesCompleted(this, new CanDownloadFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Unlike MarkFilesAsDeleted, this takes no file list; the request carries only the auth
        /// header and an empty wrapper.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/MarkAllFilesAsDeleted", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString MarkAllFilesAsDeleted() {
            // An empty argument array is passed.
            object[] results = this.Invoke("MarkAllFilesAsDeleted", new object[0]);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginMarkAllFilesAsDeleted(System.AsyncCallback callback, object asyncState) {
            // The Begin form also sends no arguments.
            return this.BeginInvoke("MarkAllFilesAsDeleted", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString EndMarkAllFilesAsDeleted(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginMarkAllFilesAsDeleted.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <remarks/>
        public void MarkAllFilesAsDeletedAsync() {
            // This delegates with a null user state.
            this.MarkAllFilesAsDeletedAsync(null);
        }
        
        /// <remarks/>
        public void MarkAllFilesAsDeletedAsync(object userState) {
            // The callback field for this operation is created once.
            if ((this.MarkAllFilesAsDeletedOperationCompleted == null)) {
                this.MarkAllFilesAsDeletedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMarkAllFilesAsDeletedOperationCompleted);
            }
            // The request is queued with no arguments.
            this.InvokeAsync("MarkAllFilesAsDeleted", new object[0], this.MarkAllFilesAsDeletedOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for MarkAllFilesAsDeletedAsync.
        /// </summary>
        private void OnMarkAllFilesAsDeletedOperationCompleted(object arg) {
            // Without a subscriber, the result and any error are discarded.
            if ((this.markAllFilesAsDeletedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The values are wrapped into MarkAllFilesAsDeletedCompletedEventArgs.
                this.markAllFilesAsDeletedCompleted(this, new MarkAllFilesAsDeletedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }   
        }
        
        /// <summary>
        /// This takes no arguments and returns a wrapper around an array of StorageInfo.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.vendor.example/GetAvailableStorages", RequestNamespace="http://ws.vendor.example/", ResponseNamespace="http://ws.vendor.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfStorageInfo GetAvailableStorages() {
            // An empty argument array is passed for the parameterless operation.
            object[] results = this.Invoke("GetAvailableStorages", new object[0]);
            return ((OperationResultString2OfArrayOfStorageInfo)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAvailableStorages(System.AsyncCallback callback, object asyncState) {
            // The Begin form sends no arguments either.
            return this.BeginInvoke("GetAvailableStorages", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public OperationResultString2OfArrayOfStorageInfo EndGetAvailableStorages(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult from BeginGetAvailableStorages.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfArrayOfStorageInfo)(results[0]));
        }
        
        /// <remarks/>
        public void GetAvailableStoragesAsync() {
            // This delegates with a null user state.
            this.GetAvailableStoragesAsync(null);
        }
        
        /// <remarks/>
        public void GetAvailableStoragesAsync(object userState) {
            // The callback field for this operation is created lazily.
            if ((this.GetAvailableStoragesOperationCompleted == null)) {
                this.GetAvailableStoragesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAvailableStoragesOperationCompleted);
            }
            // The request is queued with no arguments and this operation's callback.
            this.InvokeAsync("GetAvailableStorages", new object[0], this.GetAvailableStoragesOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion callback for GetAvailableStoragesAsync.
        /// </summary>
        private void OnGetAvailableStoragesOperationCompleted(object arg) {
            // If no handler is attached, the completion is dropped.
            if ((this.getAvailableStoragesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The values are forwarded into GetAvailableStoragesCompletedEventArgs.
                this.getAvailableStoragesCompleted(this, new GetAvailableStoragesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
