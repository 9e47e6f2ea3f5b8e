// Stand-in for the vendor's account database: the accounts, agents, SQL Servers, databases,
// revisions, storages and backed-up files that the services keep, saved as XML in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UmsForAgent;

namespace CloudServices
{
	public class Account
	{
		public int Id;
		public string Email;
		public string Password;
		public bool SlaAccepted;
		public DateTime TimeStamp;
		/// <summary>
		/// A paid plan set by a test's own call (admin endpoint); null is the free plan.
		/// </summary>
		public PlanForAgentString PaidPlan;
	}

	public class Agent
	{
		public Guid Id;
		public int AccountId;
		public string Salt;
		public string ServerName;
		public int StorageId;
		public bool Deleted;
	}

	public class Server
	{
		public int Id;
		public Guid AgentId;
		public string Name;
		public string DisplayName;
		public string Edition;
		public string Version;
	}

	public class Database
	{
		public int Id;
		public int ServerId;
		public string Name;
		public bool ExcludedFromSchedule;
		public string DataFilesXml;
	}

	public class Revision
	{
		public Guid Id;
		public int DatabaseId;
		public DateTime Started;
		public DateTime Ended;
		public long BackupSize;
		public long DataSize;
		public string BackupType;
		public string StorageType;
		public int StorageId;
		public string BlobId;
		public byte[] PassphraseHash;
		public bool Compressed;
		public string FileSetInfo;
		public DateTime Expiration;
		public long Transferred;
		public long Checksum;
		/// <summary>
		/// Uploading, Committed or RolledBack.
		/// </summary>
		public string Status;
	}

	public class Storage
	{
		public int Id;
		public string Name;
		public string Container;
		public int UploadSpeed;
		public int DownloadSpeed;
	}

	public class BackedUpFile
	{
		public int Id;
		public Guid AgentId;
		public string FullName;
		public DateTime LastModified;
		public long Size;
		public bool Compressed;
		public string PassphraseHash;
		public string Permissions;
		public int Attributes;
		public int StorageId;
		public string BlobId;
		public long Hash;
		public bool Committed;
		public bool Deleted;
		public DateTime Uploaded;
		public DateTime Expires;
	}

	public class Catalogue
	{
		public int LastId;
		public List<Account> Accounts = new List<Account>();
		public List<Agent> Agents = new List<Agent>();
		public List<Server> Servers = new List<Server>();
		public List<Database> Databases = new List<Database>();
		public List<Revision> Revisions = new List<Revision>();
		public List<Storage> Storages = new List<Storage>();
		public List<BackedUpFile> Files = new List<BackedUpFile>();

		[XmlIgnore]
		public string FileName;

		public int NewId()
		{
			return ++LastId;
		}

		public static Catalogue Load(string fileName)
		{
			Catalogue catalogue = new Catalogue();
			if (File.Exists(fileName))
				using (var stream = File.OpenRead(fileName))
					catalogue = (Catalogue)new XmlSerializer(typeof(Catalogue)).Deserialize(stream);
			catalogue.FileName = fileName;
			return catalogue;
		}

		public void Save()
		{
			using (var stream = File.Create(FileName))
				new XmlSerializer(typeof(Catalogue)).Serialize(stream, this);
		}

		public Account AccountOf(Agent agent)
		{
			return Accounts.Single(a => a.Id == agent.AccountId);
		}

		public IEnumerable<Server> ServersOf(Account account)
		{
			var agents = Agents.Where(a => a.AccountId == account.Id).Select(a => a.Id).ToList();
			return Servers.Where(s => agents.Contains(s.AgentId));
		}

		public IEnumerable<Database> DatabasesOf(Account account)
		{
			var servers = ServersOf(account).Select(s => s.Id).ToList();
			return Databases.Where(d => servers.Contains(d.ServerId));
		}

		public long UsedSpace(Account account)
		{
			var databases = DatabasesOf(account).Select(d => d.Id).ToList();
			var agents = Agents.Where(a => a.AccountId == account.Id).Select(a => a.Id).ToList();
			return Revisions.Where(r => databases.Contains(r.DatabaseId) && r.Status != "RolledBack").Sum(r => r.BackupSize)
				+ Files.Where(f => agents.Contains(f.AgentId) && !f.Deleted).Sum(f => f.Size);
		}
	}
}
