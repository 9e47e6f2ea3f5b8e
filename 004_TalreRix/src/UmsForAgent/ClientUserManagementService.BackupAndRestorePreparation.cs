/*
 * Gives the user management service client its calls that prepare and list backups, revisions,
 * restores, uploads and storage containers. Each remote operation comes in the same forms: a
 * blocking call, a Begin and End pair, and two event-based Async overloads that finish in a
 * private completion handler. Every form passes the operation name and an argument array in
 * parameter order to the base protocol. The blocking and End forms turn results[0] into the
 * operation's typed wrapper. The event-based forms share state on the instance: a lazily built
 * completion delegate per operation and the pending-call table keyed by userState.
 */
namespace UmsForAgent {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    public partial class ClientUserManagementService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// This is the event-based form: it returns at once, and the outcome arrives later through
        /// OnGetDataFilesForDbsOperationCompleted. The argument array holds the single databaseIds
        /// parameter in the position the operation expects.
        /// </summary>
        public void GetDataFilesForDbsAsync(int[] databaseIds, object userState) {
            // No lock guards this check. If two threads make the first call at the same moment,
            // each may build its own delegate. Both point at the same handler, so whichever
            // assignment lands last changes nothing about how completions are delivered.
            if ((this.GetDataFilesForDbsOperationCompleted == null)) {
                // The delegate is built on first use and reused by every later call. InvokeAsync
                // captures the SynchronizationContext of the calling thread when the call starts.
                // On a UI thread the completion therefore runs back on that thread, and elsewhere
                // it runs on a pool thread.
                this.GetDataFilesForDbsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDataFilesForDbsOperationCompleted);
            }
            // The userState keys this call in the pending-call table of this instance, and
            // CancelAsync uses the same key. If two event-based calls are outstanding at once with
            // the same userState, InvokeAsync throws InvalidOperationException. That applies to
            // any two operations on this instance, not only to two calls of this one.
            this.InvokeAsync("GetDataFilesForDbs", new object[] {
                        databaseIds}, this.GetDataFilesForDbsOperationCompleted, userState);
        }
        
        /// <summary>
        /// This method runs once per completed GetDataFilesForDbsAsync call, on the context
        /// captured when that call started.
        /// </summary>
        private void OnGetDataFilesForDbsOperationCompleted(object arg) {
            // The result is only wrapped and delivered when getDataFilesForDbsCompleted is non-null. Otherwise the outcome
            // is dropped silently, and that includes any Error, so a failed call leaves no trace.
            // The field is read when the call completes, not when it starts, so a handler attached
            // while the call is in flight still receives the result.
            if ((this.getDataFilesForDbsCompleted != null)) {
                // InvokeAsync always hands its callback an InvokeCompletedEventArgs, so this cast
                // holds for every completion posted by this class.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled travel alongside Results. When the call failed or was
                // cancelled, Results may carry no value, so a handler must test those two flags
                // before it reads the result.
                this.getDataFilesForDbsCompleted(this, new GetDataFilesForDbsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The header value is read from the AuthHeaderValue member each time this operation is
        /// invoked, so it must be set before the call. The string must match that member's name
        /// exactly or the proxy cannot be built.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/Upgrade_Agent_2_2", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString Upgrade_Agent_2_2(int storageId) {
            // The string must equal the name of the method that carries
            // SoapDocumentMethodAttribute, because the protocol finds the serialization metadata
            // by that name. The array must list the arguments in parameter order, one element per
            // parameter.
            object[] results = this.Invoke("Upgrade_Agent_2_2", new object[] {
                        storageId});
            // With no out or ref parameters, results[0] is the single return value. If the
            // response carries no result element, the cast yields null rather than throwing, so
            // callers must check for null before reading the wrapper.
            return ((OperationResultString)(results[0]));
        }
        
        /// <summary>
        /// The callback of the Begin form runs on a pool or I/O thread, not on the caller's
        /// synchronization context. This differs from the Async form below, so UI work in the
        /// callback must be marshalled back by the caller.
        /// </summary>
        public System.IAsyncResult BeginUpgrade_Agent_2_2(int storageId, System.AsyncCallback callback, object asyncState) {
            // asyncState is only carried back in IAsyncResult.AsyncState. Unlike userState in the
            // Async form, it keys no pending-call table. Several Begin calls may therefore share
            // one value, and CancelAsync cannot reach a Begin call.
            return this.BeginInvoke("Upgrade_Agent_2_2", new object[] {
                        storageId}, callback, asyncState);
        }
        
        /// <summary>
        /// Pass the IAsyncResult returned by BeginUpgrade_Agent_2_2. Until this method runs, the
        /// outcome of the call, failure included, stays inside that result and is reported nowhere
        /// else.
        /// </summary>
        public OperationResultString EndUpgrade_Agent_2_2(System.IAsyncResult asyncResult) {
            // EndInvoke blocks until the response arrives if the call is not finished yet. It
            // rethrows the failure of the call: a SoapException for a fault raised by the service,
            // and a WebException for a transport failure.
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void Upgrade_Agent_2_2Async(int storageId) {
            // This overload passes null as userState. Every short overload in this class does the
            // same, so they all share one key. While one of them is still pending, starting
            // another on the same instance throws; pass a distinct userState to run calls side by
            // side.
            this.Upgrade_Agent_2_2Async(storageId, null);
        }
        
        public void Upgrade_Agent_2_2Async(int storageId, object userState) {
            if ((this.Upgrade_Agent_2_2OperationCompleted == null)) {
                this.Upgrade_Agent_2_2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpgrade_Agent_2_2OperationCompleted);
            }
            // The userState given here comes back as UserState in the completion event. That is
            // how a caller tells apart several Upgrade_Agent_2_2 calls it has running with
            // distinct states.
            this.InvokeAsync("Upgrade_Agent_2_2", new object[] {
                        storageId}, this.Upgrade_Agent_2_2OperationCompleted, userState);
        }
        
        /// <summary>
        /// The same delivery rule applies here as for GetDataFilesForDbs: with upgrade_Agent_2_2Completed null, the result
        /// and any error are discarded.
        /// </summary>
        private void OnUpgrade_Agent_2_2OperationCompleted(object arg) {
            if ((this.upgrade_Agent_2_2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The handler runs synchronously inside this method on the completion context. A
                // slow handler therefore holds up that context until it returns, including the UI
                // thread when the call began on one.
                this.upgrade_Agent_2_2Completed(this, new Upgrade_Agent_2_2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// PrepareBackup, CheckBackupPreparation, PrepareNextRevision and PrepareRevisionAfterDate
        /// all return OperationResultString2OfDownloadListInfoString. One piece of code can read
        /// any of their answers, and they differ only in the arguments that pick the revision.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/PrepareBackup", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfDownloadListInfoString PrepareBackup(System.Guid revisionId, RevRetrievingMode downloadMode) {
            // XmlSerializer writes an enum argument by its member name, so the service receives
            // the name of downloadMode, not its number. Renaming a RevRetrievingMode member
            // changes the request even if its value stays the same.
            object[] results = this.Invoke("PrepareBackup", new object[] {
                        revisionId,
                        downloadMode});
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        /// <summary>
        /// The request and the metadata are the same as in PrepareBackup. Only the completion
        /// differs: it arrives through the IAsyncResult and the callback instead of blocking the
        /// caller.
        /// </summary>
        public System.IAsyncResult BeginPrepareBackup(System.Guid revisionId, RevRetrievingMode downloadMode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PrepareBackup", new object[] {
                        revisionId,
                        downloadMode}, callback, asyncState);
        }
        
        public OperationResultString2OfDownloadListInfoString EndPrepareBackup(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        public void PrepareBackupAsync(System.Guid revisionId, RevRetrievingMode downloadMode) {
            // Because userState is null here, cancelling this call takes CancelAsync(null). That
            // targets whichever event-based call currently holds the shared null key on this
            // instance.
            this.PrepareBackupAsync(revisionId, downloadMode, null);
        }
        
        public void PrepareBackupAsync(System.Guid revisionId, RevRetrievingMode downloadMode, object userState) {
            // Each operation has its own delegate field and completion handler, so a finished
            // PrepareBackupAsync call always lands in OnPrepareBackupOperationCompleted. Only the
            // pending-call key is shared across operations.
            if ((this.PrepareBackupOperationCompleted == null)) {
                this.PrepareBackupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareBackupOperationCompleted);
            }
            this.InvokeAsync("PrepareBackup", new object[] {
                        revisionId,
                        downloadMode}, this.PrepareBackupOperationCompleted, userState);
        }
        
        private void OnPrepareBackupOperationCompleted(object arg) {
            if ((this.prepareBackupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // An exception thrown by a prepareBackupCompleted handler is raised on the
                // completion context. It is not raised at the PrepareBackupAsync call that started
                // the work, so the starting code cannot catch it there.
                this.prepareBackupCompleted(this, new PrepareBackupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The request has the same shape as PrepareBackup's, a revisionId and a downloadMode. Only
        /// the operation name and the SOAPAction differ, so calling one in place of the other would
        /// still serialize without complaint.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/CheckBackupPreparation", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfDownloadListInfoString CheckBackupPreparation(System.Guid revisionId, RevRetrievingMode downloadMode) {
            object[] results = this.Invoke("CheckBackupPreparation", new object[] {
                        revisionId,
                        downloadMode});
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckBackupPreparation(System.Guid revisionId, RevRetrievingMode downloadMode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckBackupPreparation", new object[] {
                        revisionId,
                        downloadMode}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke returns the results of whichever Begin call produced asyncResult.
        /// PrepareBackup and CheckBackupPreparation return the same wrapper type. An IAsyncResult
        /// from BeginPrepareBackup passed here therefore passes the cast and silently yields the
        /// PrepareBackup answer. Always pair each End with its own Begin.
        /// </summary>
        public OperationResultString2OfDownloadListInfoString EndCheckBackupPreparation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        public void CheckBackupPreparationAsync(System.Guid revisionId, RevRetrievingMode downloadMode) {
            this.CheckBackupPreparationAsync(revisionId, downloadMode, null);
        }
        
        public void CheckBackupPreparationAsync(System.Guid revisionId, RevRetrievingMode downloadMode, object userState) {
            if ((this.CheckBackupPreparationOperationCompleted == null)) {
                this.CheckBackupPreparationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckBackupPreparationOperationCompleted);
            }
            this.InvokeAsync("CheckBackupPreparation", new object[] {
                        revisionId,
                        downloadMode}, this.CheckBackupPreparationOperationCompleted, userState);
        }
        
        private void OnCheckBackupPreparationOperationCompleted(object arg) {
            if ((this.checkBackupPreparationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.checkBackupPreparationCompleted(this, new CheckBackupPreparationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Here the revision is named by the instance and db strings together with revisionId,
        /// rather than by revisionId and a retrieval mode. The strings are sent exactly as given,
        /// with no trimming or change of case.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/PrepareNextRevision", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfDownloadListInfoString PrepareNextRevision(string instance, string db, System.Guid revisionId) {
            // A null instance or db is not rejected here. XmlSerializer leaves a null string out
            // of the request, and the service decides what a missing element means.
            object[] results = this.Invoke("PrepareNextRevision", new object[] {
                        instance,
                        db,
                        revisionId});
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        public System.IAsyncResult BeginPrepareNextRevision(string instance, string db, System.Guid revisionId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PrepareNextRevision", new object[] {
                        instance,
                        db,
                        revisionId}, callback, asyncState);
        }
        
        public OperationResultString2OfDownloadListInfoString EndPrepareNextRevision(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        public void PrepareNextRevisionAsync(string instance, string db, System.Guid revisionId) {
            this.PrepareNextRevisionAsync(instance, db, revisionId, null);
        }
        
        public void PrepareNextRevisionAsync(string instance, string db, System.Guid revisionId, object userState) {
            if ((this.PrepareNextRevisionOperationCompleted == null)) {
                this.PrepareNextRevisionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareNextRevisionOperationCompleted);
            }
            this.InvokeAsync("PrepareNextRevision", new object[] {
                        instance,
                        db,
                        revisionId}, this.PrepareNextRevisionOperationCompleted, userState);
        }
        
        private void OnPrepareNextRevisionOperationCompleted(object arg) {
            if ((this.prepareNextRevisionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.prepareNextRevisionCompleted(this, new PrepareNextRevisionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// startDate is written as an xsd:dateTime whose form follows its Kind. A Utc value ends in
        /// Z, a Local value carries the local offset, and an Unspecified value carries neither, so
        /// the same clock reading can mean different instants to the service.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/PrepareRevisionAfterDate", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfDownloadListInfoString PrepareRevisionAfterDate(string instance, string db, System.DateTime startDate) {
            object[] results = this.Invoke("PrepareRevisionAfterDate", new object[] {
                        instance,
                        db,
                        startDate});
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        public System.IAsyncResult BeginPrepareRevisionAfterDate(string instance, string db, System.DateTime startDate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PrepareRevisionAfterDate", new object[] {
                        instance,
                        db,
                        startDate}, callback, asyncState);
        }
        
        public OperationResultString2OfDownloadListInfoString EndPrepareRevisionAfterDate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfDownloadListInfoString)(results[0]));
        }
        
        public void PrepareRevisionAfterDateAsync(string instance, string db, System.DateTime startDate) {
            this.PrepareRevisionAfterDateAsync(instance, db, startDate, null);
        }
        
        public void PrepareRevisionAfterDateAsync(string instance, string db, System.DateTime startDate, object userState) {
            if ((this.PrepareRevisionAfterDateOperationCompleted == null)) {
                this.PrepareRevisionAfterDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareRevisionAfterDateOperationCompleted);
            }
            // DateTime is a value type, so startDate is copied when it is boxed into the argument
            // array. Changing the caller's variable afterwards does not alter the pending request.
            this.InvokeAsync("PrepareRevisionAfterDate", new object[] {
                        instance,
                        db,
                        startDate}, this.PrepareRevisionAfterDateOperationCompleted, userState);
        }
        
        private void OnPrepareRevisionAfterDateOperationCompleted(object arg) {
            if ((this.prepareRevisionAfterDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.prepareRevisionAfterDateCompleted(this, new PrepareRevisionAfterDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// No argument is sent, so the AuthHeaderValue header is the only caller-supplied input
        /// that reaches the service. Nothing passed here can shape the list that comes back.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/GetAvailableSqlServers", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfListOfSqlServerInfoADString GetAvailableSqlServers() {
            // The empty array is required because this operation takes no parameters, and its
            // length must still match the parameter count of the method.
            object[] results = this.Invoke("GetAvailableSqlServers", new object[0]);
            return ((OperationResultString2OfListOfSqlServerInfoADString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetAvailableSqlServers(System.AsyncCallback callback, object asyncState) {
            // A null callback is allowed. The caller then learns of completion through the
            // IAsyncResult, by IsCompleted or AsyncWaitHandle, or by calling
            // EndGetAvailableSqlServers, which waits.
            return this.BeginInvoke("GetAvailableSqlServers", new object[0], callback, asyncState);
        }
        
        public OperationResultString2OfListOfSqlServerInfoADString EndGetAvailableSqlServers(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfListOfSqlServerInfoADString)(results[0]));
        }
        
        public void GetAvailableSqlServersAsync() {
            this.GetAvailableSqlServersAsync(null);
        }
        
        public void GetAvailableSqlServersAsync(object userState) {
            if ((this.GetAvailableSqlServersOperationCompleted == null)) {
                this.GetAvailableSqlServersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAvailableSqlServersOperationCompleted);
            }
            // With no arguments, every call of this operation looks alike. A distinct userState is
            // the only thing that tells overlapping GetAvailableSqlServers calls apart when they
            // complete.
            this.InvokeAsync("GetAvailableSqlServers", new object[0], this.GetAvailableSqlServersOperationCompleted, userState);
        }
        
        private void OnGetAvailableSqlServersOperationCompleted(object arg) {
            if ((this.getAvailableSqlServersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAvailableSqlServersCompleted(this, new GetAvailableSqlServersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// All five filters are sent as given. Nothing here checks that startDate precedes endDate,
        /// that pageSize is positive or that databaseId exists. Both dates follow the same Kind
        /// rule as startDate in PrepareRevisionAfterDate, and backupType is written by its
        /// RevBackupType member name.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/GetAvailableRevisions", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfListOfRevisionInfoADString GetAvailableRevisions(int databaseId, int pageSize, System.DateTime startDate, System.DateTime endDate, RevBackupType backupType) {
            // Position in this array is what maps each value to its request element. startDate and
            // endDate have the same type, so swapping them here would compile and silently send a
            // reversed range.
            object[] results = this.Invoke("GetAvailableRevisions", new object[] {
                        databaseId,
                        pageSize,
                        startDate,
                        endDate,
                        backupType});
            return ((OperationResultString2OfListOfRevisionInfoADString)(results[0]));
        }
        
        /// <summary>
        /// The Begin form lists the same five arguments in the same order as the blocking call. All
        /// forms are serialized against the parameter list of the blocking method, so a change to
        /// this operation's parameters must be made alike in the blocking, Begin and both Async
        /// forms.
        /// </summary>
        public System.IAsyncResult BeginGetAvailableRevisions(int databaseId, int pageSize, System.DateTime startDate, System.DateTime endDate, RevBackupType backupType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAvailableRevisions", new object[] {
                        databaseId,
                        pageSize,
                        startDate,
                        endDate,
                        backupType}, callback, asyncState);
        }
        
        public OperationResultString2OfListOfRevisionInfoADString EndGetAvailableRevisions(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfListOfRevisionInfoADString)(results[0]));
        }
        
        public void GetAvailableRevisionsAsync(int databaseId, int pageSize, System.DateTime startDate, System.DateTime endDate, RevBackupType backupType) {
            this.GetAvailableRevisionsAsync(databaseId, pageSize, startDate, endDate, backupType, null);
        }
        
        public void GetAvailableRevisionsAsync(int databaseId, int pageSize, System.DateTime startDate, System.DateTime endDate, RevBackupType backupType, object userState) {
            if ((this.GetAvailableRevisionsOperationCompleted == null)) {
                this.GetAvailableRevisionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAvailableRevisionsOperationCompleted);
            }
            this.InvokeAsync("GetAvailableRevisions", new object[] {
                        databaseId,
                        pageSize,
                        startDate,
                        endDate,
                        backupType}, this.GetAvailableRevisionsOperationCompleted, userState);
        }
        
        private void OnGetAvailableRevisionsOperationCompleted(object arg) {
            if ((this.getAvailableRevisionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAvailableRevisionsCompleted(this, new GetAvailableRevisionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// databaseIds and startDates travel as two separate arrays, and nothing here checks their
        /// lengths or looks for nulls. Any pairing of their elements by index is for the caller and
        /// the service to keep. Each startDates entry follows the usual DateTime Kind rule.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/GetRevisionsForDownload", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfBulkDownloadRevsDataString GetRevisionsForDownload(int[] databaseIds, System.DateTime[] startDates, bool onlyLast) {
            object[] results = this.Invoke("GetRevisionsForDownload", new object[] {
                        databaseIds,
                        startDates,
                        onlyLast});
            return ((OperationResultString2OfBulkDownloadRevsDataString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetRevisionsForDownload(int[] databaseIds, System.DateTime[] startDates, bool onlyLast, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRevisionsForDownload", new object[] {
                        databaseIds,
                        startDates,
                        onlyLast}, callback, asyncState);
        }
        
        public OperationResultString2OfBulkDownloadRevsDataString EndGetRevisionsForDownload(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfBulkDownloadRevsDataString)(results[0]));
        }
        
        public void GetRevisionsForDownloadAsync(int[] databaseIds, System.DateTime[] startDates, bool onlyLast) {
            this.GetRevisionsForDownloadAsync(databaseIds, startDates, onlyLast, null);
        }
        
        public void GetRevisionsForDownloadAsync(int[] databaseIds, System.DateTime[] startDates, bool onlyLast, object userState) {
            if ((this.GetRevisionsForDownloadOperationCompleted == null)) {
                this.GetRevisionsForDownloadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRevisionsForDownloadOperationCompleted);
            }
            // The arrays go into the argument array by reference, not as copies. Leave them
            // unchanged until the call completes so that the request carries the intended values.
            this.InvokeAsync("GetRevisionsForDownload", new object[] {
                        databaseIds,
                        startDates,
                        onlyLast}, this.GetRevisionsForDownloadOperationCompleted, userState);
        }
        
        private void OnGetRevisionsForDownloadOperationCompleted(object arg) {
            if ((this.getRevisionsForDownloadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRevisionsForDownloadCompleted(this, new GetRevisionsForDownloadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This takes the same revisionId and downloadMode as PrepareBackup but answers with
        /// OperationResultString2OfArrayOfRev2BlobString. Code that reads the download list answers
        /// of the prepare calls cannot read this result.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/GetRevInfoForRestore", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfArrayOfRev2BlobString GetRevInfoForRestore(System.Guid revisionId, RevRetrievingMode downloadMode) {
            object[] results = this.Invoke("GetRevInfoForRestore", new object[] {
                        revisionId,
                        downloadMode});
            return ((OperationResultString2OfArrayOfRev2BlobString)(results[0]));
        }
        
        /// <summary>
        /// Like every Begin method here, this returns once the request has started, before any
        /// answer exists. The IAsyncResult it returns is the only handle to the outcome.
        /// </summary>
        public System.IAsyncResult BeginGetRevInfoForRestore(System.Guid revisionId, RevRetrievingMode downloadMode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRevInfoForRestore", new object[] {
                        revisionId,
                        downloadMode}, callback, asyncState);
        }
        
        public OperationResultString2OfArrayOfRev2BlobString EndGetRevInfoForRestore(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfArrayOfRev2BlobString)(results[0]));
        }
        
        public void GetRevInfoForRestoreAsync(System.Guid revisionId, RevRetrievingMode downloadMode) {
            this.GetRevInfoForRestoreAsync(revisionId, downloadMode, null);
        }
        
        public void GetRevInfoForRestoreAsync(System.Guid revisionId, RevRetrievingMode downloadMode, object userState) {
            if ((this.GetRevInfoForRestoreOperationCompleted == null)) {
                this.GetRevInfoForRestoreOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRevInfoForRestoreOperationCompleted);
            }
            this.InvokeAsync("GetRevInfoForRestore", new object[] {
                        revisionId,
                        downloadMode}, this.GetRevInfoForRestoreOperationCompleted, userState);
        }
        
        private void OnGetRevInfoForRestoreOperationCompleted(object arg) {
            if ((this.getRevInfoForRestoreCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRevInfoForRestoreCompleted(this, new GetRevInfoForRestoreCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// passphraseHash is sent exactly as given, and nothing here derives or checks it, so the
        /// caller must pass the already computed value the service expects. template is passed
        /// through untouched as well.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/PrepareForUploadFiles", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString PrepareForUploadFiles(string template, string passphraseHash) {
            object[] results = this.Invoke("PrepareForUploadFiles", new object[] {
                        template,
                        passphraseHash});
            // The answer is the plain OperationResultString, as for Upgrade_Agent_2_2, so nothing
            // comes back beyond what that type carries.
            return ((OperationResultString)(results[0]));
        }
        
        public System.IAsyncResult BeginPrepareForUploadFiles(string template, string passphraseHash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PrepareForUploadFiles", new object[] {
                        template,
                        passphraseHash}, callback, asyncState);
        }
        
        public OperationResultString EndPrepareForUploadFiles(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString)(results[0]));
        }
        
        public void PrepareForUploadFilesAsync(string template, string passphraseHash) {
            this.PrepareForUploadFilesAsync(template, passphraseHash, null);
        }
        
        public void PrepareForUploadFilesAsync(string template, string passphraseHash, object userState) {
            if ((this.PrepareForUploadFilesOperationCompleted == null)) {
                this.PrepareForUploadFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPrepareForUploadFilesOperationCompleted);
            }
            // The pending-call table compares userState keys by Equals, so two different string
            // objects with the same text count as one key. A fresh object per call keeps
            // overlapping calls apart.
            this.InvokeAsync("PrepareForUploadFiles", new object[] {
                        template,
                        passphraseHash}, this.PrepareForUploadFilesOperationCompleted, userState);
        }
        
        private void OnPrepareForUploadFilesOperationCompleted(object arg) {
            if ((this.prepareForUploadFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.prepareForUploadFilesCompleted(this, new PrepareForUploadFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The session already travels in the AuthHeaderValue header, yet this operation also takes
        /// an explicit agentId, written as the Guid's text. The answer's single string comes back
        /// inside OperationResultString2OfString.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/GetAzureCredentials", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfString GetAzureCredentials(System.Guid agentId) {
            object[] results = this.Invoke("GetAzureCredentials", new object[] {
                        agentId});
            return ((OperationResultString2OfString)(results[0]));
        }
        
        public System.IAsyncResult BeginGetAzureCredentials(System.Guid agentId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAzureCredentials", new object[] {
                        agentId}, callback, asyncState);
        }
        
        public OperationResultString2OfString EndGetAzureCredentials(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfString)(results[0]));
        }
        
        public void GetAzureCredentialsAsync(System.Guid agentId) {
            this.GetAzureCredentialsAsync(agentId, null);
        }
        
        public void GetAzureCredentialsAsync(System.Guid agentId, object userState) {
            if ((this.GetAzureCredentialsOperationCompleted == null)) {
                this.GetAzureCredentialsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAzureCredentialsOperationCompleted);
            }
            this.InvokeAsync("GetAzureCredentials", new object[] {
                        agentId}, this.GetAzureCredentialsOperationCompleted, userState);
        }
        
        private void OnGetAzureCredentialsOperationCompleted(object arg) {
            if ((this.getAzureCredentialsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAzureCredentialsCompleted(this, new GetAzureCredentialsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// GetActiveContainerInfo takes nothing while GetContainerInfo takes an agentId and a
        /// storageId, yet both answer with OperationResultString2OfContainerInfo, so one reader
        /// serves both. With no arguments sent, the service alone picks which container is reported
        /// here.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/GetActiveContainerInfo", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfContainerInfo GetActiveContainerInfo() {
            object[] results = this.Invoke("GetActiveContainerInfo", new object[0]);
            return ((OperationResultString2OfContainerInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginGetActiveContainerInfo(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetActiveContainerInfo", new object[0], callback, asyncState);
        }
        
        public OperationResultString2OfContainerInfo EndGetActiveContainerInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OperationResultString2OfContainerInfo)(results[0]));
        }
        
        public void GetActiveContainerInfoAsync() {
            this.GetActiveContainerInfoAsync(null);
        }
        
        public void GetActiveContainerInfoAsync(object userState) {
            if ((this.GetActiveContainerInfoOperationCompleted == null)) {
                this.GetActiveContainerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetActiveContainerInfoOperationCompleted);
            }
            this.InvokeAsync("GetActiveContainerInfo", new object[0], this.GetActiveContainerInfoOperationCompleted, userState);
        }
        
        private void OnGetActiveContainerInfoOperationCompleted(object arg) {
            if ((this.getActiveContainerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getActiveContainerInfoCompleted(this, new GetActiveContainerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.agentservice.example/GetContainerInfo", RequestNamespace="http://www.agentservice.example/", ResponseNamespace="http://www.agentservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationResultString2OfContainerInfo GetContainerInfo(System.Guid agentId, int storageId) {
            object[] results = this.Invoke("GetContainerInfo", new object[] {
                        agentId,
                        storageId});
            return ((OperationResultString2OfContainerInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginGetContainerInfo(System.Guid agentId, int storageId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetContainerInfo", new object[] {
                        agentId,
                        storageId}, callback, asyncState);
        }
        
        public OperationResultString2OfContainerInfo EndGetContainerInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            // EndGetContainerInfo and EndGetActiveContainerInfo return the same wrapper type. An
            // IAsyncResult from the wrong Begin therefore passes the cast here too and yields the
            // other operation's answer.
            return ((OperationResultString2OfContainerInfo)(results[0]));
        }
        
        public void GetContainerInfoAsync(System.Guid agentId, int storageId) {
            this.GetContainerInfoAsync(agentId, storageId, null);
        }
        
        public void GetContainerInfoAsync(System.Guid agentId, int storageId, object userState) {
            if ((this.GetContainerInfoOperationCompleted == null)) {
                this.GetContainerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetContainerInfoOperationCompleted);
            }
            this.InvokeAsync("GetContainerInfo", new object[] {
                        agentId,
                        storageId}, this.GetContainerInfoOperationCompleted, userState);
        }
        
        /// <summary>
        /// Like every other completion handler in this class, this one builds its event arguments
        /// only when getContainerInfoCompleted is non-null.
        /// </summary>
        private void OnGetContainerInfoOperationCompleted(object arg) {
            if ((this.getContainerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The whole Results array is passed on, not results[0], together with Error,
                // Cancelled and UserState in the order the event arguments constructor takes them.
                this.getContainerInfoCompleted(this, new GetContainerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
