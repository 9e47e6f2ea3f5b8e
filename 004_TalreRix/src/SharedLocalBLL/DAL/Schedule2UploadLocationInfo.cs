/*
 * Serializable link between a group and an upload location, with a status, XML parameters and
 * storage details. The two CreateCopy methods copy single items and arrays.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class Schedule2UploadLocationInfo
	{
		public CommonStatus Status;
		public int GroupId;
		public int LocationId;
		public string XmlParameters;

		public UploadLocationInfo StorageInfo;

		/// <summary>
		/// A null array gives null. Each element is copied by the instance method, so every element
		/// must be non-null.
		/// </summary>
		internal static Schedule2UploadLocationInfo[] CreateCopy(Schedule2UploadLocationInfo[] origin)
		{
			if (origin == null)
				return null;

			var copy = new Schedule2UploadLocationInfo[origin.Length];
			for(int i = 0; i < origin.Length; i++)
			{
				copy[i] = origin[i].CreateCopy();
			}
			return copy;
		}

		/// <summary>
		/// StorageInfo is copied as a new object, so changing the copy's storage leaves the
		/// original untouched. StorageInfo must not be null.
		/// </summary>
		public Schedule2UploadLocationInfo CreateCopy()
		{
			return new Schedule2UploadLocationInfo()
			{
				GroupId = GroupId,
				LocationId = LocationId,
				Status = Status,
				StorageInfo = StorageInfo.CreateCopy(),
				XmlParameters = XmlParameters
			};
		}
	}
}
