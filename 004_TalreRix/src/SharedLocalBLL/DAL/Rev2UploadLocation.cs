using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DAL
{
	/// <summary>
	/// Класс содержит информацию о месте выгрузки ревизии.
	/// </summary>
	public class Rev2UploadLocation
	{
		public Rev2UploadLocation()
		{
			this.UploadStatus = UploadStatus.Pending;
			StartUploadTS = new DateTimeController();
			FinishUploadTS = new DateTimeController();
			CloudExpirationDate = new DateTimeController();
			this.XmlParameters = string.Empty;
		}

		/// <summary>
		/// One upload of a revision to one location. New instances start as Pending, with empty
		/// timestamps and empty XmlParameters.
		/// </summary>
		public int Id;
		public int RevisionId; // linkage
		public int LocationId; // -1, if Rev2UploadLocation belong to remote clone (vCloud or ls), otherwise - belong to server or client PC
		public UploadStatus UploadStatus;
		public DateTimeController StartUploadTS;
		public DateTimeController FinishUploadTS;
		public bool ChecksumWasSent;
		public ValidationStatus ValidationStatusOnServer;
		public DateTimeController CloudExpirationDate;
		public string XmlParameters; // для облака – имя файла
		public UploadStorageType LocationType;
	}
}
