using System;
using TalreRix.SharedLocalBLL;

namespace TalreRix.AgentBLL.BackupDB.Configurations
{
	/// <summary>
	/// "view:&lt;what&gt; &lt;storage file&gt;": shows what a storage file holds.
	/// </summary>
	[Serializable]
	public class ConfigurationForView : BaseConfiguration
	{
		public static BaseConfiguration Create( params string[] args )
		{
			return new ConfigurationForView( args );
		}

		protected ConfigurationForView( params string[] args )
			: base( args )
		{
			OperationType = OperationType.ViewStatistics;
			ParseParameters( args );
			ValidateRequiredParameters();
		}
	}
}
