using System;
using System.Collections.Generic;

namespace CloudBLL.BLL
{
	/// <summary>
	/// Where and with which key the storage service hands out a prepared download.
	/// </summary>
	public class DownloadListInfo
	{
		public string RepositoryURL { get; set; }
		public string DownloadKey { get; set; }
		public DownloadListStatus Status { get; set; }
	}

	/// <summary>
	/// State of a download the storage service prepares; Unknown while it is still being prepared.
	/// </summary>
	public enum DownloadListStatus
	{
		Unknown = 0,
		Ready = 1,
		Failed = 2
	}

	/// <summary>
	/// A revision and the blob that holds it in cloud storage.
	/// </summary>
	public class Rev2Blob
	{
		public Guid RevisionId { get; set; }
		public int DatabaseId { get; set; }
		public int StorageId { get; set; }
		public string BlobId { get; set; }
		public long DataSize { get; set; }
		public DateTime BackupCreationStarted { get; set; }
		public RevBackupType BackupType { get; set; }
		public RevStorageType StorageType { get; set; }
	}

	/// <summary>
	/// A revision in cloud storage as the service lists it for restore.
	/// </summary>
	public class RevisionInfoAD
	{
		public Guid RevisionId { get; set; }
		public int StorageId { get; set; }
		public string BlobId { get; set; }
		public long VisibleDataSize { get; set; }
		public DateTime BackupCreationStarted { get; set; }
		public RevBackupType BackupType { get; set; }
		public RevStorageType StorageType { get; set; }
	}

	/// <summary>
	/// A revision in cloud storage with the database and server it belongs to.
	/// </summary>
	public class RevisionInfoAD2 : RevisionInfoAD
	{
		public Guid AgentId { get; set; }
		public int DatabaseId { get; set; }
		public string DatabaseName { get; set; }
		public string SqlServerName { get; set; }
		public long BackupSize { get; set; }
		public string Status { get; set; }
	}

	/// <summary>
	/// Revisions the service offers for download to a scheduled restore.
	/// </summary>
	public class BulkDownloadRevsData
	{
		public List<RevisionInfoAD2> Revisions { get; set; }
	}

	/// <summary>
	/// What the service answers to the commit of an uploaded revision; it carries no values.
	/// </summary>
	public class CommitRevData
	{
	}

	public class DatabaseInfoAD
	{
		public int Id { get; set; }
		public string DatabaseName { get; set; }
	}

	/// <summary>
	/// A SQL Server of the account with the databases that have backups in cloud storage.
	/// </summary>
	public class SqlServerInfoAD
	{
		public int Id { get; set; }
		public string DisplayName { get; set; }
		public Guid AgentId { get; set; }
		public List<DatabaseInfoAD> Databases { get; set; }
	}

	public class QuotaValuesInfoLite
	{
		public QuotaCode QuotaCode { get; set; }
		public string QuotaName { get; set; }
		public long QuotaSize { get; set; }
		public QuotaSizeType QuotaSizeType { get; set; }
	}

	public enum PaymentType
	{
		Free = 0,
		Subscription = 1
	}

	/// <summary>
	/// A subscription plan of the account as the service reports it.
	/// </summary>
	public class PlanForAgent
	{
		public int PlanId { get; set; }
		public string PlanName { get; set; }
		public PaymentType PaymentType { get; set; }
		public bool IsTrial { get; set; }
		public DateTime? TrialStartDate { get; set; }
		public DateTime? PeriodEndDate { get; set; }
		public DateTime? GracePeriodEndDate { get; set; }
		public List<QuotaValuesInfoLite> Quotas { get; set; }
	}

	/// <summary>
	/// A plan as the agent keeps it in its account state; built from a PlanForAgent or read back
	/// from the saved state.
	/// </summary>
	public class AccountStateInfoBase
	{
		public int PlanId { get; set; }
		public string PlanName { get; set; }
		public PaymentType PaymentType { get; set; }
		public bool IsTrial { get; set; }
		public DateTime? TrialStartDate { get; set; }
		public DateTime? PeriodEndDate { get; set; }
		public DateTime? GracePeriodEndDate { get; set; }
		public List<QuotaValuesInfoLite> Quotas { get; set; }
	}

	/// <summary>
	/// What the service knows about the account and this agent.
	/// </summary>
	public class UserInfoForAgent2
	{
		public int AccountId { get; set; }
		public AccountStatus Status { get; set; }
		public EntityStatus AgentStatus { get; set; }
		public bool IsSLAAccepted { get; set; }
		public bool IsPaid { get; set; }
		public bool IsBasic { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string CompanyName { get; set; }
		public string Email { get; set; }
		public StorageType AgentStorageType { get; set; }
		public int AgentStorageId { get; set; }
		public int DiskSpaceThreshold { get; set; }
		public int DiskSpaceThresholdNonStrict { get; set; }
		public long UsedDiskSpace { get; set; }
		public int NumberOfActiveAgents { get; set; }
		public DateTime AccountInfoTimeStamp { get; set; }
		public PlanForAgent CurrentPlan { get; set; }
		public List<PlanForAgent> PreviousPlans { get; set; }
	}

	/// <summary>
	/// A file or folder of a file backup in cloud storage.
	/// </summary>
	public class UploadedFileForDownload
	{
		public int Id { get; set; }
		public string TreeId { get; set; }
		public string Name { get; set; }
		public DateTime LastModifiedUtc { get; set; }
		public long OriginalSize { get; set; }
		public TalreRix.SharedLocalBLL.DALSerializable.FileSystemObjectType EntityType { get; set; }
	}

	public class UserActivationResult : OperationResult
	{
		public UserActivationResult()
		{
		}
	}

	public class CreateAccountResult : OperationResult
	{
		public CreateAccountResult()
		{
		}
	}

	public class EnqueueEmailResult : OperationResult
	{
		public string Message { get; set; }

		public EnqueueEmailResult()
		{
		}
	}
}
