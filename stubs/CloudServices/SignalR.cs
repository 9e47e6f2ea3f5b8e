// Stand-in for the vendor's SignalR notification hub: the long-polling transport of the SignalR
// protocol (negotiate, connect, start, poll, send, abort) for the hub's two methods, announcing
// NewBackupWasUploaded(databaseId) to the connections subscribed to the database.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServices
{
	public class SignalR
	{
		public const string HubName = "NotificationHub";
		private static readonly TimeSpan PollTime = TimeSpan.FromSeconds(10);

		private class Connection
		{
			public readonly HashSet<int> Databases = new HashSet<int>();
			public readonly Queue<int> Uploaded = new Queue<int>();
			public int MessageId;
		}

		private readonly Dictionary<string, Connection> _Connections = new Dictionary<string, Connection>();

		/// <summary>
		/// A revision of the database was committed: its subscribers hear of it at their next poll.
		/// </summary>
		public void Announce(int databaseId)
		{
			lock (_Connections)
			{
				foreach (Connection connection in _Connections.Values.Where(c => c.Databases.Contains(databaseId)))
					connection.Uploaded.Enqueue(databaseId);
				Monitor.PulseAll(_Connections);
			}
		}

		/// <summary>
		/// The JSON answer to a request under /signalr, or null for a transport it does not serve.
		/// </summary>
		public string Handle(string command, NameValueCollection query, NameValueCollection form)
		{
			string token = query["connectionToken"];
			if (command != "negotiate" && query["transport"] != "longPolling")
				return null;
			switch (command)
			{
				case "negotiate":
					string id = Guid.NewGuid().ToString();
					lock (_Connections)
						_Connections[id] = new Connection();
					return JsonConvert.SerializeObject(new
					{
						Url = "/signalr", ConnectionToken = id, ConnectionId = id, KeepAliveTimeout = (double?)null, DisconnectTimeout = 30.0, ConnectionTimeout = 110.0,
						TryWebSockets = false, ProtocolVersion = "1.5", TransportConnectTimeout = 5.0, LongPollDelay = 0.0
					});
				case "connect":
					return Messages(token, TimeSpan.Zero, 1);
				case "start":
					return "{\"Response\":\"started\"}";
				case "poll":
				case "reconnect":
					return Messages(token, PollTime, null);
				case "send":
					return Send(token, JObject.Parse(form["data"]));
				case "abort":
					lock (_Connections)
						_Connections.Remove(token ?? String.Empty);
					return String.Empty;
				default:
					return null;
			}
		}

		private string Messages(string token, TimeSpan wait, int? initialized)
		{
			var messages = new List<object>();
			int messageId;
			lock (_Connections)
			{
				Connection connection;
				if (token == null || !_Connections.TryGetValue(token, out connection))
					return null;
				DateTime until = DateTime.UtcNow + wait;
				while (connection.Uploaded.Count == 0 && DateTime.UtcNow < until)
					Monitor.Wait(_Connections, until - DateTime.UtcNow);
				while (connection.Uploaded.Count > 0)
					messages.Add(new { H = HubName, M = "NewBackupWasUploaded", A = new object[] { connection.Uploaded.Dequeue() } });
				messageId = ++connection.MessageId;
			}
			if (initialized.HasValue)
				return JsonConvert.SerializeObject(new { C = "d-" + messageId, S = initialized.Value, M = messages });
			return JsonConvert.SerializeObject(new { C = "d-" + messageId, M = messages });
		}

		/// <summary>
		/// A hub invocation: {"I":id,"H":hub,"M":method,"A":[[databaseIds]]}.
		/// </summary>
		private string Send(string token, JObject call)
		{
			lock (_Connections)
			{
				Connection connection;
				if (token == null || !_Connections.TryGetValue(token, out connection))
					return null;
				int[] databases = call["A"][0].ToObject<int[]>();
				if ((string)call["M"] == "SubscribeForNewBackupNotifications")
					connection.Databases.UnionWith(databases);
				else if ((string)call["M"] == "UnsubscribeFromBackupNotifications")
					connection.Databases.ExceptWith(databases);
				else
					return JsonConvert.SerializeObject(new { I = (string)call["I"], E = "Unknown hub method " + call["M"] });
			}
			return JsonConvert.SerializeObject(new { I = (string)call["I"] });
		}
	}
}
