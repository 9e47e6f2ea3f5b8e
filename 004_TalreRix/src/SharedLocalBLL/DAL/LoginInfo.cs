/*
 * Serializable saved login. Json.NET writes its fields under the single-letter keys l, s and p,
 * and ToString shows only the login.
 */
using System;
using Newtonsoft.Json;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class LoginInfo
	{
		[JsonProperty(PropertyName = "l")]
		public string Login;
		[JsonProperty(PropertyName = "s")]
		public bool SavePassword;
		[JsonProperty(PropertyName = "p")]
		public string Password;

		public override string ToString()
		{
			return Login;
		}
	}
}
