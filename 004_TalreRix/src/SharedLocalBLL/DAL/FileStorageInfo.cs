/*
 * Serializable record of an id, a database id, a file name and a pass phrase.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class FileStorageInfo
	{
		public int Id;
		public int DatabaseId;
		public string FileName;
		public string PassPhrase;
	}
}
