using System;
using System.IO;

namespace TalreRix.RepositoryBLL
{
	/// <summary>
	/// Where the product keeps its data, logs and backup files; the product's name and version come
	/// from TalreRix.SharedLocalBLL.AppInfo.
	/// </summary>
	public static class AppInfo
	{
		public static readonly string Name = TalreRix.SharedLocalBLL.AppInfo.Name;
		public static readonly string ShortName = TalreRix.SharedLocalBLL.AppInfo.NameForEnvironment;
		public static readonly string Version = TalreRix.SharedLocalBLL.AppInfo.Version;
		/// <summary>
		/// Extension of the backup files, without the dot.
		/// </summary>
		public const string Extension = "talrerix";
		public static readonly string AppDataLocal;
		public static readonly string AppLogFolder;

		static AppInfo()
		{
			AppDataLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ShortName);
			AppLogFolder = Path.Combine(AppDataLocal, "Logs");
			Directory.CreateDirectory(AppLogFolder);
		}
	}
}
