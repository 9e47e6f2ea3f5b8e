/*
 * Configuration for backup and restore against a database server. The constructor parses every
 * switch, checks the required ones and notes irrelevant ones. It then derives the instance name
 * without its host part. A "/backupfile:" switch on a restore changes the operation to
 * MergeBlocksInFile, and later checks branch on that changed type. ChainNodes starts with
 * compress, encrypt and save, and the "/no..." switches clear them one by one.
 */
using System;
using System.Collections.Generic;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Texts;

namespace TalreRix.AgentBLL.BackupDB.Configurations
{
	[Serializable]
	public class ConfigurationForServer : BaseConfiguration
	{
		#region public members
		public string Instance { get; private set; }
		public string Database { get; private set; }
		public string Login { get; private set; }
		public string Password { get; private set; }
		public int Timeout { get; private set; }
		public bool IsBackupOperation { get { return OperationType == OperationType.Backup; } }
		public bool WithReplace { get; private set; }
		public string BackupPath { get; private set; }
		public string InstanceWithoutPrefix	{ get; private set; }
		/// <summary>
		/// Returns null when Instance names the local machine, using any of the listed aliases,
		/// with or without "admin:", or the machine name. Otherwise it returns the part after the
		/// backslash: ".\" gives null, while "SRV\SQL01" gives "SQL01".
		/// </summary>
		public string InstanceForVDS
		{
			get
			{
				if( string.Compare( Instance, "(local)", true ) == 0 ||
					Instance == "." ||
					string.Compare( Instance, "admin:.", true ) == 0 ||
					string.Compare( Instance, "admin:(local)", true ) == 0 ||
					string.Compare( Instance, "localhost", true ) == 0 ||
					string.Compare( Instance, "admin:localhost", true ) == 0 ||
					string.Compare( Instance, Environment.MachineName, true ) == 0 )
				{
					return null;
				}
				return InstanceWithoutPrefix;
			}
		}
		// на кэш-сервере включается режим локального хранения, отключается загрузка файла на сервер, разбивка на блоки
		public bool LocalStorage { get; set; }
		/// <summary>
		/// The "/enqueueupload" switch only counts for a backup; for any other operation this is
		/// false even if the switch was given.
		/// </summary>
		public bool NeedUpload { get { return IsBackupOperation && _NeedUpload; } }

		#endregion

		#region virtual calculated props
		/// <summary>
		/// Merge reports BackupPath as its target and StorageFile as its source, while backup and
		/// restore name the server, database and storage file.
		/// </summary>
		public override string CommandIntroduction
		{
			get
			{
				switch( OperationType )
				{
				case OperationType.Backup:
					return string.Format( "Backing up {0}.{1} to {2}...", Instance, Database, StorageFile );
				case OperationType.Restore:
				case OperationType.RestoreFileListOnly:
					return string.Format( "Restoring {0}.{1} from {2}...", Instance, Database, StorageFile );
				case OperationType.MergeBlocksInFile:
					return string.Format( "Creating backup file {0} from {1}...", BackupPath, StorageFile );
				}
				return base.CommandIntroduction;
			}
		}
		#endregion

		#region CTOR & utils
		/// <summary>
		/// The order matters: parsing may change OperationType, and the two validation steps and
		/// PrepareParameters all rely on the final type and the parsed values.
		/// </summary>
		protected ConfigurationForServer( params string[] args ) : base( args )
		{
			// Default timeout; no switch in this class or its base changes it.
			Timeout = 5;
			ParseParameters( args );
			ValidateRequiredParameters();
			ValidateExcessParameters();
			PrepareParameters();
		}
		public static BaseConfiguration Create( params string[] args )
		{
			return new ConfigurationForServer( args );
		}
		
