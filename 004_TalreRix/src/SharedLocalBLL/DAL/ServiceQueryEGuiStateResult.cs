using System;
using TalreRix.RepositoryBLL.DAL;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class ServiceQueryEGuiStateResult : ServiceQueryResult
	{
		public EGuiState Value;
	}
}
