/*
 * Serializable service result carrying a single EGuiState value.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class ServiceQueryEGuiStateResult : ServiceQueryResult
	{
		public EGuiState Value;
	}
}
