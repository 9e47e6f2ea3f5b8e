/*
 * Serializable SQL Server connection target: an instance, a database, and either integrated or
 * login-and-password authentication. AreEquals compares two settings, ignoring case.
 * GetSqlConnectionString turns them into an ADO.NET connection string through
 * SqlConnectionStringBuilder.
 */
using System;
using System.Data.SqlClient;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class ConnectionSettings
	{
		public string Instance;
		public string Database;
		public bool OwnAuth;
		public string Login;
		public string Password;

		/// <summary>
		/// Copies every field; value must not be null.
		/// </summary>
		public ConnectionSettings(ConnectionSettings value)
		{
			Instance = value.Instance;
			Database = value.Database;
			OwnAuth = value.OwnAuth;
			Login = value.Login;
			Password = value.Password;
		}

		/// <summary>
		/// New settings default to integrated authentication.
		/// </summary>
		public ConnectionSettings()
		{
			OwnAuth = true;
		}

		public static bool AreEquals(ConnectionSettings settings1, ConnectionSettings settings2)
		{
			if (ReferenceEquals(settings1, settings2))
				return true;

			if (settings1 == null || settings2 == null)
				return false;

			// String.Compare with ignoreCase treats null as equal only to another null.
			if (String.Compare(settings2.Instance, settings1.Instance, true) != 0)
				return false;
			if (String.Compare(settings2.Database, settings1.Database, true) != 0)
				return false;
			if (settings2.OwnAuth != settings1.OwnAuth)
				return false;
			// Login and password matter only under SQL authentication, so two integrated settings
			// with different stored credentials count as equal. The password is also compared
			// ignoring case.
			if (!settings1.OwnAuth)
			{
				if (String.Compare(settings2.Login, settings1.Login, true) != 0)
					return false;
				if (String.Compare(settings2.Password, settings1.Password, true) != 0)
					return false;
			}

			return true;
		}


		public string GetSqlConnectionString()
		{
			return GetSqlConnectionString(Database);
		}

		/// <summary>
		/// Pooling is off, so every connection opens anew. With OwnAuth, the user id and password
		/// are empty and IntegratedSecurity is true; otherwise Login and Password go into the
		/// string.
		/// </summary>
		public string GetSqlConnectionString(string database)
		{
			var builder = new SqlConnectionStringBuilder
			{
				Pooling = false,
				DataSource = Instance,
				InitialCatalog = database,
				UserID = (OwnAuth) ? string.Empty : Login,
				Password = (OwnAuth) ? string.Empty : Password,
				IntegratedSecurity = OwnAuth
			};
			return builder.ConnectionString;
		}
	}
}
