#region Using directives
using System;
#endregion

namespace TalreRix.AgentBLL.Uploading
{
	/// <summary>
	/// Key for key-chain for file in azure or any other storage
	/// </summary>
	public class StorageFileKey
	{
		/// <summary>
		/// SAS - for azure.
		/// </summary>
		public string SasKey;

		/// <summary>
		/// Id - for azure - uuid.
		/// </summary>
		public string BlobId;

		public override string ToString()
		{
			return String.Format("SAS={0}, BlobId={1}", SasKey, BlobId);
		}
	}
}
