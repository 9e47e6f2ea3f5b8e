/*
 * Stores agent events and per-day error statistics in a SQL Server Compact database and tells
 * subscribers about new warnings and errors. RegisterEvent deduplicates events per revision by a
 * CRC32 of the message, or of the event id's hash text when the message is empty. It inserts a new
 * row, or refreshes the date of the matching one. For warnings and errors it also stores the error
 * text once in Errors and bumps a per-day counter in Error2Days. When that counter starts afresh,
 * NewErrorOccurred is raised after ExecuteInTransaction returns. The Select, SelectFor and summary
 * methods read events and aggregate counts that are neither dismissed nor repaired, and
 * RegisterEventForFile writes events for a file's revisions inside the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Text;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.AgentBLL.EventLogs;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using EventId = TalreRix.SharedLocalBLL.DAL.EventId;

namespace TalreRix.AgentBLL.DalFactories
{
	public class EventInfoDbFactory : BaseDbFactory
	{
		public delegate void ErrorOccurredEventHandler(object sender, ErrorInfoEventArgs e);
		public event ErrorOccurredEventHandler NewErrorOccurred;
		/// <summary>
		/// Only Error and Warning severities are forwarded; other severities are dropped here even
		/// when a caller decides the error is new, and nothing happens when no handler is attached.
		/// </summary>
		private void RaiseEvent(EventsInfo eventInfo, DbFullName dbName)
		{
			if (eventInfo.Severity == EventsType.Error ||
				eventInfo.Severity == EventsType.Warning)
			{
				if (NewErrorOccurred != null)
					NewErrorOccurred(this, new ErrorInfoEventArgs(eventInfo, dbName));
			}
		}

		protected override string TableName { get { return "Events"; } }
        /// <summary>
        /// One calculator instance holds running checksum state across ResetChecksum, AddData and
        /// GetResult, so GetCrc32 locks it for the whole sequence.
        /// </summary>
        private readonly Crc32Calculator _Crc32;
        
        public EventInfoDbFactory(SyncCeEngine connection) : base(connection)
        {
            _Crc32 = new Crc32Calculator();
        }

		/// <summary>
		/// Severity comes from the EventType column, and Date is rebuilt from the stored UTC value
		/// plus the offset ticks that RegisterEvent and Update write. RevisionId and EventId are
		/// unboxed straight to int, so those columns must hold int values.
		/// </summary>
		private static EventsInfo ReadEventInfo(IDataReader reader)
		{
			return new EventsInfo
			{
				Id = Convert.ToInt32(reader["Id"]),
				RevisionId = (int) reader["RevisionId"],
				EventId = (EventId)(int) reader["EventId"],
				Message = Convert.ToString(reader["Message"]),
				Action = (ActionType) Convert.ToByte(reader["Action"]),
				Severity = (EventsType) Convert.ToByte(reader["EventType"]),
				Date = new DateTimeController(Convert.ToDateTime(reader["Date"]), Convert.ToInt64(reader["TimeZoneOffset"])),
				Crc32 = Convert.ToInt32(reader["Crc32"])
			};
		}

		/// <summary>
		/// Returns true only when a new row was inserted. It returns false when a row with the same
		/// RevisionId and Crc32 already existed and only its date was refreshed.
		/// </summary>
		public bool RegisterEvent(EventsInfo eventInfo)
		{
			// EventId 0 is rejected because RegisterEventForFile uses 0 to mark placeholder rows
			// it is about to fill in.
			if (eventInfo.EventId == 0)
				throw new ArgumentException(string.Format("EventId:{0};{1};{2}.", (int)eventInfo.EventId, (int)eventInfo.Action, (int)eventInfo.Severity));

			// The CRC is taken before an empty message becomes null; GetCrc32 treats null and
			// empty alike. With a non-empty message only the text is hashed, so the same text
			// under different EventIds gives one Crc32 and counts as the same event for that
			// revision.
			eventInfo.Crc32 = GetCrc32(eventInfo.EventId, eventInfo.Message);
			if (eventInfo.Message == string.Empty)
				eventInfo.Message = null;
			// These flags are written inside the anonymous delegate so the results escape the
			// transaction callback.
			bool bNewError = false;
			bool bResult = false;
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				// The lookup runs in the same transaction as the insert or update that follows.
				var e = Select(eventInfo.RevisionId, eventInfo.Crc32, transaction);
				if (e == null)
				{
					string sSqlCmd = "INSERT INTO [Events]([RevisionId], [EventId],[Message], [Action], [EventType], [Date], [TimeZoneOffset], [Crc32]) " +
					  "VALUES (@RevisionId, @EventId, @Message, @Action, @EventType, @Date, @TimeZoneOffset, @Crc32) ";

					using (var cmd = CreateCommand(transaction, sSqlCmd))
					{
						AddParameterWithValue(cmd, "@RevisionId", eventInfo.RevisionId);
						AddParameterWithValue(cmd, "@EventId", eventInfo.EventId);
						AddParameterWithValue(cmd, "@Message", TryGetValueForSql(eventInfo.Message));
						AddParameterWithValue(cmd, "@Action", eventInfo.Action);
						AddParameterWithValue(cmd, "@EventType", eventInfo.Severity);
						AddParameterWithValue(cmd, "@Date", eventInfo.Date.Utc);
						AddParameterWithValue(cmd, "@TimeZoneOffset", eventInfo.Date.UtcOffset.Ticks);
						AddParameterWithValue(cmd, "@Crc32", eventInfo.Crc32);
						TryExecuteNonQuery(cmd);
						// get new record ID
						cmd.CommandText = "SELECT @@IDENTITY";
						eventInfo.Id = Convert.ToInt32(TryExecuteScalar(cmd));
						// Only newly inserted events reach the Windows event log; repeats just
						// refresh the stored date.
						WriteEventToEventLog(eventInfo);
						bResult = true;
					}
				}
				else
				{
					// Update matches on RevisionId and Crc32, so every matching row gets the new
					// date and offset while its other columns stay as first stored.
					e.Date = eventInfo.Date;
					Update(e, transaction);
					eventInfo.Id = e.Id;
					bResult = false;
				}

				// Returning from the delegate ends processing for non-warning, non-error events;
				// bResult is already set, and no statistics or GUI state change for them.
				if (eventInfo.Severity != EventsType.Warning && eventInfo.Severity != EventsType.Error) return;

				// This runs for repeats as well as new rows, so the daily counter grows with every
				// occurrence while the Errors row is written once per Crc32.
				RegisterError(eventInfo, transaction);
				// Warning and error events must carry a Revision here, because UpdateErrorStats
				// reads Revision.DatabaseId directly.
				bNewError = UpdateErrorStats(eventInfo, transaction);

                // A refresh of the error count is always requested. The corruption-time flag is
                // added only for MssqlFileSystemCorrupted when today's counter started afresh.
                EGuiState eGuiState = EGuiState.RefreshErrorCount;
				if (eventInfo.EventId == EventId.MssqlFileSystemCorrupted)
				{
					if (bNewError)
						eGuiState |= EGuiState.LastFileSystemCorruptionTimeUpdated;
				}
                ServiceManager.InstGuiStateSaver.SetGuiState(eGuiState);
			}
			);
			// The event is raised outside the transaction callback, after ExecuteInTransaction
			// returns.
			if (bNewError)
			{
				// When Revision is null the DbFullName is passed with its default field values.
				var dbName = new DbFullName();
				if (eventInfo.Revision != null)
				{
					dbName.Database = eventInfo.Revision.Database;
					dbName.SqlServerName = eventInfo.Revision.Instance;
					dbName.DisplayedSqlServerName = eventInfo.Revision.InstanceDisplayName;
				}
				RaiseEvent(eventInfo, dbName);
			}
			return bResult;
		}

		private int GetCrc32(EventId eventId, string message)
		{
			// An empty or null message falls back to the decimal text of eventId.GetHashCode(), so
			// message-less events of one id share a Crc32.
			string s = string.IsNullOrEmpty(message) ? eventId.GetHashCode().ToString() : message;
			return GetCrc32(s);
		}

		private int GetCrc32(string message)
		{
			int result;
			lock (_Crc32)
			{
				_Crc32.ResetChecksum();
				// Encoding.Unicode is UTF-16 little-endian, two bytes per char. The first four
				// result bytes are read as an Int32 in machine byte order, so the Crc32 may be
				// negative.
				_Crc32.AddData(Encoding.Unicode.GetBytes(message));
				result = BitConverter.ToInt32(_Crc32.GetResult(), 0);
			}
			return result;
		}

		private void RegisterError(EventsInfo eventInfo, SqlCeTransaction transaction)
		{
			// Type comes from Severity and Area from Action; Crc32 is the event's own value, so
			// the Errors row joins back to its events.
			var e = new ErrorsDb
			{
				Crc32 = eventInfo.Crc32,
				ErrorCode = eventInfo.EventId,
				Text = eventInfo.Message,
				Type = eventInfo.Severity,
				Area = eventInfo.Action
			};

			SaveError(e, transaction);
		}

		/// <summary>
		/// Метод предназначен для использования с ServerEventLogger при невозможности поставить задание к-л. фабрике с объектом соединения.
		/// </summary>
		public void RegisterError(EventsType type, ActionType area, EventId eventId, string message, int linkId, ErrorLinkType linkType, string sqlServerName, string databaseName)
		{
			// The CRC is computed the same way as in RegisterEvent, so an error logged here shares
			// its Errors row and daily counter key with events of the same id and message.
			var e = new ErrorsDb
			{
				Crc32 = GetCrc32(eventId, message),
				ErrorCode = eventId,
				Text = message,
				Type = type,
				Area = area
			};
			var bNewError = false;
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SaveError(e, transaction);
				// The counter is keyed by the caller's link; a linkId of zero or less is counted
				// as a general error with a null LinkId.
				bNewError = IncError2Day(linkId, linkType, e.Crc32, transaction);
			}
			);
			if (bNewError)
			{
				// The event carries no Revision or Id. RaiseEvent still filters by type, so a new
				// error of another severity raises nothing.
				var ei = new EventsInfo
				{
					Action = area,
					Message = message,
					Severity = type,
					EventId = eventId
				};
				var dbFullName = new DbFullName
				{
					SqlServerName = sqlServerName,
					DisplayedSqlServerName = string.Empty,
					Database = databaseName
				};
				RaiseEvent(ei, dbFullName);
			}
		}

		/// <summary>
		/// The first text saved for a Crc32 stays; later errors with that checksum do not change
		/// Text, ErrorCode, type or area.
		/// </summary>
		private void SaveError(ErrorsDb error, SqlCeTransaction transaction)
		{
			bool exists;
			var sSqlCmd = "select 1 from Errors where Crc32 = @Crc32";
			using (var cmd = CreateCommand(transaction, sSqlCmd))
			{
				AddParameterWithValue(cmd, "Crc32", error.Crc32);
				using (var reader = TryExecuteReader(cmd))
					exists = reader.Read();
			}

			if (!exists)
			{
				// The insert is positional, so the Errors column order must be Crc32, text, error
				// code, type, area. Other queries read the fourth column as EventType.
				sSqlCmd = "INSERT Errors VALUES(@Crc32, @Text, @ErrorCode, @ErrorType, @Area)";
				using (var cmd = CreateCommand(transaction, sSqlCmd))
				{
					AddParameterWithValue(cmd, "Crc32", error.Crc32);
					// A null text is stored as an empty string.
					AddParameterWithValue(cmd, "Text", error.Text ?? string.Empty);
					AddParameterWithValue(cmd, "ErrorCode", error.ErrorCode);
					AddParameterWithValue(cmd, "ErrorType", error.Type);
					AddParameterWithValue(cmd, "Area", error.Area);
					TryExecuteNonQuery(cmd);
				}
			}
		}

		private bool UpdateErrorStats(EventsInfo eventInfo, SqlCeTransaction transaction)
		{
			// Event statistics are always linked to the revision's database with ErrorLinkType.DB.
			int linkId = eventInfo.Revision.DatabaseId;
			bool result = IncError2Day(linkId, ErrorLinkType.DB, eventInfo.Crc32, transaction);
			return result;
		}

		/// <summary>
		/// Метод увеличивает количество ошибок для linkId / linkType
		/// </summary>
		/// <returns>true если ошибка новая, иначе false</returns>
		private bool IncError2Day(int linkId, ErrorLinkType linkType, int crc32, SqlCeTransaction transaction)
		{
			// GetErrorCount gives null when today has no row and 0 when today's row is dismissed
			// or repaired.
			int? errorCount = GetErrorCount(linkId, linkType, crc32, DateTime.Today, transaction);

			// Examples: null gives 1, 0 gives 1 (counting restarts after a dismissal), and 3 gives
			// 4.
			var newErrorCount = (!errorCount.HasValue || errorCount.Value <= 0) ? 1 : errorCount.Value + 1;

			// A linkId of zero or less matches rows with a null LinkId regardless of LinkType.
			string linkIdCondition = linkId <= 0 ? "LinkId is null" : "LinkId = @LinkId AND LinkType = @LinkType";

			//Update, если сегодня об этой ошибке уже делалась запись
			//Insert - если сегодня про эту ошибку[с таким Crc32] не было записей
			string sSqlCmd = errorCount.HasValue ?
			 string.Format(@"
UPDATE Error2Days
SET
	Dismissed = 0,
	WasRepaired = 0,
	Count = @Count,
	LastTime = @LastTime
WHERE {0} AND [Crc32] = @Crc32 AND [Date] = @Date
", linkIdCondition) :

			@"
INSERT Error2Days
(
	[LinkId],
	[LinkType],
	[Crc32],
	[Date],
	[Count],
	[Dismissed],
	[WasRepaired],
	[LastTime]
)
VALUES
(
	@LinkId,
	@LinkType,
	@Crc32,
	@Date,
	@Count,
	0,
	0,
	@LastTime
)
";
			using (var cmd = CreateCommand(transaction, sSqlCmd))
			{
				// Для общих ошибок нет LinkId
				AddParameterWithValue(cmd, "@LinkId", linkId <= 0 ? DBNull.Value : (object)linkId);
				// Int32.GetHashCode returns the value itself, so this passes the enum's numeric
				// value.
				AddParameterWithValue(cmd, "@LinkType", ((int)linkType).GetHashCode());
				AddParameterWithValue(cmd, "@Count", newErrorCount);
				// The row's day is the local calendar date, matching the DateTime.Today passed to
				// GetErrorCount, while LastTime is UTC.
				AddParameterWithValue(cmd, "@Date", DateTime.Today);
				AddParameterWithValue(cmd, "@Crc32", crc32);
				AddParameterWithValue(cmd, "@LastTime", DateTime.UtcNow);
				TryExecuteNonQuery(cmd);
			}

			// True means this is the first occurrence today or the first since the row was
			// dismissed or repaired. For example, counts of null or 0 return true and 3 returns
			// false.
			bool result = !errorCount.HasValue || errorCount.Value <= 0;
			return result;
		}

		/// <summary>
		/// Возвращает количество записей для linkId / linkType с Crc32 за определенный день.
		/// В случае если Dismissed = 1 или WasRepaired = 1 - то 0
		/// null, если записей нет.
		/// </summary>
		private int? GetErrorCount(int linkId, ErrorLinkType linkType, int crc32, DateTime date, SqlCeTransaction transaction)
		{
			string linkIdCondition = linkId <= 0 ? "LinkId is null" : "LinkId = @LinkId AND LinkType = @LinkType";

			string sSqlCmd = string.Format(@"
SELECT
	case WHEN Dismissed = 1 OR WasRepaired = 1 THEN 0 ELSE Count END AS Count 
FROM Error2Days
WHERE {0} AND [Crc32] = @Crc32 AND [Date] = @Date", linkIdCondition);

			using (var cmd = CreateCommand(transaction, sSqlCmd))
			{
				AddParameterWithValue(cmd, "@LinkId", linkId);
				AddParameterWithValue(cmd, "@LinkType", ((int)linkType).GetHashCode());
				AddParameterWithValue(cmd, "@Crc32", crc32);
				AddParameterWithValue(cmd, "@Date", date);
				using (var reader = TryExecuteReader(cmd))
				{
					if (reader.Read())
					{
						// Only the first matching row is read.
						return Convert.ToInt32(reader["Count"]);
					}
					return null;
				}
			}	
		}
		private void Update(EventsInfo eventInfo, SqlCeTransaction transaction)
		{
			// Only the date and offset change, on every row of the revision with this Crc32.
			string sSqlCmd = @"
UPDATE [Events] SET [Date] = @Date, [TimeZoneOffset] = @TimeZoneOffset
WHERE RevisionId = @RevisionId AND Crc32 = @Crc32";
			using (var cmd = CreateCommand(transaction, sSqlCmd))
			{
				AddParameterWithValue(cmd, "@Date", eventInfo.Date.Utc);
				AddParameterWithValue(cmd, "@TimeZoneOffset", eventInfo.Date.UtcOffset.Ticks);
				AddParameterWithValue(cmd, "@RevisionId", eventInfo.RevisionId);
				AddParameterWithValue(cmd, "@Crc32", eventInfo.Crc32);
				TryExecuteNonQuery(cmd);
			}
		}

		private EventsInfo Select(int revId, int crc32, SqlCeTransaction transaction)
		{
			string sSqlCmd = @"SELECT TOP(1) * FROM [Events] WHERE RevisionId = @RevisionId AND Crc32 = @Crc32";
			using (var cmd = CreateCommand(transaction, sSqlCmd))
			{
				AddParameterWithValue(cmd, "@RevisionId", revId);
				AddParameterWithValue(cmd, "@Crc32", crc32);
				using (var reader = TryExecuteReader(cmd))
				{
					while (reader.Read()) return ReadEventInfo(reader);
				}
			}

			return null;
		}

		/// <summary>
		/// A top of zero or less omits the TOP clause. The where text is spliced into the
		/// statement, its values travel as parameters, and rows come back ordered by event date
		/// ascending.
		/// </summary>
		private List<EventsInfo> Select(int top, SqlQueryPart where)
		{
			var errors = new List<EventsInfo>();

			var sTop = top > 0 ? string.Format("TOP({0})", top) : string.Empty;
			string sSqlCmd = string.Format(@"
select {0} [E].*, [S].[Name], [D].[Name] from [Events] [E]
inner join [Revisions] [R] on [E].[RevisionId] = [R].[Id]
inner join [Databases] [D] on [R].[DatabaseId] = [D].[Id]
inner join [SqlServers] [S] on [D].[InstanceId] = [S].[Id]
{1}
order by [E].[Date] asc", sTop, where.Text);
			// Each read runs in its own transaction opened by this factory.
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (var cmd = CreateCommand(transaction, sSqlCmd))
				{
					where.ApplyParametersToCmd(cmd);
					using (var reader = TryExecuteReader(cmd))
					{
						while (reader.Read())
						{
							var e = ReadEventInfo(reader);
							errors.Add(e);
						}
					}
				}
			}
			);
			return errors;
		}

		public List<EventsInfo> SelectFor(SqlServerInfo instance, HistoryRange range)
		{
			// GetConditionForRange supplies the date condition on E.Date, which is then prefixed
			// with WHERE and the server filter.
			var where = GetConditionForRange(range, "E.Date");
			where.Text = string.Format("WHERE [S].[Id] = @InstanceId AND {0}", where.Text);
			where.AddParameter("InstanceId", instance.Id);

			return Select(0, where);
		}

		public List<EventsInfo> SelectFor(DatabaseInfo db, HistoryRange range)
		{
			// Same as the server overload, filtered by database id instead.
			var where = GetConditionForRange(range, "E.Date");
			where.Text = string.Format("WHERE [D].[Id] = @DatabaseId AND {0}", where.Text);
			where.AddParameter("@DatabaseId", db.Id);

			return Select(0, where);
		}

		public EventsInfo SelectById(int eventId)
		{
			// Here the parameter named EventId holds the row Id, not the EventId column.
			var where = new SqlQueryPart("WHERE [E].[Id] = @EventId");
			where.AddParameter("EventId", eventId);
			var list = Select(1, where);
			// Returns null when no row matches.
			return (list == null || list.Count == 0) ? null : list[0];
		}

		public List<EventsInfo> SelectFor(int revisionId)
		{
			var where = new SqlQueryPart("WHERE [E].[RevisionId] = @RevisionId");
			where.AddParameter("RevisionId", revisionId);

			return Select(0, where);
		}

		/// <summary>
		/// Sums today-or-later Error2Days counts for all databases of the instance, grouped by
		/// error type and skipping dismissed or repaired rows. Only DB-linked rows join to
		/// Databases, so general errors with a null LinkId are not counted.
		/// </summary>
		public EventsSummary GetSummaryEventsForInstance(int instanceId, DateTime beginDate)
		{
			EventsSummary oSummary = null;
			string sSql = @"
select SUM(E2D.Count) as [Count], e.[EventType]
from Error2Days e2d
inner join [Errors] [E] on e.Crc32 = e2d.Crc32
inner join Databases D on e2d.LinkType=@LinkType and e2d.LinkId = D.Id
inner join [SqlServers] [S] on [D].[InstanceId] = [S].[Id]
WHERE [S].[Id] = @Id AND e2d.[Date] >= @Date and e2d.WasRepaired = 0 and e2d.Dismissed = 0
group by e.[EventType]
";

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (var cmd = CreateCommand(transaction, sSql))
				{
					AddParameterWithValue(cmd, "@Id", instanceId);
					AddParameterWithValue(cmd, "@Date", beginDate);
					AddParameterWithValue(cmd, "@LinkType", ((int)ErrorLinkType.DB).GetHashCode());

					using (IDataReader reader = TryExecuteReader(cmd))
					{
						oSummary = ReadSummaryEvents(reader);
					}
				}
			}
			);

			return oSummary;
		}

		/// <summary>
		/// Same aggregation as GetSummaryEventsForInstance, limited to one database.
		/// </summary>
		internal EventsSummary GetSummaryEventsForDb(int databaseId, DateTime beginDate)
		{
			EventsSummary oSummary = null;
			string sSql = @"
select SUM(E2D.Count) as [Count], e.[EventType]
from Error2Days e2d
inner join [Errors] [E] on e.Crc32 = e2d.Crc32
inner join Databases D on e2d.LinkType=@LinkType and e2d.LinkId=D.Id
inner join [SqlServers] [S] on [D].[InstanceId] = [S].[Id]
WHERE [D].[Id] = @Id AND e2d.[Date] >= @Date and e2d.WasRepaired = 0 and e2d.Dismissed = 0
group by e.[EventType]
";

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (var cmd = CreateCommand(transaction, sSql))
				{
					AddParameterWithValue(cmd, "@Id", databaseId);
					AddParameterWithValue(cmd, "@Date", beginDate);
					AddParameterWithValue(cmd, "@LinkType", ((int)ErrorLinkType.DB).GetHashCode());

					using (IDataReader reader = TryExecuteReader(cmd))
					{
						oSummary = ReadSummaryEvents(reader);
					}
				}
			}
			);
			return oSummary;
		}

		/// <summary>
		/// Takes the highest EventType among backup-area errors of the listed databases in the last
		/// seven days. This relies on the numeric order of EventsType values, and coalesce yields 0
		/// when nothing matches.
		/// </summary>
		public EventsType GetCommonBackupStatus(List<int> databaseIds)
		{
			EventsType result = EventsType.Success;

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				// Midnight of the local day seven days back, so rows dated from that day onward
				// count.
				var beginDate = DateTime.Today.AddDays(-7);
				// The ids are formatted into the statement text rather than bound as parameters.
				string sIds = IdsToString(databaseIds);
				string sSQL = string.Format(@"
select
	coalesce(Max(e.EventType), 0)
from Error2Days e2d
inner join Errors e on e.Crc32 = e2d.Crc32
WHERE
	e2d.LinkType = @LinkType and e2d.LinkId in ({0}) and
	e.Area = @BackupArea and
	e2d.[Date] >= @BeginDate and
	e2d.WasRepaired = 0 and e2d.Dismissed = 0
", sIds);
				using (var cmd = CreateCommand(transaction, sSQL))
				{
					AddParameterWithValue(cmd, "@BeginDate", beginDate);
					AddParameterWithValue(cmd, "@LinkType", ((int)ErrorLinkType.DB).GetHashCode());
					AddParameterWithValue(cmd, "@BackupArea", ActionType.Backup);

					result = (EventsType)Convert.ToInt32(TryExecuteScalar(cmd));
				}
			}
			);

			return result;
		}

		/// <summary>
		/// Expects at most one row per type. Types with no row keep the value a new EventsSummary
		/// starts with, and types other than Success, Warning and Error are ignored.
		/// </summary>
		private static EventsSummary ReadSummaryEvents(IDataReader reader)
		{
			var oSummary = new EventsSummary();
			while (reader.Read())
			{
				var type = (EventsType)Convert.ToByte(reader["EventType"]);
				// SUM over the Count column is read as int by a direct cast.
				int iCount = (int)reader["Count"];
				switch (type)
				{
					case EventsType.Success:
						oSummary.TotalSuccessEventsCount = iCount;
						break;
					case EventsType.Warning:
						oSummary.TotalWarningCount = iCount;
						break;
					case EventsType.Error:
						oSummary.TotalErrorCount = iCount;
						break;
				}
			}
			return oSummary;
		}

		/// <summary>
		/// Reads the matching revision ids, inserts an all-zero placeholder event for each revision
		/// dated at its StartCreateTS, then fills those placeholders with the real values. A
		/// startDate of MinValue applies no start filter.
		/// </summary>
		private void RegisterEventForFile(EventId eventId, string filename, DateTime startDate, SqlCeTransaction transaction)
		{
			List<int> revisionIds;
			var where = new SqlQueryPart(@"
select r.Id
from [Revisions] [R]
inner join [Files] [F] on [R].FileId = [F].Id
where [Filename] = @FileName AND [Online] = 1
");
			where.AddParameter("FileName", filename);
			if (startDate > DateTime.MinValue)
			{
				where.Text += (" AND [StartCreateTS] >= @StartDate");
				where.AddParameter("StartDate", startDate);
			}

			// Ids are read before the insert with the same filter, so the UPDATE below touches
			// only the freshly inserted placeholders (EventId 0) of those revisions.
			revisionIds = GetIds(transaction, where, "Id");

			// The insert uses the same filter as the id query above, so the placeholders belong
			// exactly to the revisions in revisionIds.
			var insertEvent = new SqlQueryPart(@"
INSERT INTO [Events]([RevisionId], [EventId], [Action], [EventType], [Date], [TimeZoneOffset], [Crc32])
select [R].Id, 0, 0, 0, R.StartCreateTS, 0, 0
--@EventId, @Action, @EventType, @Date, @Offset, @Crc32 
from [Revisions] [R]
inner join [Files] [F] on [R].FileId = [F].Id
where [Filename] = @FileName AND [Online] = 1 ");
			insertEvent.AddParameter("FileName", filename);
			if (startDate > DateTime.MinValue)
			{
				insertEvent.Text += (" AND [StartCreateTS] >= @StartDate");
				insertEvent.AddParameter("StartDate", startDate);
			}

			using (var cmd = CreateCommand(transaction, insertEvent.Text))
			{
				insertEvent.ApplyParametersToCmd(cmd);
				TryExecuteNonQuery(cmd);
			}

			// With no matching revisions the insert added nothing, so there is nothing to fill.
			if (revisionIds.Count > 0)
			{
				var sIds = IdsToString(revisionIds);
				var updateEvent = new SqlQueryPart(string.Format(@"
UPDATE [Events]
SET 
	EventId = @EventId, 
	Action = @Action,
	EventType = @EventType,
	[Date] = @Date, 
	TimeZoneOffset = @Offset,
	Crc32 = @Crc32 
WHERE
	RevisionId in ({0}) AND EventId = 0
", sIds));
				using (var cmd = CreateCommand(transaction, updateEvent.Text))
				{
					// This matches what GetCrc32(eventId, null) computes, so a later RegisterEvent
					// of this id without a message finds these rows as duplicates.
					int crc32 = GetCrc32(eventId.GetHashCode().ToString());
					// Date is replaced from StartCreateTS with the current local time, stored as
					// UTC plus offset.
					var date = new DateTimeController(DateTime.Now);
					updateEvent.AddParameter("EventId", eventId);
					updateEvent.AddParameter("Action", ActionType.CommonAction);
					// Success severity means these rows add no error statistics and reach neither
					// the GUI state nor the event log.
					updateEvent.AddParameter("EventType", EventsType.Success);
					updateEvent.AddParameter("Date", date.Utc);
					updateEvent.AddParameter("Offset", date.UtcOffset.Ticks);
					updateEvent.AddParameter("Crc32", crc32);
					updateEvent.ApplyParametersToCmd(cmd);
					TryExecuteNonQuery(cmd);
				}
			}
		}

		public void RegisterEventAutoDeleteFiles(string filename, SqlCeTransaction transaction)
		{
			// Runs in the caller's transaction and covers every online revision of the file.
			RegisterEventForFile(EventId.AutomaticallyDeletedBackupFiles, filename, DateTime.MinValue,
				transaction);
		}

		internal void RegisterEventDeleteCorruptedRevisions(LocalRevisionInfo firstCorruptedRevision, SqlCeTransaction transaction)
		{
			// Only revisions of the file starting at or after the first corrupted revision are
			// marked.
			RegisterEventForFile(EventId.CorruptionInManualBackupChain, firstCorruptedRevision.FileName,
				firstCorruptedRevision.StartCreateTS.Utc,
				transaction);
		}

		private void WriteEventToEventLog(EventsInfo eventInfo)
		{
			// Only RegisterEvent calls this, and only for newly inserted rows.
			if (!NeedWriteEventToEventLog(eventInfo.EventId))
				return;
			AgentEventLog.Inst.WriteEntry(eventInfo.GetEventMessage(), GetErrorLevel(eventInfo.Severity),
				eventInfo.EventId, GetTaskCategory(eventInfo.Action));
		}

		private bool NeedWriteEventToEventLog(EventId eventId)
		{
			// Ids in [10000, 20000) or [30000, 50000) are logged, plus three named ids. For
			// example, 15000 is logged, while 25000 is logged only if it is one of those three.
			int id = eventId.GetHashCode();
			if (id >= 10000 && id < 20000)
				return true;
			switch (eventId)
			{
				case EventId.BackupTaskCancelled:
				case EventId.BackupMainFileSlow:
				case EventId.RestoreTaskCancelled:
					return true;
			}
			if (id >= 30000 && id < 50000)
				return true;

			return false;
		}

		private EventLogEntryType GetErrorLevel(EventsType eventType)
		{
			// Anything other than Error or Warning is logged as Information.
			switch (eventType)
			{
				case EventsType.Error:
					return EventLogEntryType.Error;
				case EventsType.Warning:
					return EventLogEntryType.Warning;
				default:
					return EventLogEntryType.Information;
			}
		}

		private TaskCategory GetTaskCategory(ActionType actionType)
		{
			// Every branch, including the default, returns TaskCategory.General.
			switch (actionType)
			{
				case ActionType.CommonAction:
					return TaskCategory.General;
				case ActionType.Backup:
					return TaskCategory.General;
				case ActionType.Verify:
					return TaskCategory.General;
				case ActionType.Scan:
				case ActionType.ManagementScan:
					return TaskCategory.General;
				default:
					return TaskCategory.General;
			}
		}
	}
}
