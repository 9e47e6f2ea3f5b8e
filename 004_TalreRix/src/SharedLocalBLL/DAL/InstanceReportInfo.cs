using System.Collections.Generic;


namespace TalreRix.SharedLocalBLL.DAL
{
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Информация о сервере
	/// </summary>
	public class InstanceReportInfo
	{
		/// <summary>
		/// Статус сервера
		/// </summary>
		public SummaryStatus Status;

		/// <summary>
		/// Информация о базах на сервере
		/// </summary>
		public readonly List<DbReportInfo> Databases = new List<DbReportInfo>();
	}
}
