/*
 * Holds the locally stored metadata of one backup revision and carries it to and from
 * TransRevisionInfo. The converting constructor and ConvertToDeliverableType copy the scalar
 * fields one by one. They rebuild the per-location upload array, turning each time into or out of
 * a DateTimeController. The read-only properties derive revision-wide values from that array:
 * whether any location exists, the single location, the overall upload status and the latest
 * upload finish time.
 */
using System;
using TalreRix.SharedLocalBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DAL
{
	/// <summary>
	/// оболочка для хранения 
	/// - данных о ревизии которая хранится локально
	/// </summary>
	public class LocalRevisionInfo
	{
		public string FileName;
		public string Instance;
		public string InstanceDisplayName;
		public string Database;
		public int Id;							// идентификатор ревизии (копия)
		public Guid Guid;
		public int DatabaseId;
		public int BackupsetId;					// ID ревизии, сгенерированный на приемной стороне
		public BackupStatus BackupStatus;
		public DateTimeController StartCreateTS;
		public DateTimeController FinishCreateTS;
		public string PassPhrase;
		public long TimeZoneOffset;
		public int ScheduleGroupId;
		public long ChecksumEnc;
		public ValidationStatus ValidationStatus;
		public long RevisionSize;
		public long BackupSize;
		public int DbFilesHash;
		public Rev2UploadLocation[] UploadLocations;

		public bool HasRev2Loc
		{
			get { return this.UploadLocations != null && this.UploadLocations.Length > 0; }
		}

		public Rev2UploadLocation UploadLocation
		{
			get
			{
				// Requires exactly one location: a null array throws NullReferenceException, and
				// two locations, for example, throw ArgumentException with the message
				// "UploadLocations.Length = 2".
				if (null == this.UploadLocations)
					throw new NullReferenceException("UploadLocations");
				if (this.UploadLocations.Length != 1)
					throw new ArgumentException($"UploadLocations.Length = {this.UploadLocations.Length}");
				return this.UploadLocations[0];
			}
		}

		public int FileId;
		public RevBackupType RevBackupType;
		public RevStorageType RevStorageType;
		/// <summary>
		/// Starts as true for every new instance; neither conversion reads or sets it.
		/// </summary>
		public bool Online = true;

		/// <summary>
		/// Size of the revision's data in its storage file.
		/// </summary>
		public long FileSize
		{
			get { return RevisionSize; }
		}

		/// <summary>
		/// Upload state of the revision as a whole: that of the first location not yet Completed.
		/// A revision with no upload location needs no upload and counts as Completed.
		/// </summary>
		public UploadStatus UploadStatus
		{
			get
			{
				// Scans in array order, so statuses Completed then Pending give Pending; a null or
				// empty array skips the loop.
				if (HasRev2Loc)
					foreach (Rev2UploadLocation location in this.UploadLocations)
						if (location.UploadStatus != UploadStatus.Completed)
							return location.UploadStatus;
				return UploadStatus.Completed;
			}
		}

		/// <summary>
		/// When the latest upload of the revision finished; an empty (IsNull) value when none has.
		/// </summary>
		public DateTimeController FinishUploadTS
		{
			get
			{
				DateTimeController result = new DateTimeController();
				// Entries whose finish time IsNull are skipped and the rest are compared by Utc,
				// so finishes at 10:00 and 12:00 UTC give the 12:00 one.
				if (HasRev2Loc)
					foreach (Rev2UploadLocation location in this.UploadLocations)
						if (!location.FinishUploadTS.IsNull && (result.IsNull || location.FinishUploadTS.Utc > result.Utc))
							result = location.FinishUploadTS;
				return result;
			}
		}

		/// <summary>
		/// Gives both creation timestamps an empty DateTimeController so they are not null on a
		/// fresh instance; UploadLocations stays null.
		/// </summary>
		public LocalRevisionInfo()
		{
			this.StartCreateTS = new DateTimeController();
			this.FinishCreateTS = new DateTimeController();
		}

		public LocalRevisionInfo(TransRevisionInfo revInfo)
		{
			this.FileId = revInfo.FileId;
			this.RevBackupType = revInfo.RevBackupType;
			this.RevStorageType = revInfo.RevStorageType;

			this.FileName = revInfo.FileName;
			this.Instance = revInfo.Instance;
			this.InstanceDisplayName = revInfo.InstanceDisplayName;
			this.Database = revInfo.Database;
			this.Id = revInfo.Id;
			this.Guid = revInfo.Guid;
			this.DatabaseId = revInfo.DatabaseId;
			this.BackupStatus = revInfo.BackupStatus;
			// Each source timestamp is passed to a new DateTimeController.
			this.StartCreateTS = new DateTimeController(revInfo.StartCreateTS);
			this.FinishCreateTS = new DateTimeController(revInfo.FinishCreateTS);
			this.TimeZoneOffset = revInfo.TimeZoneOffset;
			this.ScheduleGroupId = revInfo.ScheduleGroupId;
			this.ChecksumEnc = revInfo.ChecksumEnc;
			this.ValidationStatus = revInfo.ValidationStatus;
			this.RevisionSize = revInfo.RevisionSize;
			this.BackupSize = revInfo.BackupSize;
			this.PassPhrase = revInfo.PassPhrase;
			// When the source has no Rev2Locs, UploadLocations stays null and HasRev2Loc reports
			// false. Otherwise each TransRev2Location becomes a Rev2UploadLocation tied to this
			// revision through RevisionId, and its Id and ValidationStatusOnServer are not set
			// here.
			if (null != revInfo.Rev2Locs)
			{
				this.UploadLocations = new Rev2UploadLocation[revInfo.Rev2Locs.Length];
				for (int i = 0; i < revInfo.Rev2Locs.Length; ++i)
				{
					TransRev2Location itemFrom = revInfo.Rev2Locs[i];
					this.UploadLocations[i] = new Rev2UploadLocation
					{
						RevisionId = revInfo.Id,
						ChecksumWasSent = itemFrom.ChecksumWasSent,
						CloudExpirationDate = new DateTimeController(itemFrom.CloudExpirationDate),
						FinishUploadTS = new DateTimeController(itemFrom.FinishUploadTS),
						StartUploadTS = new DateTimeController(itemFrom.StartUploadTS),
						UploadStatus = itemFrom.Status,
						LocationType = itemFrom.LocationType,
						LocationId = itemFrom.LocationId,
						XmlParameters = itemFrom.XmlParameters
					};
				}
			}
		}

		public TransRevisionInfo ConvertToDeliverableType()
		{
			// Copies the scalar fields and passes each timestamp as its Local value; BackupsetId,
			// DbFilesHash and Online are not set on the result.
			var result = new TransRevisionInfo
			{
				FileName = this.FileName,
				Instance = this.Instance,
				InstanceDisplayName = this.InstanceDisplayName,
				Database = this.Database,
				Id = this.Id,
				Guid = this.Guid,
				DatabaseId = this.DatabaseId,
				BackupStatus = this.BackupStatus,
				StartCreateTS = this.StartCreateTS.Local,
				FinishCreateTS = this.FinishCreateTS.Local,
				TimeZoneOffset = this.TimeZoneOffset,
				ScheduleGroupId = this.ScheduleGroupId,
				ChecksumEnc = this.ChecksumEnc,
				ValidationStatus = this.ValidationStatus,
				RevisionSize = this.RevisionSize,
				BackupSize = this.BackupSize,
				FileId = this.FileId,
				RevBackupType = this.RevBackupType,
				RevStorageType = this.RevStorageType,
				PassPhrase = this.PassPhrase,
			};
			// An empty location array counts as no locations, so Rev2Locs is left unassigned
			// rather than becoming an empty array.
			if (HasRev2Loc)
			{
				result.Rev2Locs = new TransRev2Location[UploadLocations.Length];
				for (int i = 0; i < UploadLocations.Length; ++i)
				{
					Rev2UploadLocation itemSource = UploadLocations[i];
					result.Rev2Locs[i] = new TransRev2Location
					{
						ChecksumWasSent = itemSource.ChecksumWasSent,
						CloudExpirationDate = itemSource.CloudExpirationDate.Local,
						Status = itemSource.UploadStatus,
						StartUploadTS = itemSource.StartUploadTS.Local,
						FinishUploadTS = itemSource.FinishUploadTS.Local,
						LocationType = itemSource.LocationType,
						LocationId = itemSource.LocationId,
						XmlParameters = itemSource.XmlParameters
					};
				}
			}
			return result;
		}

		public FileStorageInfo GetFilesInfo()
		{
			// Fills only the database id, file name and pass phrase that FileStorageInfo carries.
			return new FileStorageInfo
			{
				DatabaseId = this.DatabaseId,
				FileName = this.FileName,
				PassPhrase = this.PassPhrase
			};
		}
	}
}
