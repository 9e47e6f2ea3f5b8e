/*
 * Wraps six SOAP operations of a remote service as client calls: saving speed statistics,
 * selecting a storage by id, reporting upload progress for a revision, sending checksums, checking
 * whether a version string applies, and fetching notification hub details. Each operation has
 * three calling styles that end in the same base-class machinery. The blocking call goes through
 * Invoke, the Begin/End pair through BeginInvoke and EndInvoke, and the event-based Async
 * overloads through InvokeAsync, which raises a per-operation completion callback. All calls share
 * the AuthHeaderValue SOAP header and the transport settings from GetWebRequest.
 */
namespace UmsForAgent {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    public partial class ClientUserManagementService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// The SoapHeader attribute makes the member named AuthHeaderValue go out as a SOAP header
        /// with this request. The document/literal/wrapped settings place the parameters inside one
        /// element named after the operation, in the request namespace, and read the reply from the
        /// matching wrapped response element.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dbvault.example/SaveSpeedStats", RequestNamespace="http://www.dbvault.example/", ResponseNamespace="http://www.dbvault.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString SaveSpeedStats(SpeedTestStorageInfo[] stats) {
            // Invoke finds the parameter layout from this method's own metadata, so the object
            // array must list the arguments in the same order as the signature. It blocks until
            // the reply arrives and throws if the server returns a SOAP fault or the HTTP call
            // fails.
            object[] results = this.Invoke("SaveSpeedStats", new object[] {
                        stats});
            // The deserialized return value is the first element of the results array. With
            // wrapped style, a method that returns one value gives back a single-element array.
            return ((OperationResultString)(results[0]));
        }
        
        /// <summary>
        /// This is the start half of the IAsyncResult pattern. The request is sent in the
        /// background, and callback, if given, runs when the reply is ready.
        /// </summary>
        public System.IAsyncResult BeginSaveSpeedStats(SpeedTestStorageInfo[] stats, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveSpeedStats", new object[] {
                        stats}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke waits for the call started by BeginSaveSpeedStats if it is still running. A
        /// fault or transport error from that call is thrown here instead of in the Begin method.
        /// </summary>
        public OperationResultString EndSaveSpeedStats(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        /// <summary>
        /// This overload passes a null userState, so completion arrives with a null UserState on
        /// the event arguments.
        /// </summary>
        public void SaveSpeedStatsAsync(SpeedTestStorageInfo[] stats) {
            this.SaveSpeedStatsAsync(stats, null);
        }
        
        public void SaveSpeedStatsAsync(SpeedTestStorageInfo[] stats, object userState) {
            // The SendOrPostCallback is built on the first event-based call and kept in the field,
            // so later calls reuse the same delegate instead of allocating a new one.
            if ((this.SaveSpeedStatsOperationCompleted == null)) {
                this.SaveSpeedStatsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveSpeedStatsOperationCompleted);
            }
            // InvokeAsync returns at once. Errors and cancellation are not thrown here; they
            // arrive later in the Error and Cancelled values that the completion callback
            // receives.
            this.InvokeAsync("SaveSpeedStats", new object[] {
                        stats}, this.SaveSpeedStatsOperationCompleted, userState);
        }
        
        private void OnSaveSpeedStatsOperationCompleted(object arg) {
            // When no handler is attached, the finished call's result and any error are dropped
            // without notice.
            if ((this.saveSpeedStatsCompleted != null)) {
                // The base class passes the outcome as InvokeCompletedEventArgs. Results, Error,
                // Cancelled and UserState are copied into the operation-specific event arguments
                // before the handler runs.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveSpeedStatsCompleted(this, new SaveSpeedStatsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// This is the same pattern as SaveSpeedStats, with a single int argument. Because the
        /// argument is a value type, it is boxed into the parameter array.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dbvault.example/SelectStorage", RequestNamespace="http://www.dbvault.example/", ResponseNamespace="http://www.dbvault.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString SelectStorage(int storageId) {
            // The storage id goes to the server as it is, and no range check happens on the client
            // side.
            object[] results = this.Invoke("SelectStorage", new object[] {
                        storageId});
            return ((OperationResultString)(results[0]));
        }
        
        /// <summary>
        /// Pairs with EndSelectStorage, which must get this same IAsyncResult to collect the
        /// result.
        /// </summary>
        public System.IAsyncResult BeginSelectStorage(int storageId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SelectStorage", new object[] {
                        storageId}, callback, asyncState);
        }
        
        public OperationResultString EndSelectStorage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void SelectStorageAsync(int storageId) {
            this.SelectStorageAsync(storageId, null);
        }
        
        public void SelectStorageAsync(int storageId, object userState) {
            // The callback is created lazily here, just as in SaveSpeedStatsAsync, and
            // OnSelectStorageOperationCompleted raises the handler.
            if ((this.SelectStorageOperationCompleted == null)) {
                this.SelectStorageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSelectStorageOperationCompleted);
            }
            this.InvokeAsync("SelectStorage", new object[] {
                        storageId}, this.SelectStorageOperationCompleted, userState);
        }
        
        private void OnSelectStorageOperationCompleted(object arg) {
            if ((this.selectStorageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.selectStorageCompleted(this, new SelectStorageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This operation carries three values in the request. The GUID and the two 64-bit counts
        /// are each written as their own child element of the wrapped request.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dbvault.example/UpdateUploadProgress", RequestNamespace="http://www.dbvault.example/", ResponseNamespace="http://www.dbvault.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString UpdateUploadProgress(System.Guid revisionId, long numberOfTransferredBytes, long duration) {
            // The array order of revisionId, numberOfTransferredBytes and duration has to match
            // the signature. For example, passing bytes and duration the other way round would
            // still serialize, but the values would land under the wrong element names.
            object[] results = this.Invoke("UpdateUploadProgress", new object[] {
                        revisionId,
                        numberOfTransferredBytes,
                        duration});
            return ((OperationResultString)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form sends the same three values. The extra callback and asyncState
        /// arguments belong to the IAsyncResult pattern and are not sent to the server.
        /// </summary>
        public System.IAsyncResult BeginUpdateUploadProgress(System.Guid revisionId, long numberOfTransferredBytes, long duration, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateUploadProgress", new object[] {
                        revisionId,
                        numberOfTransferredBytes,
                        duration}, callback, asyncState);
        }
        
        public OperationResultString EndUpdateUploadProgress(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void UpdateUploadProgressAsync(System.Guid revisionId, long numberOfTransferredBytes, long duration) {
            this.UpdateUploadProgressAsync(revisionId, numberOfTransferredBytes, duration, null);
        }
        
        /// <summary>
        /// Shares the lazy callback setup with the other Async methods.
        /// OnUpdateUploadProgressOperationCompleted raises updateUploadProgressCompleted with the
        /// outcome.
        /// </summary>
        public void UpdateUploadProgressAsync(System.Guid revisionId, long numberOfTransferredBytes, long duration, object userState) {
            if ((this.UpdateUploadProgressOperationCompleted == null)) {
                this.UpdateUploadProgressOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateUploadProgressOperationCompleted);
            }
            this.InvokeAsync("UpdateUploadProgress", new object[] {
                        revisionId,
                        numberOfTransferredBytes,
                        duration}, this.UpdateUploadProgressOperationCompleted, userState);
        }
        
        private void OnUpdateUploadProgressOperationCompleted(object arg) {
            if ((this.updateUploadProgressCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateUploadProgressCompleted(this, new UpdateUploadProgressCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// The whole ChecksumInfo array is serialized into one request. For example, three entries
        /// become three repeated elements inside the wrapped parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dbvault.example/SendChecksums", RequestNamespace="http://www.dbvault.example/", ResponseNamespace="http://www.dbvault.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString SendChecksums(ChecksumInfo[] checksums) {
            object[] results = this.Invoke("SendChecksums", new object[] {
                        checksums});
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginSendChecksums(ChecksumInfo[] checksums, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendChecksums", new object[] {
                        checksums}, callback, asyncState);
        }
        
        public OperationResultString EndSendChecksums(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void SendChecksumsAsync(ChecksumInfo[] checksums) {
            this.SendChecksumsAsync(checksums, null);
        }
        
        /// <summary>
        /// A single cached callback serves every SendChecksumsAsync call. UserState is what tells
        /// concurrent calls apart when their completions arrive.
        /// </summary>
        public void SendChecksumsAsync(ChecksumInfo[] checksums, object userState) {
            if ((this.SendChecksumsOperationCompleted == null)) {
                this.SendChecksumsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendChecksumsOperationCompleted);
            }
            this.InvokeAsync("SendChecksums", new object[] {
                        checksums}, this.SendChecksumsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises sendChecksumsCompleted only when a handler is attached, with the same copy of the
        /// outcome used by the other completion methods.
        /// </summary>
        private void OnSendChecksumsOperationCompleted(object arg) {
            if ((this.sendChecksumsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.sendChecksumsCompleted(this, new SendChecksumsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Unlike the earlier operations, the reply type here is
        /// OperationResultString2OfVersionApplicabilityString rather than OperationResultString.
        /// The string version is sent as given.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dbvault.example/CheckVersionApplicability", RequestNamespace="http://www.dbvault.example/", ResponseNamespace="http://www.dbvault.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfVersionApplicabilityString CheckVersionApplicability(string version) {
            object[] results = this.Invoke("CheckVersionApplicability", new object[] {
                        version});
            // The cast must name the response type declared for this operation. If the server's
            // reply deserializes to another type, an InvalidCastException is thrown here.
            return ((OperationResultString2OfVersionApplicabilityString)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckVersionApplicability(string version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckVersionApplicability", new object[] {
                        version}, callback, asyncState);
        }
        
        public OperationResultString2OfVersionApplicabilityString EndCheckVersionApplicability(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfVersionApplicabilityString)(results[0]));
        }
        
        public void CheckVersionApplicabilityAsync(string version) {
            this.CheckVersionApplicabilityAsync(version, null);
        }
        
        public void CheckVersionApplicabilityAsync(string version, object userState) {
            if ((this.CheckVersionApplicabilityOperationCompleted == null)) {
                this.CheckVersionApplicabilityOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckVersionApplicabilityOperationCompleted);
            }
            this.InvokeAsync("CheckVersionApplicability", new object[] {
                        version}, this.CheckVersionApplicabilityOperationCompleted, userState);
        }
        
        private void OnCheckVersionApplicabilityOperationCompleted(object arg) {
            if ((this.checkVersionApplicabilityCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkVersionApplicabilityCompleted(this, new CheckVersionApplicabilityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// The attributes come in a different order here, but attribute order has no effect. The
        /// auth header is still sent with this request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dbvault.example/GetNotificationHubDetails", RequestNamespace="http://www.dbvault.example/", ResponseNamespace="http://www.dbvault.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        public OperationResultString2OfHubDetailsString GetNotificationHubDetails() {
            // The operation takes no parameters, so an empty array is passed instead of null,
            // which matches a signature with zero arguments.
            object[] results = this.Invoke("GetNotificationHubDetails", new object[0]);
            return ((OperationResultString2OfHubDetailsString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetNotificationHubDetails(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetNotificationHubDetails", new object[0], callback, asyncState);
        }
        
        public OperationResultString2OfHubDetailsString EndGetNotificationHubDetails(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfHubDetailsString)(results[0]));
        }
        
        public void GetNotificationHubDetailsAsync() {
            this.GetNotificationHubDetailsAsync(null);
        }
        
        /// <summary>
        /// Only userState goes to InvokeAsync along with the empty parameter array and the lazily
        /// created completion callback.
        /// </summary>
        public void GetNotificationHubDetailsAsync(object userState) {
            if ((this.GetNotificationHubDetailsOperationCompleted == null)) {
                this.GetNotificationHubDetailsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNotificationHubDetailsOperationCompleted);
            }
            this.InvokeAsync("GetNotificationHubDetails", new object[0], this.GetNotificationHubDetailsOperationCompleted, userState);
        }
        
        private void OnGetNotificationHubDetailsOperationCompleted(object arg) {
            if ((this.getNotificationHubDetailsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getNotificationHubDetailsCompleted(this, new GetNotificationHubDetailsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Forwards to the base class, which cancels the pending event-based call started with this
        /// userState. That call's completion then reports Cancelled rather than a result.
        /// </summary>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        /// <summary>
        /// Every Invoke, BeginInvoke and InvokeAsync call above creates its request through this
        /// override, so the settings here apply to all six operations.
        /// </summary>
        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            // The cast to HttpWebRequest assumes the service Url uses http or https. Another
            // scheme would give a different WebRequest type, and the cast would throw.
            var httpWebRequest = (System.Net.HttpWebRequest)base.GetWebRequest(uri);
            // With keep-alive off, each request asks the server to close the connection after its
            // response. Every call then opens a fresh connection instead of reusing a pooled one.
            httpWebRequest.KeepAlive = false;

            return httpWebRequest;
        }
    }
}
