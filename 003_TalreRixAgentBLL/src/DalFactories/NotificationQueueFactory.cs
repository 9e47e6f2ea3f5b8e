/*
 * Keeps a queue of notifications to retry in the NotificationsQueue table. Insert stores a message
 * as WaitingForSend with ATTEMPT_COUNT attempts and writes the generated Id back to the message.
 * SelectMissedNotifications returns up to 1000 waiting messages that still have attempts left.
 * SetAttemptCount and MarkAsSent each update one row by Id. DateCreated is stored in UTC and
 * converted back to local time on read, and each public method runs in its own transaction.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.AgentBLL.Notifications;


namespace TalreRix.AgentBLL.DalFactories
{
	/// <summary>
	/// An in-memory queue entry. DateCreated starts as the local time at construction, and Insert
	/// converts it to UTC before storing it.
	/// </summary>
	public class MissedNotification
	{
		public int Id;
		public int? ErrorId;
		public NotificationMessageType Type;
		public int AttemptCount;
		public string ToEmail;
		public DateTime DateCreated;

		public MissedNotification()
		{
			DateCreated = DateTime.Now;
		}
	}

	public class NotificationQueueFactory : BaseDbFactory
	{
		/// <summary>
		/// Every inserted message starts with 5 remaining attempts. SelectMissedNotifications skips
		/// rows whose AttemptCount has reached 0.
		/// </summary>
		public const int ATTEMPT_COUNT = 5;

		public NotificationQueueFactory(SyncCeEngine connection)
			: base(connection)
		{
		}

		public void Insert(MissedNotification message)
		{
			object oErrorId;
			// ErrorId is stored only for BackupReportFail messages that carry a value; every other
			// case is stored as DBNull. For example, a different message type with ErrorId 12 is
			// stored with a null ErrorId.
			if (!message.ErrorId.HasValue || message.Type != NotificationMessageType.BackupReportFail)
			{
				oErrorId = DBNull.Value;
			}
			else
			{
				oErrorId = message.ErrorId.Value;
			}

			string safeSql = @"
INSERT INTO [NotificationsQueue]
           ([Status]
           ,[DateCreated]
           ,[MessageType]
           ,[ErrorId]
           ,[AttemptCount]
           ,[ToEmail])
     VALUES
           (@Status
           ,@DateCreated
           ,@MessageType
           ,@ErrorId
           ,@AttemptCount
           ,@ToEmail)
";
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = CreateCommand(transaction, safeSql))
				{
					AddParameterWithValue(cmd, "@Status", (int)NotificationStatus.WaitingForSend);
					// Stored in UTC, and ReadMessage converts it back to local time.
					AddParameterWithValue(cmd, "@DateCreated", message.DateCreated.ToUniversalTime());
					AddParameterWithValue(cmd, "@MessageType", message.Type);
					AddParameterWithValue(cmd, "@ErrorId", oErrorId);
					AddParameterWithValue(cmd, "@AttemptCount", ATTEMPT_COUNT);
					AddParameterWithValue(cmd, "@ToEmail", message.ToEmail);

					TryExecuteNonQuery(cmd);

					// The same command is reused after the insert to read the generated identity
					// into message.Id.
					cmd.CommandText = "SELECT @@IDENTITY";
					message.Id = Convert.ToInt32(TryExecuteScalar(cmd));
				}
			});
		}

		public List<MissedNotification> SelectMissedNotifications()
		{
			// Only rows that are still waiting and have attempts left are selected, capped at 1000
			// per call.
			string sSql = string.Format(@"
SELECT TOP 1000
       n.[Id]
      ,n.[Status]
      ,n.[DateCreated]
      ,n.[MessageType]
      ,n.[ErrorId]
      ,n.[AttemptCount]
      ,n.[ToEmail]
FROM [NotificationsQueue] n
WHERE n.Status = {0} AND n.AttemptCount > 0
", (int)NotificationStatus.WaitingForSend);

			List<MissedNotification> messages = new List<MissedNotification>();

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = CreateCommand(transaction, sSql))
				using (IDataReader reader = TryExecuteReader(cmd))
				{
					while (reader.Read())
					{
						MissedNotification oNotification = ReadMessage(reader);
						messages.Add(oNotification);
					}
				}
			});

			return messages;
		}

		private MissedNotification ReadMessage(IDataReader reader)
		{
			DateTime dateCreated = Convert.ToDateTime(reader["DateCreated"]);
			// Reverses the UTC conversion done in Insert, so callers see local times.
			dateCreated = dateCreated.ToLocalTime();

			MissedNotification oNotification = new MissedNotification
			{
				AttemptCount = Convert.ToInt32(reader["AttemptCount"]),
				Id = Convert.ToInt32(reader["Id"]),
				ErrorId = ReadNullableInt32(reader["ErrorId"]),
				ToEmail = Convert.ToString(reader["ToEmail"]),
				Type = (NotificationMessageType)Convert.ToInt32(reader["MessageType"]),
				DateCreated = dateCreated
			};
			return oNotification;
		}

		/// <summary>
		/// Sets an absolute value instead of decrementing, so the caller computes the new count.
		/// Setting 0 keeps the status as WaitingForSend but drops the row from
		/// SelectMissedNotifications.
		/// </summary>
		public void SetAttemptCount(int messageId, int attemptCount)
		{
			string sSql = string.Format(@"
UPDATE [NotificationsQueue]
SET AttemptCount = {0}
WHERE Id = {1}
", attemptCount, messageId);

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				TryExecuteNonQuery(transaction, sSql);
			});
		}

		/// <summary>
		/// A row marked Sent no longer matches the WaitingForSend filter, so it is never selected
		/// again.
		/// </summary>
		public void MarkAsSent(int messageId)
		{
			string sSql = string.Format(@"
UPDATE [NotificationsQueue]
SET Status = {0}
WHERE Id = {1}
", (int)NotificationStatus.Sent, messageId);

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				TryExecuteNonQuery(transaction, sSql);
			});
		}

		protected override string TableName
		{
			get
			{
				return "NotificationsQueue";
			}
		}
	}
}
