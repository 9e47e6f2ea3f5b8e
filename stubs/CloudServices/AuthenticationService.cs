// Stand-in for the vendor's authentication service (AuthenticationService.asmx): activation,
// logins, the handshake that names the user management service, update checks, deactivation.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UmsForAgent;

namespace CloudServices
{
	public class AuthenticationService
	{
		private readonly Cloud _Cloud;

		public AuthenticationService(Cloud cloud)
		{
			_Cloud = cloud;
		}

		/// <summary>
		/// A new agent of the account; its id is what the agent keeps as its own.
		/// </summary>
		public GuidMethodResultString Activate(string login, string password)
		{
			lock (_Cloud.Lock)
			{
				Account account = _Cloud.FindAccount(login, password);
				if (account == null)
					return Cloud.Fail<GuidMethodResultString>("UmsLoginEmailOrPasswordDoNotMatch");
				var agent = new Agent { Id = Guid.NewGuid(), AccountId = account.Id, Salt = Guid.NewGuid().ToString("N") };
				_Cloud.Catalogue.Agents.Add(agent);
				_Cloud.Catalogue.Save();
				GuidMethodResultString result = Cloud.Ok<GuidMethodResultString>();
				result.ID = agent.Id;
				return result;
			}
		}

		public OperationResultStringOfString GetTokenForAgent(Guid agentId)
		{
			lock (_Cloud.Lock)
			{
				Agent agent = _Cloud.FindAgent(agentId);
				if (agent == null)
					return Cloud.Fail<OperationResultStringOfString>("UmsLoginIncorrectAgentId");
				OperationResultStringOfString result = Cloud.Ok<OperationResultStringOfString>();
				result.Data = agent.Salt;
				return result;
			}
		}

		/// <summary>
		/// The token is the current UTC ticks encrypted with a key made of the agent id and its
		/// salt (TripleDES, ECB, PKCS7, key = MD5 of MD5hex(AGENT ID) + salt).
		/// </summary>
		public LoginResultString LoginByKeyEx(Guid agentId, string version, string token, bool loadBalancingAllowed, AgentConnectionReason connectionReason)
		{
			lock (_Cloud.Lock)
			{
				Agent agent = _Cloud.FindAgent(agentId);
				if (agent == null)
					return Cloud.Fail<LoginResultString>("UmsLoginIncorrectAgentId");
				long ticks;
				if (!long.TryParse(Decrypt(token, Md5Hex(agentId.ToString().ToUpper()) + agent.Salt), NumberStyles.None, CultureInfo.InvariantCulture, out ticks)
					|| Math.Abs(DateTime.UtcNow.Ticks - ticks) > TimeSpan.FromHours(1).Ticks)
					return Cloud.Fail<LoginResultString>("LoginTokenIsNotCorrect");
				return LoginResult(_Cloud.Catalogue.AccountOf(agent), agent.Id);
			}
		}

		public LoginResultString LoginWithoutAgent(string version, string login, string password)
		{
			return Login(Guid.Empty, version, login, password);
		}

		public LoginResultString Login(Guid agentId, string version, string login, string password)
		{
			lock (_Cloud.Lock)
			{
				Account account = _Cloud.FindAccount(login, password);
				if (account == null)
					return Cloud.Fail<LoginResultString>("UmsLoginEmailOrPasswordDoNotMatch");
				Agent agent = _Cloud.FindAgent(agentId);
				if (agentId != Guid.Empty && (agent == null || agent.AccountId != account.Id))
					return Cloud.Fail<LoginResultString>("NotAuthorized");
				return LoginResult(account, agentId);
			}
		}

		private LoginResultString LoginResult(Account account, Guid agentId)
		{
			LoginResultString result = Cloud.Ok<LoginResultString>();
			result.Token = _Cloud.OpenSession(account, agentId);
			result.ClientId = account.Id;
			result.AccountInfoTimeStamp = account.TimeStamp;
			return result;
		}

		public HandshakeResponseString AgentHandshake(string agentVersion, ServerInfo serverInfo)
		{
			lock (_Cloud.Lock)
			{
				Session session = _Cloud.Session;
				if (session == null)
					return Cloud.Fail<HandshakeResponseString>("InvalidSessionKey");
				Agent agent = _Cloud.FindAgent(session.AgentId);
				if (agent != null && serverInfo != null)
				{
					agent.ServerName = serverInfo.ServerName;
					_Cloud.Catalogue.Save();
				}
				HandshakeResponseString result = Cloud.Ok<HandshakeResponseString>();
				result.UserManagementServiceUrl = _Cloud.BaseUrl + "/UserManagementService.asmx";
				result.DbgInfoParams = String.Empty;
				return result;
			}
		}

		public CheckUpdateResponseString CheckUpdates(Guid agentId, int productId, string agentVersion)
		{
			CheckUpdateResponseString result = Cloud.Ok<CheckUpdateResponseString>();
			result.NeedRetrieveDetails = IsNewer(agentVersion);
			result.VersionInfo = new NewVersionInfo
			{
				NewAgentVersion = result.NeedRetrieveDetails ? _Cloud.NewVersion : agentVersion,
				NewAgentVersionURL = result.NeedRetrieveDetails ? _Cloud.NewVersionUrl : null,
				NewAgentVersionBuildDate = DateTime.UtcNow.Date,
				YourAgentVersionBuildDate = DateTime.UtcNow.Date,
				CanUploadRevisions = true
			};
			return result;
		}

		public CheckUpdateResponseString CheckUpdates2(Guid agentId, int productId, CheckUpdatesAgentInfo agentInfo)
		{
			return CheckUpdates(agentId, productId, agentInfo.Version);
		}

		public bool IsNewer(string version)
		{
			return _Cloud.NewVersion != null && new Version(_Cloud.NewVersion) > new Version(version);
		}

		public OperationResultString Deactivate()
		{
			lock (_Cloud.Lock)
			{
				Session session = _Cloud.Session;
				Agent agent = session != null ? _Cloud.FindAgent(session.AgentId) : null;
				if (agent == null)
					return Cloud.Fail<OperationResultString>("InvalidSessionKey");
				agent.Deleted = true;
				_Cloud.Catalogue.Save();
				return Cloud.Ok<OperationResultString>();
			}
		}

		private static string Md5Hex(string text)
		{
			using (MD5 md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
		}

		private static string Decrypt(string token, string key)
		{
			try
			{
				using (MD5 md5 = MD5.Create())
				using (var tdes = new TripleDESCryptoServiceProvider { Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key)), Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
				{
					byte[] data = Convert.FromBase64String(token);
					return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
				}
			}
			catch (FormatException)
			{
				return String.Empty;
			}
			catch (CryptographicException)
			{
				return String.Empty;
			}
		}
	}
}
