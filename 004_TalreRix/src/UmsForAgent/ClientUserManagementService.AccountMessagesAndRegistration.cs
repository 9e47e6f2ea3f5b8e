/*
 * Client-side proxy calls for a SOAP web service covering account messages, revision registration
 * and commit, rollback of incomplete revisions, and database and SQL Server registration. Each
 * remote operation comes in three calling styles: a blocking call, a Begin/End pair that must be
 * used together, and an event-based Async call whose result arrives through a matching Completed
 * event. Every style goes through the base SoapHttpClientProtocol, which serializes the argument
 * array to a document/literal wrapped request and returns the response values as an object array.
 * The class also declares private delegate fields behind custom events for several other
 * operations, sharing that event-based completion pattern.
 */
namespace UmsForAgent
{
	using System.Web.Services;
	using System.ComponentModel;
	using System.Web.Services.Protocols;
	using System;
	using System.Xml.Serialization;


	public partial class ClientUserManagementService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Backing delegate for the GetFilesListForDownloadCompleted event; it and the fields below
        /// stay null until a handler subscribes through the matching event accessor.
        /// </summary>
        private GetFilesListForDownloadCompletedEventHandler getFilesListForDownloadCompleted;

        private CanDownloadFilesCompletedEventHandler canDownloadFilesCompleted;

        private MarkAllFilesAsDeletedCompletedEventHandler markAllFilesAsDeletedCompleted;

        private GetAvailableStoragesCompletedEventHandler getAvailableStoragesCompleted;

        private SaveSpeedStatsCompletedEventHandler saveSpeedStatsCompleted;

        private SelectStorageCompletedEventHandler selectStorageCompleted;

        private UpdateUploadProgressCompletedEventHandler updateUploadProgressCompleted;

        private SendChecksumsCompletedEventHandler sendChecksumsCompleted;

        private CheckVersionApplicabilityCompletedEventHandler checkVersionApplicabilityCompleted;

        private GetNotificationHubDetailsCompletedEventHandler getNotificationHubDetailsCompleted;

        /// <summary>
        /// Explicit add and remove accessors combine or detach the handler on the private field, so
        /// removing a handler that was never added leaves the field unchanged, and removing the
        /// last one sets it back to null.
        /// </summary>
        public event GetFilesListForDownloadCompletedEventHandler GetFilesListForDownloadCompleted { add { getFilesListForDownloadCompleted += value; } remove { getFilesListForDownloadCompleted -= value; } }

        public event CanDownloadFilesCompletedEventHandler CanDownloadFilesCompleted { add { canDownloadFilesCompleted += value; } remove { canDownloadFilesCompleted -= value; } }

        public event MarkAllFilesAsDeletedCompletedEventHandler MarkAllFilesAsDeletedCompleted { add { markAllFilesAsDeletedCompleted += value; } remove { markAllFilesAsDeletedCompleted -= value; } }

        public event GetAvailableStoragesCompletedEventHandler GetAvailableStoragesCompleted { add { getAvailableStoragesCompleted += value; } remove { getAvailableStoragesCompleted -= value; } }

        public event SaveSpeedStatsCompletedEventHandler SaveSpeedStatsCompleted { add { saveSpeedStatsCompleted += value; } remove { saveSpeedStatsCompleted -= value; } }

        public event SelectStorageCompletedEventHandler SelectStorageCompleted { add { selectStorageCompleted += value; } remove { selectStorageCompleted -= value; } }

        public event UpdateUploadProgressCompletedEventHandler UpdateUploadProgressCompleted { add { updateUploadProgressCompleted += value; } remove { updateUploadProgressCompleted -= value; } }

        public event SendChecksumsCompletedEventHandler SendChecksumsCompleted { add { sendChecksumsCompleted += value; } remove { sendChecksumsCompleted -= value; } }

        public event CheckVersionApplicabilityCompletedEventHandler CheckVersionApplicabilityCompleted { add { checkVersionApplicabilityCompleted += value; } remove { checkVersionApplicabilityCompleted -= value; } }

