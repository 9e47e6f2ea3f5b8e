/*
 * Serializable upload location with an id, storage type and XML parameters. CreateCopy returns a
 * field-by-field copy, which Schedule2UploadLocationInfo uses.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class UploadLocationInfo
	{
		public int Id;
		public UploadStorageType Type;
		public string XmlParameters;

		internal UploadLocationInfo CreateCopy()
		{
			return new UploadLocationInfo()
			{
				Id = Id,
				Type = Type,
				XmlParameters = XmlParameters
			};
		}
	}
}
