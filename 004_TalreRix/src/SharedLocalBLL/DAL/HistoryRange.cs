using System;


namespace TalreRix.SharedLocalBLL.DAL
{
	/// <summary>
	/// запрос определенного типа истории по имени ревизии и типу запрошенной истории
	/// </summary>
	[Serializable]
	public class HistoryRange
	{
		/// <summary>
		/// The type of history requested and the local date it refers to.
		/// </summary>
		public HistoryRange()
		{
		}

		public HistoryRangeType Type;
		public DateTime LocalDate;
	}
}
