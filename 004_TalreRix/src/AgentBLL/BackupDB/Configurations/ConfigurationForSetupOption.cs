/*
 * Builds the configuration for the "setup:" command, which changes a single agent setting. The
 * base constructor stops early for this command, so no storage file is read or checked. All
 * arguments, including the first, then go through ParseParameter. The "setup:" argument sets
 * Option and Value, and anything else goes to the base switches. Passing "/onclient" only leaves a
 * warning in Error.
 */
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Texts;
using System;

namespace TalreRix.AgentBLL.BackupDB.Configurations
{
	[Serializable]
	public class ConfigurationForSetupOption : BaseConfiguration
	{
		public OptionForSetup Option { get; private set; }
		public string Value { get; private set; }

		public override string CommandIntroduction
		{
			get
			{
				switch( Option )
				{
					case OptionForSetup.Login: return "Set login";
					case OptionForSetup.Password: return "Set password";
					case OptionForSetup.AuthUrl: return "Set Authentication service URL";
					// Any Option value not handled above throws, so a new OptionForSetup member
					// needs its own case here.
					default: throw new NotImplementedException( ((int)Option).ToString() );
				}
			}
		}

		public static BaseConfiguration Create( params string[] args )
		{
			return new ConfigurationForSetupOption( args );
		}

		protected ConfigurationForSetupOption( params string[] args )
			: base( args )
		{
			OperationType = OperationType.SetupOption;

			// ReSharper disable ForCanBeConvertedToForeach
			for( int i = 0; i < args.Length; i++ )
			// ReSharper enable ForCanBeConvertedToForeach
			{
				// Index 0 is parsed as well, because it is the "setup:..." argument that carries
				// the option and its value.
				ParseParameter( args[i] );
			}

			ValidateRequiredParameters();
		}

		protected override void ParseParameter( string arg )
		{
			var parameter = arg.ToLower();
			if( parameter.StartsWith( "setup:" ) )
			{
				// Cut from the original arg, so the value keeps its case even though the option
				// name was matched case-insensitively.
				string option = arg.Substring( 6 );
				if( option.StartsWith( "login:", StringComparison.InvariantCultureIgnoreCase ) )
				{
					Option = OptionForSetup.Login;
				}
				else if( option.StartsWith( "password:", StringComparison.InvariantCultureIgnoreCase ) )
				{
					Option = OptionForSetup.Password;
				}
				else if( option.StartsWith( "url:", StringComparison.InvariantCultureIgnoreCase ) )
				{
					Option = OptionForSetup.AuthUrl;
				}
				else
				{
					throw new KnownException( AgentTexts.UnknownParameter_Format( parameter ) );
				}

				Value = option.Substring( option.IndexOf( ':' ) + 1 );
			}
			else
			{
				base.ParseParameter( arg );
			}
		}
		/// <summary>
		/// A conflicting "/onclient" stores a message in Error and does not throw, so construction
		/// still succeeds.
		/// </summary>
		protected override void ValidateRequiredParameters()
		{
			if( OnClient )
			{
				Error = "параметр /onclient не совместим с командой setup.[msg]";
			}
			base.ValidateRequiredParameters();
		}
	}
}
