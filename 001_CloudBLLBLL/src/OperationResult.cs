/*
 * Defines the result objects that service operations return, plus the data and enum types they
 * carry. OperationResult holds the outcome shared by all results: a ResultType, a UmsFailReason
 * and a MinutesToWait value. Each derived response adds its own payload and offers static
 * GetSuccessful and GetFailed factories; a success sets Success, reason Unknown and zero minutes,
 * and a failure sets Fail with the caller's reason and wait. ProcessException collects exceptions
 * in one static ErrorManager, created on first use. ToDerived uses reflection to copy base
 * properties into a new derived instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CloudBLL.BLL
{
	/// <summary>
	/// Base outcome for service calls, so callers can test Type and read FailReason and
	/// MinutesToWait without knowing which derived response they hold.
	/// </summary>
	public class OperationResult	
	{		
		public ResultType Type { get; set; }
		public UmsFailReason FailReason { get; set; }
		public int MinutesToWait { get; set; }

		/// <summary>
		/// Because Success and Unknown are both value 0 in their enums, an instance built here
		/// without a factory already reads as a success with reason Unknown and a zero wait.
		/// </summary>
		public OperationResult()
		{
		}

		public static OperationResult GetSuccessful()
		{
			OperationResult result;
			// A success always reports FailReason Unknown and MinutesToWait 0, so these two fields
			// only carry meaning when Type is Fail.
			result = new OperationResult(){ Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown};
			return result;
		}

		public static OperationResult GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			OperationResult result;
			result = new OperationResult(){ Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait};
			return result;
		}

		/// <summary>
		/// This static is shared by every result type and every caller; any code that assigns it
		/// replaces the collector that ProcessException writes to.
		/// </summary>
		public static ErrorManager errorManager { get; set; }
		public static void ProcessException(Exception ex)
		{
			// The collector is created lazily, so the first ProcessException call works even if
			// nothing assigned errorManager beforehand.
			if (errorManager == null)
			{
				errorManager = new ErrorManager();
			}

			errorManager.AddError(ex);
		}

		public static TDerived ToDerived<TBase, TDerived>(TBase tBase) where TDerived : TBase, new()
		{
			// When TDerived is a reference type, its default is null, so a fresh instance is built
			// with new(); when it is a value type, the zeroed default is used instead.
			TDerived result = (default(TDerived) != null) ? default(TDerived) : new TDerived();
			// GetProperties returns public properties, which can include the static errorManager.
			// For example, ToDerived<OperationResult, LoginResult>(r) copies Type, FailReason and
			// MinutesToWait, while Token, ClientId and AccountInfoTimeStamp keep their defaults.
			foreach (PropertyInfo propBase in typeof(TBase).GetProperties())
			{
				// Skipping ErrorManager-typed properties keeps the shared static collector from
				// being written back over itself during the copy.
				if (propBase.PropertyType == typeof(ErrorManager))
					continue;
				// The lookup is by name only; the TDerived : TBase constraint is what guarantees
				// that a property with the same name exists on the derived type.
				PropertyInfo propDerived = typeof(TDerived).GetProperty(propBase.Name);
				propDerived.SetValue(result, propBase.GetValue(tBase, null), null);
			}
			return result;
		}
	}

	/// <summary>
	/// Collects exceptions in memory and gives subclasses one hook, LogError, which runs after each
	/// exception is stored.
	/// </summary>
	public class ErrorManager
	{
        /// <summary>
        /// Stays null until the first AddError, so Errors returns null rather than an empty list
        /// before then.
        /// </summary>
        List<Exception> errors;
        public List<Exception> Errors
        {
            get { return this.errors; }
        }

		/// <summary>
		/// Treats a list that was never created and an empty list the same way, so callers can test
		/// this instead of checking Errors for null.
		/// </summary>
		public bool HasErrors
		{
			get {
				if (errors == null || errors.Count == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public void AddError(Exception exception)
		{
			AddError(exception, null);
		}

		public void AddError(Exception exception, string additionalInfo)
		{
			// The list is created on first use, which matches how HasErrors treats a null list as
			// having no errors.
			if (errors == null)
			{
				errors = new List<Exception>();
			}
			errors.Add(exception);

			// Logging runs only after the exception is stored, so an override that throws still
			// leaves the exception in Errors.
			LogError(exception);
		}

		/// <summary>
		/// Does nothing here; a subclass overrides it to send errors elsewhere.
		/// </summary>
		protected virtual void LogError(Exception exception)
		{
		}
	}

	/// <summary>
	/// Result that carries the Guid produced by an operation.
	/// </summary>
	public class GuidMethodResult : OperationResult
	{
		public Guid ID { get; set; }

		public GuidMethodResult()
		{
		}

		public static GuidMethodResult GetSuccessful(Guid id)
		{
			GuidMethodResult result;
			result = new GuidMethodResult() { ID = id, Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}

		public static GuidMethodResult GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			GuidMethodResult result;
			// A failure reports Guid.Empty, so callers should check Type rather than compare ID
			// against a valid value.
			result = new GuidMethodResult(){ ID = Guid.Empty, Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait};
			return result;
		}
	}

	public class LoginResult : OperationResult
	{
		public Guid Token { get; set; }
		public int ClientId { get; set; }
		public DateTime AccountInfoTimeStamp { get; set; }

		public LoginResult()
		{
		}

		/// <summary>
		/// The factory never sets AccountInfoTimeStamp, so it stays DateTime.MinValue unless the
		/// caller assigns it.
		/// </summary>
		public static LoginResult GetSuccessful(Guid token, int clientId)
		{
			LoginResult result;
			result = new LoginResult() { Token = token, ClientId = clientId, Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}

		public static LoginResult GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			LoginResult result;
			// A failed login leaves Token as Guid.Empty and ClientId as 0.
			result = new LoginResult() { Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait };
			return result;
		}
	}

    /// <summary>
    /// Compares the newest available agent build with the caller's build; it travels inside
    /// handshake and update-check responses.
    /// </summary>
    public class NewVersionInfo
    {
        public string NewAgentVersion { get; set; }
        public string NewAgentVersionURL { get; set; }
        public DateTime NewAgentVersionBuildDate { get; set; }
        public DateTime YourAgentVersionBuildDate { get; set; }
        public bool CanUploadRevisions { get; set; }
    }

	public class HandshakeResponse : OperationResult
	{
		public NewVersionInfo VersionInfo { get; set; }
		public string UserManagementServiceUrl { get; set; }
		/// <summary>
		/// XML of a debug information request from the service, or empty when there is none.
		/// </summary>
		public string DbgInfoParams { get; set; }

		public HandshakeResponse()
		{
		}

		/// <summary>
		/// A successful handshake sets only the service URL; VersionInfo and DbgInfoParams stay
		/// null until the caller sets them.
		/// </summary>
		public static HandshakeResponse GetSuccessful(string userManagementServiceUrl)
		{
			HandshakeResponse result;
			result = new HandshakeResponse() { Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown, UserManagementServiceUrl = userManagementServiceUrl };
			return result;
		}

		public static HandshakeResponse GetFailed(UmsFailReason failReason, NewVersionInfo versionInfo, int minutesToWait)
		{
			HandshakeResponse result;
			// Only the failure path takes version information, and it leaves
			// UserManagementServiceUrl null.
			result = new HandshakeResponse() { Type = ResultType.Fail, FailReason = failReason, VersionInfo = versionInfo, MinutesToWait = minutesToWait};
			return result;
		}
	}

	public class RegisterRevisionResponse : OperationResult
	{
		public bool IsFirstRevision { get; set; }
		public bool Resume { get; set; }
		public string RepositoreServiceURL { get; set; }
		public string RepositoreServiceUploadURL { get; set; }
		public string RepositoreServiceDownloadHashlistUrl { get; set; }
		/// <summary>
		/// Test flags for the upload, passed on as their integer value.
		/// </summary>
		public int DebugFlags { get; set; }

		public RegisterRevisionResponse()
		{
		}

		/// <summary>
		/// Neither factory sets RepositoreServiceDownloadHashlistUrl or DebugFlags, so these stay
		/// null and 0 unless assigned afterwards.
		/// </summary>
		public static RegisterRevisionResponse GetSuccessful(bool resume, bool isFirstRevision, string repositoreServiceURL, string repositoreServiceUploadURL)
		{
			RegisterRevisionResponse result;
			result = new RegisterRevisionResponse() { IsFirstRevision = isFirstRevision, Resume = resume, RepositoreServiceURL = repositoreServiceURL, RepositoreServiceUploadURL = repositoreServiceUploadURL, Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}

		public static RegisterRevisionResponse GetFailed(UmsFailReason failReason, int minutesToWait, string repositoreServiceURL, string repositoreServiceUploadURL)
		{
			RegisterRevisionResponse result;
			// Unlike most failures here, this one still carries both repository URLs, so a caller
			// can keep them even when registration fails.
			result = new RegisterRevisionResponse() { Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait, RepositoreServiceURL = repositoreServiceURL, RepositoreServiceUploadURL = repositoreServiceUploadURL};
			return result;
		}
	}

	public class BackupsUploadSummaryInfoResponse : OperationResult
	{
		public BackupsUploadSummaryInfo Info { get; set; }

		public static BackupsUploadSummaryInfoResponse GetSuccessful(BackupsUploadSummaryInfo info)
		{
			// Rejecting null here means every successful response built through this factory has a
			// non-null Info.
			if (info == null)
			{
				throw new ArgumentNullException();
			}

			BackupsUploadSummaryInfoResponse result = new BackupsUploadSummaryInfoResponse() { Info = info, Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}
		public static BackupsUploadSummaryInfoResponse GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			// A failure leaves Info null, so Info should only be read after checking Type.
			BackupsUploadSummaryInfoResponse result = new BackupsUploadSummaryInfoResponse() { Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait };
			return result;
		}
	}

	public class LongMethodResult : OperationResult
	{
		public long ResultValue { get; set; }

		public LongMethodResult()
		{
		}

		public static LongMethodResult GetSuccessful(long value)
		{
			LongMethodResult result;
			result = new LongMethodResult() { ResultValue = value, Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}

		public static LongMethodResult GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			LongMethodResult result;
			// A failure sets ResultValue to -1, but a success can also carry -1, so Type is the
			// only reliable test.
			result = new LongMethodResult() { ResultValue = -1, Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait };
			return result;
		}
	}

	public class UserInfoResponse : OperationResult
	{
		public UserInfo User { get; set; }

		public UserInfoResponse()
		{
		}

		/// <summary>
		/// Unlike the summary response, no null check is made here, so a success may carry a null
		/// User.
		/// </summary>
		public static UserInfoResponse GetSuccessful(UserInfo user)
		{
			UserInfoResponse result;
			result = new UserInfoResponse() { User = user, Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}

		public static UserInfoResponse GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			UserInfoResponse result;
			result = new UserInfoResponse() { Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait };
			return result;
		}
	}

	/// <summary>
	/// Account data returned in UserInfoResponse; Quotas and Notes are null unless filled in.
	/// </summary>
	public class UserInfo
	{
		public int Id { get; set; }
		public string CompanyName { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string TimeZoneId { get; set; }
		public int PlanId { get; set; }
		public string PlanName { get; set; }
		public string Comment { get; set; }
		public DateTime RegistrationDate { get; set; }
		public AccountStatus Status { get; set; }
		public List<QuotaValuesInfo> Quotas { get; set; }
		public List<NotesInfo> Notes { get; set; }
		public long DiskUsage { get; set; }
		public int NumberOfSqlServers { get; set; }
		public int NumberOfDatabases { get; set; }
		public int NumberOfServers { get; set; }
		public string FriendLinkKey { get; set; }
		public int RegisteredByFriendLinkFrom { get; set; }
		public DateTime ExpirationDate { get; set; }
		public int CountryId { get; set; }
		public string CountryName { get; set; }
		public bool IsTest { get; set; }
		public bool IsSLAAccepted { get; set; }
	}

	public class NotesInfo
	{
		public DateTime DateCreated { get; set; }
		public string NoteText { get; set; }
		/// <summary>
		/// The account this note belongs to.
		/// </summary>
		public int AccountId { get; set; }
		public int CreatedBy { get; set; }
		public string CreatedByName { get; set; }
	}

	public class QuotaValuesInfo
	{
		public int QuotaId { get; set; }
		public string QuotaName { get; set; }
		public QuotaCode QuotaCode { get; set; }
		// base quota
		public long QuotaBaseSize { get; set; }
		// adding additional quota
		public long QuotaBonusSize { get; set; }
		/// <summary>
		/// The unit for the base and bonus sizes, for example Bytes, GB or Day.
		/// </summary>
		public QuotaSizeType QuotaSizeType { get; set; }

	}

	public class BackupsUploadSummaryInfo
	{
		/// <summary>
		/// Counts from one upload summary, alongside the two total revision sizes in bytes.
		/// </summary>
		public int SQLServersUploaded { get; set; }
		public int DatabasesUploaded { get; set; }
		public int RevisionsUploaded { get; set; }
		public long TotalUploadedRevisionSize { get; set; }
		public long TotalUploadedRevisionActualSize { get; set; }
	}

	public class CheckUpdateResponse : OperationResult
	{
		public NewVersionInfo VersionInfo { get; set; }
		/// <summary>
		/// The factories never set this flag, so it stays false unless assigned after construction.
		/// </summary>
		public bool NeedRetrieveDetails { get; set; }

		public CheckUpdateResponse()
		{
		}

		public static CheckUpdateResponse GetSuccessful(NewVersionInfo versionInfo)
		{
			CheckUpdateResponse result;
			result = new CheckUpdateResponse() { VersionInfo = versionInfo,Type = ResultType.Success, MinutesToWait = 0, FailReason = UmsFailReason.Unknown };
			return result;
		}

		public static CheckUpdateResponse GetFailed(UmsFailReason failReason, int minutesToWait)
		{
			CheckUpdateResponse result;
			result = new CheckUpdateResponse() { Type = ResultType.Fail, FailReason = failReason, MinutesToWait = minutesToWait };
			return result;
		}
	}


	/// <summary>
	/// Values are given explicitly, so reordering members does not change their stored numbers.
	/// </summary>
	public enum AccountStatus
	{
		Pending = 0,
		Active = 1,
		Approved = 2,
		Rejected = 3,
		Disabled = 4,
		Inactive = 5,
		Standart = 6,
		UmsSessionLost = 7,
		Undefined = 8
	}

	public enum QuotaCode
	{
		/// <summary>
		/// Numbering starts at 1, so a QuotaCode field left at its default of 0 matches none of
		/// these members.
		/// </summary>
		ServersUsage = 1,
		SQLServersUsage = 2,
		DatabasesUsage = 3,
		DiskUsage = 4,
		BackupFrequency = 5,
		BandwidthAllocation = 6,
		NumberOfStorageServers = 7,
		NumberOfCopies = 8,
		FreePeriod = 9,
		AdvancedSupport = 10,
		Agents = 11,
		AmazonDataCenter = 12,
		AutomatedBackups = 13,
		BackupStorage = 14,
		DifferentialBackup = 15,
		DifferentialBackupFrequency = 16,
		EmailSupport = 17,
		EncryptionData = 18,
		EncryptionFiles = 19,
		FTPServer = 20,
		FullBackup = 21,
		FullBackupUploadFrequency = 22,
		Instances = 23,
		LocalBackup = 24,
		LocalDataEncryption = 25,
		ManualBackups = 26,
		NetworkFileShare = 27,
		ProxyServer = 28,
		RemoteAgent = 29,
		RetentionPeriod = 30,
		SQLServer2008 = 31,
		StorageSpace = 32,
		TransactionLogFrequency = 33,
		Transfers = 34,
		UlimitedUploadFrequency = 35,
	}

	public enum QuotaSizeType
	{
		Unknown = 0,
		Hour = 1,
		Day = 2,
		Month = 3,
		Week = 4,
		Bytes = 5,
		GB = 6,
		TB = 7,

		/// <summary>
		/// These names are aliases with the same numeric values as the members they point to, so a
		/// value such as 0 cannot show whether None, No or Unknown was meant, and ToString may
		/// return any of them.
		/// </summary>
		None = Unknown,
		No = Unknown,
		Hours = Hour,
		Days = Day,
		Months = Month
	}

	public enum ResultType
	{
		/// <summary>
		/// Success is 0, so an uninitialized ResultType reads as Success.
		/// </summary>
		Success,
		Fail,
		Info,
		Peremission,
		Unknown,

		/// <summary>
		/// These aliases compare equal to Success or Fail, so code may use any of these names
		/// without adding new states.
		/// </summary>
		Succeeded = Success,
		Successed = Success,
		Successful = Success,
		OperationSuccesfullyPerformed = Success,
		Failed = Fail,
		Failure = Fail,
		Error = Fail
	}

	public enum UmsFailReason
	{
		/// <summary>
		/// Members are numbered implicitly in order from Unknown = 0, so inserting or removing a
		/// member in the middle renumbers every member after it and changes any integer value
		/// already stored or sent.
		/// </summary>
		Unknown,
		ExceptionOnServer,
		LoginEmailOrPasswordIsEmpty,
		LoginAccountSuspended,
		LoginEmailNotVerified,
		LoginAccountDisabled,
		LoginAccountRejected,
		LoginEmailOrPasswordDoNotMatch,
		LoginIncorrectAgentId,
		LoginAccountNotActivated,
		DbInfoDbAlreadyExist,
		DbInfoDbNotExist,
		DbInfoServerNotExists,
		DbInfoSQLServerAlreadyExists,
		HandshakeNeedDownloadUpdate,
		SessionExpired,
		RevUploadStatusInProgressAnotherDb,
		RevUploadStatusInProgressSameDbAnotherRev,
		RevUploadStatusNotInProgress,
		RevUploadStatusActive,
		RevUploadStatusMoreResentWasUploaded,
		RevisionDiskNotFound,
		RevisionDiskIsFull,
		QuotaServersLimit,
		QuotaSQLServersLimit,
		QuotaDatabasesLimit,
		QuotaDiskUsageLimit,
		QuotaBackupFrequencyLimit,
		AccountWithProvidedEmailAlreadyExists,
		ConnectionProblem,
		OnMaintenance,
		DatabaseOnService,
		DataNotFound,
		InvalidObjectStatus,
		ResetPasswordLinkDateExpired,
		AccountWithProvidedEmailNotExists,
		AccountWithProvidedResetPasswordLinkNotExists,
		InvalidArgument,
		AccessDeniedForDb,
		AccessDeniedForSqlServer,
		AccountAlreadyExists,
		AccountIsBlocked,
		AccountNotExists,
		AgentDeactivated,
		AgentTrialNotActive,
		AgentUninstalled,
		AzNotConnected,
		BackupAgentDoesNotSupportFileBackup,
		BadServerResponse,
		BlockedUploadBackupsFromAgent,
		CantDeleteRevisionOnThisLicense,
		ChecksumError,
		CloudConnectionProblem,
		CloudDB,
		DailyBackupLimitExceeded,
		DataNoLongerAvailable,
		DbNotRegistered,
		DbXMLNotFound,
		DeletesAreAllowedByLicense,
		DoesntForbidDelete,
		DuplicateRevision,
		Error,
		ExceedLimitOfDatabases,
		ExceedLimitOfSpaceOnAccount,
		ExceedLimitOfSpaceOnDatabase,
		ExceedLimitOfSpaceOnServer,
		ExceedLimitOfSqlServers,
		ExternalServiceError,
		FailProcessingRequest,
		FileNotFound,
		ForceDisconnect,
		FtpDownloadConfigurationError,
		InternalError,
		InvalidRequest,
		InvalidSessionKey,
		InvalidXML,
		LimitsAttemptsExceeded,
		LoadBalancing,
		LoginTokenIsNotCorrect,
		LoginTokenIsNotExists,
		NoConnectionToUms,
		NoFreeSpaceOnUserHost,
		NoRequest,
		NoWebServiceConnection,
		/// <summary>
		/// None is a separate member with its own number, distinct from Unknown, Undefined and
		/// Other.
		/// </summary>
		None,
		NotAuthorized,
		NotFound,
		Other,
		OutsortedAccount,
		ParentRevisionNotFound,
		PreLoginRetryNeeded,
		ProductComponentRestriction,
		SameBackup,
		SendBackupReportDisabled,
		ServerIsOverloaded,
		SessionKeyDoesntExist,
		SoftwareComponentRestriction,
		SplitStorageRevision,
		SqlServerNotRegistered,
		ThrownException,
		UmsBackupNotActive,
		UmsBackupNotFound,
		UmsDataNotFound,
		UmsDatabaseOnService,
		UmsHandshakeNeedDownloadUpdate,
		UmsInvalidArgument,
		UmsInvalidPassphrase,
		UmsLoginAccountDisabled,
		UmsLoginEmailOrPasswordDoNotMatch,
		UmsLoginIncorrectAgentId,
		UmsNextRevMustBeFull,
		UmsNextRevMustBeFullOrDifferential,
		UmsRevisionIsNotActive,
		UmsRevisionNotExists,
		UmsStorageForRevisionIsNotActive,
		UmsStorageNotFound,
		UmsUploadNotCompleted,
		Undefined,
		UnknownCompany,
		UnknownDatabase,
		UnknownError,
		UnknownRevision,
		UnknownServer,
		UnregisteredDb,
		UnregisteredServer,
		UploadFailed,
		UploadQuotaBackupFrequencyLimit,
		UploadQuotaBackupOff,
		UploadQuotaDatabasesLimit,
		UploadQuotaDifferentialBackupFrequencyLimit,
		UploadQuotaDifferentialBackupOff,
		UploadQuotaDiskUsageLimit,
		UploadQuotaSQLServersLimit,
		UploadQuotaSQLServersLimit2,
		UploadQuotaTransactionLogFrequencyLimit,
		UploadQuotaTransactionLogOff,
		UploadStatusMoreRecentWasUploaded,
		UploadStorageServerError,
		UploadUmsInternalError,
		UserBreak,
		ConnectionToUmsFailed,
		/// <summary>
		/// Adding new reasons at the end keeps the numbers of all existing members unchanged.
		/// </summary>
		UnexpectedResult
	}
}
