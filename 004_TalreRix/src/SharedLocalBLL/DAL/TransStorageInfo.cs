/*
 * Serializable context record: instance, database, DBMS edition and version, pass phrase bytes,
 * computer, OS and .NET details, a ChainNode and a single-revision-in-file flag.
 */
using System;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class TransStorageInfo
	{
		public string Instance;
		public string Database;
		public string DBMSEdition;
		public string DBMSVersion;
		public byte[] PassPhrase;
		public string ComputerName;
		public string OSVersion;
		public string NetVersion;
		public ChainNode ChainNodes;
		public bool SingleRevisionInFile;
	}
}