		private bool _NeedUpload;
		/// <summary>
		/// Field initialisers run before the base constructor, so all three stages are on before
		/// any "/no..." switch clears one.
		/// </summary>
		public ChainNode ChainNodes = ChainNode.Compress | ChainNode.Encrypt | ChainNode.Save;
		protected override void ParseParameter( string arg )
		{
			string parameter = arg.ToLower();
			// Each prefix is cut by its own length: "/db:Sales" gives Database "Sales", "/server:"
			// drops eight characters and "/pwd:" drops five.
			if( parameter.StartsWith( "/db:" ) ) { Database = arg.Substring( 4 ); return; }
			if( parameter.StartsWith( "/server:" ) ) { Instance = arg.Substring( 8 ); return; }
			if( parameter.StartsWith( "/login:" ) ) { Login = arg.Substring( 7 ); return; }
			if( parameter.StartsWith( "/pwd:" ) ) { Password = arg.Substring( 5 ); return; }
			if( parameter.StartsWith( "/replace" ) ) { WithReplace = true; return; }
			if( parameter.StartsWith( "/backupfile:" ) )
			{
				// при наличии BackupPath команда меняется с RESTORE на своеобразный MERGE
				// если мы мержим без создания бэкапа - то в команде указывается backup: "D:\NUL"
				if( OperationType == OperationType.Restore )
				{
					// args[0] "restore" is parsed first and sets Restore, so this switch, met
					// later, turns it into MergeBlocksInFile; a backup keeps its type and only
					// records the path.
					OperationType = OperationType.MergeBlocksInFile;
				}
				BackupPath = arg.Substring( 12 );
				return;
			}
			if( parameter.StartsWith( "/localstorage" ) )
			{
				LocalStorage = true;
				return;
			}
			// These two lines take the command word at index 0; without them it would fall through
			// to the base and be rejected as unknown.
			if( string.Compare( parameter, "backup", true ) == 0 ) { OperationType = OperationType.Backup; return; }
			if( string.Compare( parameter, "restore", true ) == 0 ) { OperationType = OperationType.Restore; return; }

			// определяем необходимость выполнения компрессии
			if( string.Compare( parameter, "/nocompress", true ) == 0 ) { ChainNodes &= ~ChainNode.Compress; return; }

			// определяем необходимость выполнения шифрования
			if( string.Compare( parameter, "/noencrypt", true ) == 0 ) { ChainNodes &= ~ChainNode.Encrypt; return; }

			// Example: "/nocompress /noencrypt" leaves only Save in ChainNodes.
			if( string.Compare( parameter, "/nosave", true ) == 0 )
			{
				ChainNodes &= ~ChainNode.Save;
				return;
			}

			// необходимость помещения файла в очередь сервера
			if( string.Compare( parameter, "/enqueueupload", true ) == 0 ) { _NeedUpload = true; return; }

			// выполняем обработку обработку в предке, чтобы выше предка никаких
			// параметров больше не было
			base.ParseParameter( arg );
		}

		/// <summary>
		/// Example: Instance "HOST\INST" gives InstanceWithoutPrefix "INST", and "HOST" is kept as
		/// it is; with no /server switch both stay null.
		/// </summary>
		private void PrepareParameters()
		{
			if( !string.IsNullOrEmpty( Instance ) )
			{
				if( Instance.Contains( "\\" ) )
					InstanceWithoutPrefix = Instance.Split( new[] { '\\' } )[1];
				else
					InstanceWithoutPrefix = Instance;
			}
		}

		// обработка рутинного случая
		protected override void ValidateRequiredParameters()
		{
			// A password needs a login, and a database is required for every operation except
			// merge, which works only on files.
			if( string.IsNullOrEmpty( Login ) && !string.IsNullOrEmpty( Password ) )
			{
				throw new KnownException( AgentTexts.CantSpecifyPasswordWithoutLogin );
			}

			if( OperationType != OperationType.MergeBlocksInFile && string.IsNullOrEmpty( Database ) )
			{
				throw new KnownException( AgentTexts.DontSpecifiedDB );
			}

			// Restore, file-list restore and merge all need a revision above zero. They also need
			// a pass phrase unless "/noencrypt" removed Encrypt from the chain.
			if( OperationType == OperationType.Restore ||
			    OperationType == OperationType.MergeBlocksInFile ||
			    OperationType == OperationType.RestoreFileListOnly )
			{
				if( Revision <= 0 )
				{
					throw new KnownException( AgentTexts.RevisionNumnerDoesNotSpecified );
				}
				if( string.IsNullOrEmpty( PassPhrase ) && (byte)(ChainNodes & ChainNode.Encrypt) != 0 )
				{
					throw new KnownException("Параметр /encryptionkey в данном случае является обязательным.");
				}
			}

			base.ValidateRequiredParameters();
		}

		/// <summary>
		/// Does not throw: switches that have no meaning for the final operation are gathered, and
		/// one warning naming them all is stored in Error.
		/// </summary>
		private void ValidateExcessParameters()
		{
			var warnList = new List<String>();

			if( OperationType == OperationType.MergeBlocksInFile )
			{
				if( !string.IsNullOrEmpty( Database ) ) warnList.Add( "/db" );
				if( !string.IsNullOrEmpty( Instance ) ) warnList.Add( "/server" );
				if( !string.IsNullOrEmpty( Login ) ) warnList.Add( "/login" );
				if( !string.IsNullOrEmpty( Password ) ) warnList.Add( "/pwd" );
				if( _NeedUpload ) warnList.Add( "/enqueueupload" );
			}
			else if( OperationType == OperationType.Backup )
			{
				if( Revision != 0 ) warnList.Add( "/revision" );
				if( !string.IsNullOrEmpty( BackupPath ) ) warnList.Add( "/backupfile" );
			}
			else if( OperationType == OperationType.Restore || OperationType == OperationType.RestoreFileListOnly )
			{
				if( !string.IsNullOrEmpty( BackupPath ) ) warnList.Add( "/backupfile" );
				if( _NeedUpload ) warnList.Add( "/enqueueupload" );
			}

			string strOpType = EnumConvertor.OperationTypeToString( OperationType );

			if( warnList.Count > 0 )
			{
				// Example: a backup given "/revision:2" and "/backupfile:x" yields "/revision,
				// /backupfile" in the warning.
				string sWarnParams = warnList.Count > 1 ? String.Join( ", ", warnList.ToArray() ) : warnList[0];
				Error = AgentTexts.ExcessParameterWarning_Format( sWarnParams, strOpType );
			}
		}
		#endregion
	}
}
