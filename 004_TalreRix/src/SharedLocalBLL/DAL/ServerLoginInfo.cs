/*
 * Serializable login history for one server: an authentication mode, recent logins and an index.
 * It is kept as encrypted JSON, either in the SqlConnectionSettings registry key under the server
 * name or as a returned string held to 4000 characters while logins remain.
 */
using System;
using System.Collections.Generic;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class ServerLoginInfo
	{
		public bool OwnAuth;
		public LoginInfo[] LastLogins;
		public int LastLoginIndex;

		public static ServerLoginInfo createServerLoginInfo()
		{
			return new ServerLoginInfo
			{
				OwnAuth = true,
				LastLogins = null,
				LastLoginIndex = 0
			};
		}

		/// <summary>
		/// An absent or empty value returns null; otherwise the value is decrypted and then
		/// deserialized from JSON.
		/// </summary>
		public static ServerLoginInfo GetFromRegistry(string sqlServerName)
		{
			using (RegistryKey key = RegistryWorker.Instance.GetRegistryKeyForUser("SqlConnectionSettings"))
			{
				var value = RegistryWorker.Instance.GetStringValue(key, sqlServerName, String.Empty);

				if (!string.IsNullOrEmpty(value))
				{
					return JsonConvert.DeserializeObject<ServerLoginInfo>(StringEncrypter.DecryptValue(value));
				}
			}
			return null;
		}

		/// <summary>
		/// Overwrites this server's value with the encrypted JSON of the whole object, including
		/// every stored password.
		/// </summary>
		public void SaveToRegistry(string sqlServerName)
		{
			using (RegistryKey key = RegistryWorker.Instance.GetRegistryKeyForUser("SqlConnectionSettings"))
			{
				var data = StringEncrypter.EncryptValue(JsonConvert.SerializeObject(this, Formatting.None));
				RegistryWorker.Instance.SetValue(key, sqlServerName, data);
			}
		}

        public string GetLoginsEncryptedString()
        {
			var data = JsonConvert.SerializeObject(this, Formatting.None);
        	data = StringEncrypter.EncryptValue(data);
			// While the encrypted text is over 4000 characters, the last login is dropped and the
			// object is serialized and encrypted again, which also shortens LastLogins on this
			// instance. Example: with five logins and oversize output, the fifth goes, then the
			// fourth, until the text fits. If the list empties first, the oversize text is
			// returned.
			while (data.Length > 4000 && LastLogins != null && LastLogins.Length > 0)
			{
				var newLogins = new List<LoginInfo>(LastLogins);
				newLogins.RemoveAt(LastLogins.Length - 1);
				LastLogins = newLogins.ToArray();
				data = JsonConvert.SerializeObject(this, Formatting.None);
				data = StringEncrypter.EncryptValue(data);	
			}

        	return data;
        }


	}

}
