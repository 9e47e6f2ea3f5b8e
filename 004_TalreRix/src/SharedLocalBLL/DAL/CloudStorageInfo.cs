/*
 * Serializable description of a storage with measured upload and download speeds, convertible to
 * and from UmsForAgent types. CreateFromUmsStorageList maps StorageInfo records in, and
 * ToUmsStorageList maps entries out to SpeedTestStorageInfo with one shared data size. EqualsList
 * compares two arrays element by element.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class CloudStorageInfo
	{
		public int Id;
		public string Name;
		public int UploadSpeed;
		public int DownloadSpeed;
		public bool IsSelected;

		public bool WasTested;

		/// <summary>
		/// Speeds stay at zero here, so ToString shows only the placeholder name.
		/// </summary>
		public CloudStorageInfo()
		{
			this.Id = 0;
			this.Name = "<unknown>";
		}

		public CloudStorageInfo(int id, string name, bool isCurrent, int uploadSpeed, int downloadSpeed)
		{
			this.Id = id;
			this.Name = name;
			this.IsSelected = isCurrent;
			this.UploadSpeed = uploadSpeed;
			this.DownloadSpeed = downloadSpeed;
		}

		public override string ToString()
		{
			// A zero or negative upload speed shows the bare name. Otherwise both speeds go
			// through DisplayFormatter and are appended in parentheses with a /s suffix.
			if (UploadSpeed <= 0)
				return this.Name;

			return string.Format("{0} (UL: {1}/s, DL: {2}/s)", Name, Utils.DisplayFormatter.GetFormatSize(UploadSpeed), Utils.DisplayFormatter.GetFormatSize(DownloadSpeed));
		}

		/// <summary>
		/// Null input gives an empty array rather than null. Each output entry copies the id and
		/// speeds and takes the same dataSize; the elements must not be null.
		/// </summary>
		public static UmsForAgent.SpeedTestStorageInfo[] ToUmsStorageList(CloudStorageInfo[] storages, long dataSize)
		{
			if (storages == null)
				return new UmsForAgent.SpeedTestStorageInfo[0];

			var umsStorages = new UmsForAgent.SpeedTestStorageInfo[storages.Length];
			for (int i = 0; i < storages.Length; i++)
			{
				umsStorages[i] = ConvertToUmsStorageInfo(storages[i], dataSize);
			}
			return umsStorages;

		}

		private static UmsForAgent.SpeedTestStorageInfo ConvertToUmsStorageInfo(CloudStorageInfo storageInfo, long dataSize)
		{
			return new UmsForAgent.SpeedTestStorageInfo()
			{
				Id = storageInfo.Id,
				Size = dataSize, 
				UploadSpeed = storageInfo.UploadSpeed,
				DownloadSpeed = storageInfo.DownloadSpeed
			};
		}

		public static CloudStorageInfo[] CreateFromUmsStorageList(UmsForAgent.StorageInfo[] umsStorages)
		{
			if (umsStorages == null)
				return new CloudStorageInfo[0];

			var storages = new CloudStorageInfo[umsStorages.Length];
			for(int i = 0; i < umsStorages.Length; i++)
			{
				storages[i] = CreateFromUmsStorageInfo(umsStorages[i]);
			}

			return storages;
		}

		private static CloudStorageInfo CreateFromUmsStorageInfo(UmsForAgent.StorageInfo storage)
		{
			// WasTested depends on the upload speed alone: a positive value counts as tested, zero
			// or less as untested.
			return new CloudStorageInfo(storage.Id, storage.Name, storage.IsSelected, storage.UploadSpeed, storage.DownloadSpeed)
			{
				WasTested = storage.UploadSpeed > 0
			};
		}

		/// <summary>
		/// Two nulls are equal and one null is not. The arrays must match in length and in order,
		/// and the elements of list1 must not be null. WasTested takes no part in the comparison.
		/// </summary>
		public static bool EqualsList(CloudStorageInfo[] list1, CloudStorageInfo[] list2)
		{
			if (list1 == null && list2 == null)
				return true;

			if (list1 == null || list2 == null || list1.Length != list2.Length)
				return false;
			for (int i = 0; i < list1.Length; i++)
			{
				if (!list1[i].EqualsTo(list2[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Name is compared with ordinal, case-sensitive string equality.
		/// </summary>
		private bool EqualsTo(CloudStorageInfo storageInfo)
		{
			return Id == storageInfo.Id && Name == storageInfo.Name && IsSelected == storageInfo.IsSelected
				&& UploadSpeed == storageInfo.UploadSpeed && DownloadSpeed == storageInfo.DownloadSpeed;
		}
	}
}
