namespace TalreRix.SharedLocalBLL.DAL
{
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Информация о базе программы
	/// </summary>
	public class DbReportInfo
	{   

		/// <summary>
		/// Имя базы
		/// </summary>
		public string DbName;

		/// <summary>
		/// Общее количество ревизий
		/// </summary>
		public int TotalRevCount;

		/// <summary>
		/// Количество ожидающих отправку ревизий
		/// </summary>
		public int NeedToUploadRevCount;

		/// <summary>
		/// Количество отправленных в хранилище ревизий
		/// </summary>
		public int UploadedRevCount;

		/// <summary>
		/// Общий размер данных ревизий
		/// </summary>
		public long TotalDataSize;

		/// <summary>
		/// Размер данных на диске
		/// </summary>
		public long TotalBackupSize;
	}
}
