// Stand-in for the vendor's services: what the services share (the catalogue, the sessions, the
// blob storage and what the command line tells).
using System;
using System.Collections.Generic;
using System.Linq;
using UmsForAgent;

namespace CloudServices
{
	public class Session
	{
		public int AccountId;
		public Guid AgentId;
	}

	public class Cloud
	{
		public readonly object Lock = new object();
		public readonly Catalogue Catalogue;
		public readonly Dictionary<Guid, Session> Sessions = new Dictionary<Guid, Session>();
		public readonly string BaseUrl;
		public readonly string DataFolder;
		public readonly Blobs Blobs;
		/// <summary>
		/// The version offered to agents older than it, with its download URL; null offers none.
		/// </summary>
		public string NewVersion;
		public string NewVersionUrl;

		public Cloud(string baseUrl, string dataFolder, Blobs blobs)
		{
			BaseUrl = baseUrl;
			DataFolder = dataFolder;
			Blobs = blobs;
			Catalogue = Catalogue.Load(System.IO.Path.Combine(dataFolder, "catalogue.xml"));
		}

		public static T Ok<T>() where T : OperationResultString, new()
		{
			return new T { Type = "Success", FailReason = "None" };
		}

		public static T Fail<T>(string failReason) where T : OperationResultString, new()
		{
			return new T { Type = "Fail", FailReason = failReason };
		}

		/// <summary>
		/// The session of the current request's AuthHeader, or null.
		/// </summary>
		public Session Session
		{
			get
			{
				Session session;
				return Sessions.TryGetValue(Soap.SessionKey, out session) ? session : null;
			}
		}

		public Guid OpenSession(Account account, Guid agentId)
		{
			Guid key = Guid.NewGuid();
			Sessions[key] = new Session { AccountId = account.Id, AgentId = agentId };
			return key;
		}

		public Account FindAccount(string email, string password)
		{
			return Catalogue.Accounts.FirstOrDefault(a => String.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase) && a.Password == password);
		}

		public Agent FindAgent(Guid agentId)
		{
			return Catalogue.Agents.FirstOrDefault(a => a.Id == agentId && !a.Deleted);
		}

		public Account AccountOfSession()
		{
			return Catalogue.Accounts.Single(a => a.Id == Session.AccountId);
		}

		/// <summary>
		/// The account's plan: the paid one a test set, else the free plan, which has no quotas.
		/// </summary>
		public PlanForAgentString PlanOf(Account account)
		{
			if (account.PaidPlan != null)
				return account.PaidPlan;
			return new PlanForAgentString { PlanId = 1, PlanName = "Free", PaymentType = "Free", Quotas = new List<QuotaValuesInfoLiteString>() };
		}

		/// <summary>
		/// The size of a quota of the account's plan; 0 where the plan has none.
		/// </summary>
		public long Quota(Account account, string quotaCode)
		{
			QuotaValuesInfoLiteString quota = PlanOf(account).Quotas.FirstOrDefault(q => q.QuotaCode == quotaCode);
			return quota != null ? quota.QuotaSize : 0;
		}
	}
}
