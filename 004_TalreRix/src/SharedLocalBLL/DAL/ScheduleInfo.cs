/*
 * Describes one backup schedule entry: its backup type, connection credentials, storage path and
 * file template, compression, encryption and retention options, and its upload-location links. The
 * timing itself is kept as XML text in Schedule and turned into a ScheduleTime by ToScheduleTime.
 * CopyProperties and the CreateCopy helpers duplicate entries.
 */
using System;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class ScheduleInfo
	{
		public int Id;
		/// <summary>
		/// требуется записать в транзитный файл для правильно работы SchedulerHTTPService
		/// </summary>
		public int GroupId;

		public bool AllRevsToSingleFile;
		public int StoredBackupsetCount;
		public string PreBackupScript;
		public bool PreBackupScriptEnabled;
		public Schedule2UploadLocationInfo[] UploadLocationLinks;
		public string Name;
		public RevBackupType BackupType;

		public int InstanceId;
		public bool WinAuth;
		public string BackupLogin;
		public string BackupPwd;
		public string BackupRootPath;
		public bool CreateSubFolder;
		public string BackupFileTemplate;
		public bool Compress;
		public bool Encrypt;
		public bool Deduplicate;
		public string CryptoProvider;
		public int CryptoProviderType;
		public int CryptoAlgorithmId;
		public int HashAlgorithmId;
		public string PassPhrase;

		/// <summary>
		/// храним как xml текст
		/// </summary>
		public string Schedule;

		public TypeCreateNewStorageFile StorageRecreationPeriod;
		public DateTime StartDate;
		public CommonStatus Status;

		/// <summary>
		/// New entries default to storing all revisions in one file and to a generic name.
		/// </summary>
		public ScheduleInfo()
		{
			this.AllRevsToSingleFile = true;
			this.Name = "Backup schedule";
		}

		/// <summary>
		/// Copies the connection, storage, crypto and timing settings only. Id, GroupId, Name,
		/// BackupType, AllRevsToSingleFile, StoredBackupsetCount, the pre-backup script fields and
		/// UploadLocationLinks are left as they are.
		/// </summary>
		protected void CopyProperties(ScheduleInfo schedule)
		{
			this.InstanceId = schedule.InstanceId;
			this.WinAuth = schedule.WinAuth;
			this.BackupLogin = schedule.BackupLogin;
			this.BackupPwd = schedule.BackupPwd;
			this.BackupRootPath = schedule.BackupRootPath;
			this.CreateSubFolder = schedule.CreateSubFolder;
			this.BackupFileTemplate = schedule.BackupFileTemplate;
			this.Compress = schedule.Compress;
			this.Encrypt = schedule.Encrypt;
			this.Deduplicate = schedule.Deduplicate;
			this.CryptoProvider = schedule.CryptoProvider;
			this.CryptoProviderType = schedule.CryptoProviderType;
			this.CryptoAlgorithmId = schedule.CryptoAlgorithmId;
			this.HashAlgorithmId = schedule.HashAlgorithmId;
			this.PassPhrase = schedule.PassPhrase;
			this.Schedule = schedule.Schedule;
			this.StorageRecreationPeriod = schedule.StorageRecreationPeriod;
			this.StartDate = schedule.StartDate;
			this.Status = schedule.Status;
		}

		/// <summary>
		/// Appends to the end by allocating an array one longer and copying the old entries, so the
		/// order of links is kept. A null array becomes a one-element array, and no check for
		/// duplicates is made.
		/// </summary>
		public void AddUploadLink(Schedule2UploadLocationInfo oInfo)
		{
			if (this.UploadLocationLinks == null)
			{
				this.UploadLocationLinks = new[] { oInfo };
			}
			else
			{
				var array = new Schedule2UploadLocationInfo[this.UploadLocationLinks.Length + 1];
				for (int i = 0; i < this.UploadLocationLinks.Length; ++i)
					array[i] = this.UploadLocationLinks[i];
				array[this.UploadLocationLinks.Length] = oInfo;
				this.UploadLocationLinks = array;
			}
		}


		/// <summary>
		/// за компанию получим тут удобный расписалка
		/// </summary>
		/// <returns></returns>
		public ScheduleTime ToScheduleTime()
		{
			// Parses the stored XML on each call, so changes to the returned object are not
			// written back to Schedule.
			var result = ScheduleTime.LoadFromXml(this.Schedule);
			return result;
		}

		internal static ScheduleInfo[] CreateCopy(ScheduleInfo[] origin)
		{
			// A null array copies to null; each element must be non-null because its private
			// CreateCopy is called.
			if (origin == null)
				return null;

			var result = new ScheduleInfo[origin.Length];
			for (var i = 0; i < origin.Length; i++)
				result[i] = origin[i].CreateCopy();
			return result;
		}

		private ScheduleInfo CreateCopy()
		{
			// Copies every field; the link array goes through
			// Schedule2UploadLocationInfo.CreateCopy.
			var result = new ScheduleInfo
				{
					AllRevsToSingleFile = AllRevsToSingleFile,
					BackupFileTemplate = BackupFileTemplate,
					BackupLogin = BackupLogin,
					BackupPwd = BackupPwd,
					BackupRootPath = BackupRootPath,
					BackupType = BackupType,
					Compress = Compress,
					CreateSubFolder = CreateSubFolder,
					CryptoAlgorithmId = CryptoAlgorithmId,
					CryptoProvider = CryptoProvider,
					CryptoProviderType = CryptoProviderType,
					Deduplicate = Deduplicate,
					Encrypt = Encrypt,
					GroupId = GroupId,
					HashAlgorithmId = HashAlgorithmId,
					Id = Id,
					InstanceId = InstanceId,
					Name = Name,
					PassPhrase = PassPhrase,
					PreBackupScript = PreBackupScript,
					PreBackupScriptEnabled = PreBackupScriptEnabled,
					Schedule = Schedule,
					StartDate = StartDate,
					Status = Status,
					StorageRecreationPeriod = StorageRecreationPeriod,
					StoredBackupsetCount = StoredBackupsetCount,
					UploadLocationLinks = Schedule2UploadLocationInfo.CreateCopy(UploadLocationLinks),
					WinAuth = WinAuth
				};
			return result;
		}
	}
}
