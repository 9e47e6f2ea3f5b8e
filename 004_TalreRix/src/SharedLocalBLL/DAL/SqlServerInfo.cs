/*
 * Serializable SQL Server entry with a name, an authentication mode, credentials, a status and an
 * optional login history. GetConnectionSettings chooses between the registration credentials and
 * the first remembered login to build ConnectionSettings, and FindLogin searches that history.
 */
using System;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class SqlServerInfo
	{
		/// <summary>
		/// Worked out from Name by InstanceNameWorker on every read; it has no setter.
		/// </summary>
		public string InstanceName
		{
			get
			{
				return InstanceNameWorker.GetIstanceFromFullName(Name);
			}
		}

		public int Id;
		public string Name;

		/// <summary>
		/// windows authentication
		/// </summary>	
		public bool WinAuth;
		public string Login;
		public string Password;
		public string DisplayName;
		/// <summary>
		/// New entries start out Enabled.
		/// </summary>
		public CommonStatus Status = CommonStatus.Enabled;

		public ServerLoginInfo ServerLoginsInfo;

		public SqlServerInfo()
		{
		}

		//copy constructor
		public SqlServerInfo(SqlServerInfo info)
		{
			// Shallow copy: ServerLoginsInfo is shared with the source, so changes to its login
			// list show in both.
			Id = info.Id;
			Name = info.Name;
			WinAuth = info.WinAuth;
			Login = info.Login;
			Password = info.Password;
			DisplayName = info.DisplayName;
			Status = info.Status;
			ServerLoginsInfo = info.ServerLoginsInfo;
		}

		/// <summary>
		/// создание строки соединения
		/// </summary>
		public string GetConnectionString()
		{
			return ConnectionStringBuilder.GetConnectionString(this);
		}

		/// <summary>
		/// Returns the index of the first login that matches ignoring case. Returns -1 when none
		/// matches or there is no history.
		/// </summary>
		public int FindLogin(string login)
		{
			if (ServerLoginsInfo !=null && ServerLoginsInfo.LastLogins != null)
			{
				for (int i = 0; i < ServerLoginsInfo.LastLogins.Length; i++)
				{
					if (String.Compare(ServerLoginsInfo.LastLogins[i].Login, login, true) == 0)
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// With useRegistrationLogin false and a history present, OwnAuth comes from the history,
		/// and the login and password from entry 0, not LastLoginIndex. This entry's own Login and
		/// Password fill in when that list is null or empty. Otherwise WinAuth, Login and Password
		/// are used. Database is always empty.
		/// </summary>
		public ConnectionSettings GetConnectionSettings(bool useRegistrationLogin)
		{
			bool useLastLoginFromList = !useRegistrationLogin && ServerLoginsInfo != null;
			return new ConnectionSettings
			{
				Instance = Name,
				Database = string.Empty,
				OwnAuth = useLastLoginFromList ? ServerLoginsInfo.OwnAuth : WinAuth,
				Login = (useLastLoginFromList && ServerLoginsInfo.LastLogins != null && ServerLoginsInfo.LastLogins.Length > 0) ? ServerLoginsInfo.LastLogins[0].Login : Login,
				Password = (useLastLoginFromList && ServerLoginsInfo.LastLogins != null && ServerLoginsInfo.LastLogins.Length > 0) ? ServerLoginsInfo.LastLogins[0].Password : Password
			};
		}
	}

}