        public event GetNotificationHubDetailsCompletedEventHandler GetNotificationHubDetailsCompleted { add { getNotificationHubDetailsCompleted += value; } remove { getNotificationHubDetailsCompleted -= value; } }

		/// <summary>
		/// The SoapHeader attribute makes the proxy serialize the value of the member named
		/// AuthHeaderValue into the SOAP header of every request for this operation; the
		/// document-method attribute sets the SOAPAction and wraps the parameters in an element in
		/// the service namespace.
		/// </summary>
		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/GetAccountMessages", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public AccountMessagesResponseString GetAccountMessages() {
			// Invoke finds the proxy method by this exact name and reads its attributes, so the
			// string must match the C# method name; an empty argument array sends a request with
			// no body parameters, and a SOAP fault comes back as a thrown exception.
			object[] results = this.Invoke("GetAccountMessages", new object[0]);
			// The response object array holds the return value first and any out parameters after
			// it, so index 0 is the deserialized reply.
			return ((AccountMessagesResponseString)(results[0]));
		}

		/// <summary>
		/// Starts the same request without blocking; the IAsyncResult it returns must be passed to
		/// EndGetAccountMessages to collect the reply.
		/// </summary>
		public System.IAsyncResult BeginGetAccountMessages(System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("GetAccountMessages", new object[0], callback, asyncState);
		}

		public AccountMessagesResponseString EndGetAccountMessages(System.IAsyncResult asyncResult) {
			// EndInvoke waits if the request is still running and rethrows any transport or SOAP
			// error that happened during the call.
			object[] results = this.EndInvoke(asyncResult);
			return ((AccountMessagesResponseString)(results[0]));
		}

		public void GetAccountMessagesAsync() {
			// Passing null as user state means concurrent calls made through this overload cannot
			// be told apart in the Completed handler.
			this.GetAccountMessagesAsync(null);
		}

		public void GetAccountMessagesAsync(object userState) {
			// The SendOrPostCallback is created on the first call and then reused, so later calls
			// allocate no new delegate.
			if ((this.GetAccountMessagesOperationCompleted == null)) {
				this.GetAccountMessagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAccountMessagesOperationCompleted);
			}
			// InvokeAsync captures the caller's synchronization context, so on a UI thread the
			// completion callback runs back on that thread.
			this.InvokeAsync("GetAccountMessages", new object[0], this.GetAccountMessagesOperationCompleted, userState);
		}

		private void OnGetAccountMessagesOperationCompleted(object arg) {
			// With no subscriber the result, including any error, is dropped; otherwise the
			// generic completion argument is cast and repackaged into the operation-specific event
			// args.
			if ((this.GetAccountMessagesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Results, Error, Cancelled and UserState are copied from the framework args, so a
				// failed call still raises the event, with Error set.
				this.GetAccountMessagesCompleted(this, new GetAccountMessagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		/// <summary>
		/// Same header and binding shape as GetAccountMessages; only the SOAPAction and the wrapped
		/// element name differ.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/MarkAccountMessageAsRead", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		public OperationResultString MarkAccountMessageAsRead(int messageId) {
			// The int identifier is boxed into the argument array, and its position must match the
			// single parameter of this method.
			object[] results = this.Invoke("MarkAccountMessageAsRead", new object[] {
                        messageId});
			return ((OperationResultString)(results[0]));
		}

		/// <summary>
		/// Begin half of the pair; the same messageId array is sent, and the reply is read only
		/// through EndMarkAccountMessageAsRead.
		/// </summary>
		public System.IAsyncResult BeginMarkAccountMessageAsRead(int messageId, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("MarkAccountMessageAsRead", new object[] {
                        messageId}, callback, asyncState);
		}

		public OperationResultString EndMarkAccountMessageAsRead(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			// The OperationResultString is taken from index 0, as in every End method here.
			return ((OperationResultString)(results[0]));
		}

		public void MarkAccountMessageAsReadAsync(int messageId) {
			// Convenience overload that forwards with no user state.
			this.MarkAccountMessageAsReadAsync(messageId, null);
		}

		public void MarkAccountMessageAsReadAsync(int messageId, object userState) {
			// Lazily creates the shared completion callback for this operation, as the other Async
			// methods do.
			if ((this.MarkAccountMessageAsReadOperationCompleted == null)) {
				this.MarkAccountMessageAsReadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMarkAccountMessageAsReadOperationCompleted);
			}
			this.InvokeAsync("MarkAccountMessageAsRead", new object[] {
                        messageId}, this.MarkAccountMessageAsReadOperationCompleted, userState);
		}

		private void OnMarkAccountMessageAsReadOperationCompleted(object arg) {
			// Raises MarkAccountMessageAsReadCompleted only when at least one handler is attached.
			if ((this.MarkAccountMessageAsReadCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.MarkAccountMessageAsReadCompleted(this, new MarkAccountMessageAsReadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/RegisterRevision", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		public RegisterRevisionResponseString RegisterRevision(string sqlServerInstance, string databaseName, RegisteredRevisionInfo revisionInfo) {
			// The three arguments are sent in declaration order, instance name, database name and
			// then the revision info object, because the proxy matches them to the method's
			// parameters by position.
			object[] results = this.Invoke("RegisterRevision", new object[] {
                        sqlServerInstance,
                        databaseName,
                        revisionInfo});
			// Casts the first response value to RegisterRevisionResponseString; a reply of another
			// type would make this cast throw InvalidCastException.
			return ((RegisterRevisionResponseString)(results[0]));
		}

		/// <summary>
		/// The callback and asyncState are passed through to the base class untouched, and the
		/// callback runs once the response or error is available.
		/// </summary>
		public System.IAsyncResult BeginRegisterRevision(string sqlServerInstance, string databaseName, RegisteredRevisionInfo revisionInfo, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("RegisterRevision", new object[] {
                        sqlServerInstance,
                        databaseName,
                        revisionInfo}, callback, asyncState);
		}

		public RegisterRevisionResponseString EndRegisterRevision(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((RegisterRevisionResponseString)(results[0]));
		}

		public void RegisterRevisionAsync(string sqlServerInstance, string databaseName, RegisteredRevisionInfo revisionInfo) {
			// Forwards with null state to the four-argument overload.
			this.RegisterRevisionAsync(sqlServerInstance, databaseName, revisionInfo, null);
		}

		public void RegisterRevisionAsync(string sqlServerInstance, string databaseName, RegisteredRevisionInfo revisionInfo, object userState) {
			// One callback per operation type, reused by every RegisterRevisionAsync call on this
			// proxy instance.
			if ((this.RegisterRevisionOperationCompleted == null)) {
				this.RegisterRevisionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterRevisionOperationCompleted);
			}
			this.InvokeAsync("RegisterRevision", new object[] {
                        sqlServerInstance,
                        databaseName,
                        revisionInfo}, this.RegisterRevisionOperationCompleted, userState);
		}

		private void OnRegisterRevisionOperationCompleted(object arg) {
			// Completion handler for RegisterRevision; it builds
			// RegisterRevisionCompletedEventArgs from the raw framework arguments.
			if ((this.RegisterRevisionCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.RegisterRevisionCompleted(this, new RegisterRevisionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/RegisterRevisionA", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public OperationResultString2OfRegisterRevisionAResponse RegisterRevisionA(RegisteredRevisionInfoA revisionInfo) {
			// Sends only the RegisteredRevisionInfoA object; unlike RegisterRevision, no server or
			// database name is passed alongside it.
			object[] results = this.Invoke("RegisterRevisionA", new object[] {
                        revisionInfo});
			// The reply is the OperationResultString2OfRegisterRevisionAResponse wrapper read from
			// position 0.
			return ((OperationResultString2OfRegisterRevisionAResponse)(results[0]));
		}

		public System.IAsyncResult BeginRegisterRevisionA(RegisteredRevisionInfoA revisionInfo, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("RegisterRevisionA", new object[] {
                        revisionInfo}, callback, asyncState);
		}

		/// <summary>
		/// Must receive the IAsyncResult returned by BeginRegisterRevisionA; errors from the call
		/// surface here as exceptions.
		/// </summary>
		public OperationResultString2OfRegisterRevisionAResponse EndRegisterRevisionA(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((OperationResultString2OfRegisterRevisionAResponse)(results[0]));
		}

		public void RegisterRevisionAAsync(RegisteredRevisionInfoA revisionInfo) {
			this.RegisterRevisionAAsync(revisionInfo, null);
		}

		public void RegisterRevisionAAsync(RegisteredRevisionInfoA revisionInfo, object userState) {
			// The callback field is filled on first use and kept for every later
			// RegisterRevisionAAsync call.
			if ((this.RegisterRevisionAOperationCompleted == null)) {
				this.RegisterRevisionAOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterRevisionAOperationCompleted);
			}
			this.InvokeAsync("RegisterRevisionA", new object[] {
                        revisionInfo}, this.RegisterRevisionAOperationCompleted, userState);
		}

		private void OnRegisterRevisionAOperationCompleted(object arg) {
			// Raises RegisterRevisionACompleted, carrying the result or the error of the
			// asynchronous call.
			if ((this.RegisterRevisionACompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.RegisterRevisionACompleted(this, new RegisterRevisionACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/CommitRevisionA", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public OperationResultString CommitRevisionA(System.Guid revisionId, long fileSize, long crc64) {
			// The Guid and the two 64-bit values are boxed in the order revisionId, fileSize and
			// crc64; swapping the two longs would still compile and serialize, but would send each
			// value under the other's name.
			object[] results = this.Invoke("CommitRevisionA", new object[] {
                        revisionId,
                        fileSize,
                        crc64});
			return ((OperationResultString)(results[0]));
		}

		/// <summary>
		/// Asynchronous start of CommitRevisionA with the same three positional arguments.
		/// </summary>
		public System.IAsyncResult BeginCommitRevisionA(System.Guid revisionId, long fileSize, long crc64, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("CommitRevisionA", new object[] {
                        revisionId,
                        fileSize,
                        crc64}, callback, asyncState);
		}

		/// <summary>
		/// Blocks until the CommitRevisionA response arrives and returns it as
		/// OperationResultString.
		/// </summary>
		public OperationResultString EndCommitRevisionA(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((OperationResultString)(results[0]));
		}

		public void CommitRevisionAAsync(System.Guid revisionId, long fileSize, long crc64) {
			this.CommitRevisionAAsync(revisionId, fileSize, crc64, null);
		}

		public void CommitRevisionAAsync(System.Guid revisionId, long fileSize, long crc64, object userState) {
			// Lazily binds OnCommitRevisionAOperationCompleted as the shared completion callback.
			if ((this.CommitRevisionAOperationCompleted == null)) {
				this.CommitRevisionAOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitRevisionAOperationCompleted);
			}
			this.InvokeAsync("CommitRevisionA", new object[] {
                        revisionId,
                        fileSize,
                        crc64}, this.CommitRevisionAOperationCompleted, userState);
		}

		private void OnCommitRevisionAOperationCompleted(object arg) {
			// Forwards the outcome to CommitRevisionACompleted subscribers, or does nothing when
			// there are none.
			if ((this.CommitRevisionACompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.CommitRevisionACompleted(this, new CommitRevisionACompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/CommitRevisionB", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		public OperationResultString2OfCommitRevDataString CommitRevisionB(System.Guid revisionId, long fileSize, long crc64) {
			// Same three arguments as CommitRevisionA, but the reply is deserialized into
			// OperationResultString2OfCommitRevDataString, so the two calls are not
			// interchangeable for callers that read the result.
			object[] results = this.Invoke("CommitRevisionB", new object[] {
                        revisionId,
                        fileSize,
                        crc64});
			return ((OperationResultString2OfCommitRevDataString)(results[0]));
		}

		/// <summary>
		/// Begin half for CommitRevisionB; pair it with EndCommitRevisionB, not EndCommitRevisionA,
		/// since each End casts to its own result type.
		/// </summary>
		public System.IAsyncResult BeginCommitRevisionB(System.Guid revisionId, long fileSize, long crc64, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("CommitRevisionB", new object[] {
                        revisionId,
                        fileSize,
                        crc64}, callback, asyncState);
		}

		public OperationResultString2OfCommitRevDataString EndCommitRevisionB(System.IAsyncResult asyncResult) {
			// The cast at index 0 expects the CommitRevisionB reply type.
			object[] results = this.EndInvoke(asyncResult);
			return ((OperationResultString2OfCommitRevDataString)(results[0]));
		}

		public void CommitRevisionBAsync(System.Guid revisionId, long fileSize, long crc64) {
			this.CommitRevisionBAsync(revisionId, fileSize, crc64, null);
		}

		public void CommitRevisionBAsync(System.Guid revisionId, long fileSize, long crc64, object userState) {
			// Completion callback for CommitRevisionB, created once per proxy instance.
			if ((this.CommitRevisionBOperationCompleted == null)) {
				this.CommitRevisionBOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitRevisionBOperationCompleted);
			}
			this.InvokeAsync("CommitRevisionB", new object[] {
                        revisionId,
                        fileSize,
                        crc64}, this.CommitRevisionBOperationCompleted, userState);
		}

		private void OnCommitRevisionBOperationCompleted(object arg) {
			// Raises CommitRevisionBCompleted with the framework's result, error, cancellation
			// flag and user state.
			if ((this.CommitRevisionBCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.CommitRevisionBCompleted(this, new CommitRevisionBCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/RollbackIncompleteRevisions", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public OperationResultString RollbackIncompleteRevisions(string sqlServerName, string databaseName) {
			// Sends the server name and database name in that order as the two wrapped parameters.
			object[] results = this.Invoke("RollbackIncompleteRevisions", new object[] {
                        sqlServerName,
                        databaseName});
			return ((OperationResultString)(results[0]));
		}

		/// <summary>
		/// Non-blocking start of RollbackIncompleteRevisions; the result is read with
		/// EndRollbackIncompleteRevisions.
		/// </summary>
		public System.IAsyncResult BeginRollbackIncompleteRevisions(string sqlServerName, string databaseName, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("RollbackIncompleteRevisions", new object[] {
                        sqlServerName,
                        databaseName}, callback, asyncState);
		}

		public OperationResultString EndRollbackIncompleteRevisions(System.IAsyncResult asyncResult) {
			// Waits for and unwraps the OperationResultString reply, rethrowing any failure from
			// the request.
			object[] results = this.EndInvoke(asyncResult);
			return ((OperationResultString)(results[0]));
		}

		public void RollbackIncompleteRevisionsAsync(string sqlServerName, string databaseName) {
			this.RollbackIncompleteRevisionsAsync(sqlServerName, databaseName, null);
		}

		public void RollbackIncompleteRevisionsAsync(string sqlServerName, string databaseName, object userState) {
			// Reuses one SendOrPostCallback across all RollbackIncompleteRevisionsAsync calls.
			if ((this.RollbackIncompleteRevisionsOperationCompleted == null)) {
				this.RollbackIncompleteRevisionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRollbackIncompleteRevisionsOperationCompleted);
			}
			this.InvokeAsync("RollbackIncompleteRevisions", new object[] {
                        sqlServerName,
                        databaseName}, this.RollbackIncompleteRevisionsOperationCompleted, userState);
		}

		private void OnRollbackIncompleteRevisionsOperationCompleted(object arg) {
			// Delivers the rollback result to RollbackIncompleteRevisionsCompleted handlers when
			// any are attached.
			if ((this.RollbackIncompleteRevisionsCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.RollbackIncompleteRevisionsCompleted(this, new RollbackIncompleteRevisionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/RegisterDb", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		public OperationResultString RegisterDb(string sqlServerInstance, string databaseName) {
			// Instance name then database name, matched by position to the parameters of
			// RegisterDb.
			object[] results = this.Invoke("RegisterDb", new object[] {
                        sqlServerInstance,
                        databaseName});
			return ((OperationResultString)(results[0]));
		}

		/// <summary>
		/// Asynchronous start of RegisterDb with the same two arguments and a caller-supplied
		/// callback and state.
		/// </summary>
		public System.IAsyncResult BeginRegisterDb(string sqlServerInstance, string databaseName, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("RegisterDb", new object[] {
                        sqlServerInstance,
                        databaseName}, callback, asyncState);
		}

		public OperationResultString EndRegisterDb(System.IAsyncResult asyncResult) {
			// Collects the RegisterDb reply; calling this twice with the same IAsyncResult, or
			// with one from another operation, is not supported by the base class.
			object[] results = this.EndInvoke(asyncResult);
			return ((OperationResultString)(results[0]));
		}

		public void RegisterDbAsync(string sqlServerInstance, string databaseName) {
			this.RegisterDbAsync(sqlServerInstance, databaseName, null);
		}

		public void RegisterDbAsync(string sqlServerInstance, string databaseName, object userState) {
			// Creates the RegisterDb completion callback on the first Async call only.
			if ((this.RegisterDbOperationCompleted == null)) {
				this.RegisterDbOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterDbOperationCompleted);
			}
			this.InvokeAsync("RegisterDb", new object[] {
                        sqlServerInstance,
                        databaseName}, this.RegisterDbOperationCompleted, userState);
		}

		private void OnRegisterDbOperationCompleted(object arg) {
			// Passes the RegisterDb outcome to RegisterDbCompleted subscribers through
			// RegisterDbCompletedEventArgs.
			if ((this.RegisterDbCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.RegisterDbCompleted(this, new RegisterDbCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evrotro.net/RegisterSqlServer", RequestNamespace="http://www.evrotro.net/", ResponseNamespace="http://www.evrotro.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
		public OperationResultString RegisterSqlServer(SqlServerInfo sqlServer) {
			// The whole SqlServerInfo object is sent as the single wrapped parameter and
			// serialized by XmlSerializer, so only its public, serializable members reach the
			// service.
			object[] results = this.Invoke("RegisterSqlServer", new object[] {
                        sqlServer});
			return ((OperationResultString)(results[0]));
		}

		public System.IAsyncResult BeginRegisterSqlServer(SqlServerInfo sqlServer, System.AsyncCallback callback, object asyncState) {
			// Begin half of RegisterSqlServer; finish with EndRegisterSqlServer.
			return this.BeginInvoke("RegisterSqlServer", new object[] {
                        sqlServer}, callback, asyncState);
		}

		public OperationResultString EndRegisterSqlServer(System.IAsyncResult asyncResult) {
			// Returns the OperationResultString from position 0 of the response.
			object[] results = this.EndInvoke(asyncResult);
			return ((OperationResultString)(results[0]));
		}

		public void RegisterSqlServerAsync(SqlServerInfo sqlServer) {
			this.RegisterSqlServerAsync(sqlServer, null);
		}

		public void RegisterSqlServerAsync(SqlServerInfo sqlServer, object userState) {
			// Lazily binds OnRegisterSqlServerOperationCompleted, following the same pattern as
			// every other operation here.
			if ((this.RegisterSqlServerOperationCompleted == null)) {
				this.RegisterSqlServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterSqlServerOperationCompleted);
			}
			this.InvokeAsync("RegisterSqlServer", new object[] {
                        sqlServer}, this.RegisterSqlServerOperationCompleted, userState);
		}

		private void OnRegisterSqlServerOperationCompleted(object arg) {
			// Raises RegisterSqlServerCompleted with the result or error once the asynchronous SQL
			// Server registration finishes.
			if ((this.RegisterSqlServerCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.RegisterSqlServerCompleted(this, new RegisterSqlServerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
	}
}
