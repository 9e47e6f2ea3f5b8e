using System;
using TalreRix.SharedLocalBLL;

namespace TalreRix.AgentBLL.BackupDB.Configurations
{
	/// <summary>
	/// "test &lt;storage file&gt; [/revision:N]": checks the integrity of a storage file, or of
	/// one revision of it.
	/// </summary>
	[Serializable]
	public class ConfigurationForTesting : BaseConfiguration
	{
		public static BaseConfiguration Create( params string[] args )
		{
			return new ConfigurationForTesting( args );
		}

		protected ConfigurationForTesting( params string[] args )
			: base( args )
		{
			OperationType = OperationType.TestStorage;
			ParseParameters( args );
			ValidateRequiredParameters();
		}
	}
}
