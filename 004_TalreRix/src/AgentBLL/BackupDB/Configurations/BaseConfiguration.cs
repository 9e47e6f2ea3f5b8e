/*
 * Turns an agent command line into a configuration object. CreateInstance reads the first argument
 * to pick the operation and hands the whole array to the matching subclass factory. The shared
 * constructor records that operation and checks the storage file in the second argument. Each
 * subclass then calls ParseParameters, whose virtual ParseParameter handles its own switches and
 * passes any unknown ones here. Flags set while parsing are only read once the subclass
 * constructor has finished. A switch that no level recognises raises KnownException.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Texts;

namespace TalreRix.AgentBLL.BackupDB.Configurations
{
	/// <summary>
	/// Holds the options common to every agent operation; subclasses add their own switches and
	/// replace CommandIntroduction.
	/// </summary>
	[Serializable]
	public abstract class BaseConfiguration
	{
		public int Revision { get; private set; }
		public OperationType OperationType { get; set; }
		public string StorageFile { get; private set; }
		public DateTime StartOperation;
		public DateTime FinishOperation;
		public bool NeedLogging { get; private set; }
		public string PassPhrase { get; private set; }
		public bool Sync { get; private set; }
		public bool OnClient { get; private set; }

		#region virtual calculated props
		/// <summary>
		/// Returns an empty string for every operation, so a subclass that does not override this
		/// has no introduction text.
		/// </summary>
		public virtual string CommandIntroduction
		{
			get
			{
				switch( OperationType )
				{
				case OperationType.Unknown:
					break;
				}
				return string.Empty;
			}
		}
		#endregion

		public string Error { get; protected set; }

		/// <summary>
		/// Runs before the subclass constructor body, so OperationType and StorageFile are already
		/// set when the subclass parses its switches.
		/// </summary>
		protected BaseConfiguration( params string[] args )
		{
			// DetectCommandType runs here a second time, after CreateInstance, so the base class
			// sets the type itself even when a subclass is constructed directly.
			OperationType = DetectCommandType( args[0] );
			NeedLogging = true;

			// The setup command carries no storage file, so the path check is skipped and args may
			// hold a single element.
			if( OperationType == OperationType.SetupOption ) { return; }

			if( args.Length < 2 )
			{
				throw new KnownException( AgentTexts.NotEnoughCommands_Format( args[0] ) );
			}

			// args[1] is always the storage file; ParseParameters skips that index for the same
			// reason.
			ValidateStoragePath( args[1] );
		}

		/// <summary>
		/// Factory entry point: an empty array or an unrecognised first word raises KnownException
		/// before any object is built.
		/// </summary>
		public static BaseConfiguration CreateInstance( params string[] args )
		{
			if( args.Length == 0 )
			{
				throw new KnownException( AgentTexts.NoArgsInCommandLine );
			}

			BaseConfiguration result;
			OperationType type = DetectCommandType( args[0] );
			switch( type )
			{
			case OperationType.Backup:
			case OperationType.Restore:
				result = ConfigurationForServer.Create( args );
				break;
			case OperationType.TestStorage:
				result = ConfigurationForTesting.Create( args );
				break;
			case OperationType.ViewStatistics:
				result = ConfigurationForView.Create( args );
				break;
			case OperationType.SetupOption:
				result = ConfigurationForSetupOption.Create( args );
				break;
			default:
				throw new KnownException( AgentTexts.IncorrectFirstArgument );
			}
			return result;
		}

		#region private utils
		/// <summary>
		/// For a backup the file may not exist yet, so the path is taken as given; every other
		/// operation reads the file and needs it to exist.
		/// </summary>
		private void ValidateStoragePath( string path )
		{
			string dir = Path.GetDirectoryName( path );
			if( OperationType == OperationType.Backup )
			{
				StorageFile = path;
			}
			else
			{
				if( !File.Exists( path ) )
				{
					throw new KnownException( AgentTexts.IncorrectStoragePath_Format( path ) );
				}
				StorageFile = path;
			}
		}

		// для переопределения и сообщения о том, что не передан какой либо обязательный параметр
		protected virtual void ValidateRequiredParameters() { }

		// для переопределения и парсинга дополнительных параметров
		protected virtual void ParseParameter( string arg )
		{
			// The lowered copy is only used to match switch names; values are cut from the
			// original arg, so a key like "/encryptionkey:AbC" keeps "AbC".
			string parameter = arg.ToLower();

			// The ten characters of "/revision:" are cut off, so "/revision:3" gives 3;
			// Convert.ToInt32 throws FormatException for a non-numeric value.
			if( parameter.StartsWith( "/revision:" ) )
			{
				// номер ревизии, бекапа для востановления или же минимальный бекап достаточный для востановления
				// последовательности бекапов, банально это кол-во strip-ов
				Revision = Convert.ToInt32( arg.Substring( 10 ) );
				return;
			}

			if( string.Compare( arg, "/log", true ) == 0 ) { NeedLogging = true; return; }

			if( parameter.StartsWith( "/encryptionkey:" ) ) { PassPhrase = arg.Substring( 15 ); return; }

			if( string.Compare( arg, "/sync", true ) == 0 ) { Sync = true; return; }

			if( string.Compare( arg, "/onclient", true ) == 0 ) { OnClient = true; return; }

			// Reaching this line means no subclass and no base switch matched, so the unknown
			// argument stops construction.
			throw new KnownException( AgentTexts.UnknownParameter_Format( arg ) );
		}

		/// <summary>
		/// Определение запрошенной операции - разбор случая вызова агента из командной строки
		/// </summary>
		/// <param name="arg">параметр командной строки - режим запуска агента</param>
		/// <returns>режим работы агента</returns>
		private static OperationType DetectCommandType( string arg )
		{
			// Prefix checks for "view:" and "setup:" accept a trailing value, while "test",
			// "restore" and "backup" must match the whole argument, ignoring case.
			if( arg.StartsWith( "view:", StringComparison.InvariantCultureIgnoreCase ) )
			{
				return OperationType.ViewStatistics;
			}
			if( string.Compare( arg, "test", true ) == 0 )
			{
				return OperationType.TestStorage;
			}
			if( string.Compare( arg, "restore", true ) == 0 )
			{
				return OperationType.Restore;
			}
			if( string.Compare( arg, "backup", true ) == 0 )
			{
				return OperationType.Backup;
			}
			if( arg.StartsWith( "setup:", StringComparison.InvariantCultureIgnoreCase ) )
			{
				return OperationType.SetupOption;
			}
			return OperationType.Unknown;
		}

		/// <summary>
		/// Index 0 is still passed on, so every subclass must accept its own command word or the
		/// base throws UnknownParameter.
		/// </summary>
		protected void ParseParameters( string[] args )
		{
			for( int i = 0; i < args.Length; i++ )
			{
				if( i != 1 )
				{
					ParseParameter( args[i] );
				}
			}
		}
		#endregion
	}
}
