/*
 * Reads and updates error records stored as one Errors row per message checksum (Crc32), plus
 * per-day Error2Days rows that link each checksum to a database or to nothing (LinkId null). The
 * public queries build a WHERE fragment for the target databases. SelectErrors_Body then adds a
 * date range, runs one query for error details and one for per-database totals, and merges the two
 * into ErrorItems sorted newest first. The dismiss methods zero Count on matching Error2Days rows
 * and flag them Dismissed or WasRepaired, so the queries exclude them by flag or by the zero
 * count. Each public method runs its SQL inside one ExecuteInTransaction call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DalFactories
{
	public class ErrorItemFactory : BaseDbFactory
	{
		/// <summary>
		/// Shared checksum calculator used by GetCrc32, which resets it before each use.
		/// </summary>
		private Crc32Calculator _crc32 = new Crc32Calculator();

		public ErrorItemFactory(SyncCeEngine connection) : base(connection) { }

		public List<ErrorItem> GetLastErrorsForInstance(int instanceId, HistoryRange range)
		{
			List<ErrorItem> errors = null;

			ExecuteInTransaction(delegate (SqlCeTransaction oTransaction)
			{
				// Covers every database of the instance and also unlinked rows (LinkId null), then
				// drops dismissed and repaired rows.
				string dbCondition = GetDbCondition(instanceId, "e2d.", oTransaction) + " and e2d.Dismissed = 0 and e2d.WasRepaired = 0";
				errors = SelectErrors_Body(range, dbCondition, oTransaction);
			});

			return errors;
		}

		public List<ErrorItem> GetLastErrorsForDb(int databaseId, HistoryRange range)
		{
			List<ErrorItem> errors = null;
			ExecuteInTransaction(delegate (SqlCeTransaction oTransaction)
			{
				// Matches only rows linked to this database id, so unlinked rows are not included,
				// unlike the instance query.
				string dbCondition = string.Format("(e2d.LinkId={0} and e2d.LinkType={1}) and e2d.Dismissed = 0 and e2d.WasRepaired = 0", databaseId, (byte)ErrorLinkType.Database);
				errors = SelectErrors_Body(range, dbCondition, oTransaction);
			});

			return errors;
		}

		/// <summary>
		/// GetErrorsByCrc32 gives one ErrorItem per checksum, and GetDbStats gives totals per
		/// checksum and database; an item is kept only if its summed Count is positive. Example:
		/// checksum A with stats (db1, 3, Mon) and (db2, 2, Wed) becomes Count 5, Databases [db1,
		/// db2], LastDateUtc Wed.
		/// </summary>
		private List<ErrorItem> SelectErrors_Body(HistoryRange range, string dbCondition, SqlCeTransaction transaction)
		{
			SqlQueryPart condition = GetConditionForRange(range, "e2d.Date");
			// The same SqlQueryPart, with its range parameters, is applied to both queries below,
			// so both see identical filtering.
			condition.Text = string.Format("{0} and {1} ", dbCondition, condition.Text);

			var errors = GetErrorsByCrc32(condition, transaction);
			var dbStats = GetDbStats(condition, transaction);

			List<ErrorItem> items = new List<ErrorItem>();
			foreach (var pair in errors)
			{
				int crc32 = pair.Key;
				List<string> databases = new List<string>();
				int totalErrors = 0;
				DateTime lastdate = DateTime.MinValue;
				foreach (var dbStat in dbStats)
				{
					if (crc32 == dbStat.Crc32)
					{
						if (lastdate < dbStat.LastDate)
							lastdate = dbStat.LastDate;

						databases.Add(dbStat.Name);
						totalErrors += dbStat.Count;
					}
				}

				ErrorItem item = pair.Value;
				// The total is zero when every matching row was zeroed by a dismiss, so such
				// checksums are left out rather than shown with a count of 0.
				if (totalErrors > 0)
				{
					item.Count = totalErrors;
					item.Databases = databases.ToArray();
					item.LastDateUtc = lastdate;
					items.Add(item);
				}
			}

			items.Sort(CompareErrorItems);
			return items;
		}

		/// <summary>
		/// The negated comparison sorts in descending order: an item last seen on the 3rd comes
		/// before one last seen on the 1st.
		/// </summary>
		private int CompareErrorItems(ErrorItem item1, ErrorItem item2)
		{
			return -item1.LastDateUtc.CompareTo(item2.LastDateUtc);
		}


		class DbErrorStats
		{
			public int Crc32;
			public string Name;
			public int Count;
			public DateTime LastDate;
		}

		/// <summary>
		/// Sums Count and takes the latest LastTime for each checksum and database name. The LEFT
		/// JOIN keeps rows that have no matching database, and those group under a null name.
		/// </summary>
		private List<DbErrorStats> GetDbStats(SqlQueryPart condition, SqlCeTransaction transaction)
		{
			string sel = string.Format(@"
select e2d.Crc32, D.Name, SUM(e2d.Count) as ErrorCount, max(e2d.LastTime) as LastDate
from Error2Days e2d
LEFT JOIN [Databases] [D] on e2d.LinkType={0} and e2d.[LinkId] = [D].[Id]
WHERE {1}
GROUP BY e2d.Crc32, D.Name
", (byte)ErrorLinkType.Database, condition.Text);

			List<DbErrorStats> stats = new List<DbErrorStats>();
			using (IDbCommand cmd = CreateCommand(transaction, sel))
			{
				condition.ApplyParametersToCmd(cmd);
				using (IDataReader reader = TryExecuteReader(cmd))
				{
					while (reader.Read())
					{
						DbErrorStats item = new DbErrorStats
						{
							Crc32 = Convert.ToInt32(reader["Crc32"]),
							Count = Convert.ToInt32(reader["ErrorCount"]),
							Name = Convert.ToString(reader["Name"]),
							LastDate = Convert.ToDateTime(reader["LastDate"])
						};
						stats.Add(item);
					}
				}
			}

			return stats;
		}

		/// <summary>
		/// Only the first row seen per checksum is kept. Rows are ordered by date descending, so a
		/// checksum present on several days yields one entry, and a checksum whose rows all fall
		/// outside the top 100 is not returned.
		/// </summary>
		private Dictionary<int, ErrorItem> GetErrorsByCrc32(SqlQueryPart condition, SqlCeTransaction transaction)
		{
			var errors = new Dictionary<int, ErrorItem>();

			string sel = string.Format(@"
select top 100 e.Crc32, e.Message, e.EventId, e.EventType, e.Area
from Errors e
inner join Error2Days e2d on e2d.Crc32 = e.Crc32
where {0}
order by e2d.Date desc
", condition.Text);

			using (IDbCommand cmd = CreateCommand(transaction, sel))
			{
				condition.ApplyParametersToCmd(cmd);

				using (IDataReader reader = TryExecuteReader(cmd))
				{
					while (reader.Read())
					{
						int crc = Convert.ToInt32(reader["Crc32"]);
						ErrorItem item = ReadErrorItem(reader);
						if (!errors.ContainsKey(crc))
							errors.Add(crc, item);
					}
				}
			}

			return errors;
		}

		private ErrorItem ReadErrorItem(IDataReader reader)
		{
			var item = new ErrorItem
			{
				Databases = null,
				ErrorCode = Convert.ToInt32(reader["EventId"]),
				Area = (ActionType)Convert.ToByte(reader["Area"]),
				Message = Convert.ToString(reader["Message"]),
				Severity = (EventsType)Convert.ToByte(reader["EventType"]),
				Crc32 = Convert.ToInt32(reader["Crc32"])
			};
			return item;
		}

		/// <summary>
		/// Marks matching rows Dismissed and zeroes their Count within the date range. A positive
		/// databaseId targets that database alone; otherwise the update covers every database of
		/// the instance plus unlinked rows.
		/// </summary>
		public void Dismiss(int instanceId, int databaseId, int crc32, HistoryRange dateRange)
		{
			ExecuteInTransaction(delegate (SqlCeTransaction transaction)
			{
				SqlQueryPart condition = GetConditionForRange(dateRange, "Date");

				string dbCondition;
				if (databaseId > 0)
				{
					dbCondition = string.Format("(LinkId={0} and LinkType={1})", databaseId, (byte)ErrorLinkType.Database);
				}
				else
				{
					// The prefix is empty because the UPDATE reads Error2Days without an alias.
					dbCondition = GetDbCondition(instanceId, string.Empty, transaction);
				}

				string upd = string.Format(@"
UPDATE
    Error2Days
SET
	Dismissed = 1,
	Count = 0
WHERE Crc32 = @Crc32 AND {1} AND {2}
", crc32, dbCondition, condition.Text);

				using (IDbCommand cmd = CreateCommand(transaction, upd))
				{
					// The checksum is bound as the @Crc32 parameter; only the database condition
					// and the range text are formatted into the SQL.
					AddParameterWithValue(cmd, "Crc32", crc32);
					condition.ApplyParametersToCmd(cmd);

					TryExecuteNonQuery(cmd);
				}
			});
		}

		/// <summary>
		/// Looks up the ids of all databases on the given instances and returns a fragment matching
		/// rows linked to them with the Database link type, or rows with no link. Example: instance
		/// 5 with databases 7 and 9 and prefix "e2d." gives "((e2d.LinkId in (7, 9) and
		/// e2d.LinkType=&lt;Database value&gt;) or e2d.LinkId is null)". With no databases, only
		/// the LinkId-is-null part remains.
		/// </summary>
		string GetDbCondition(int[] instanceId, string prefix, SqlCeTransaction transaction)
		{
			string selectIds = "select Id from Databases where ";
			string[] ids = Array.ConvertAll(instanceId, delegate (int i) { return i.ToString(); });
			selectIds += string.Format(" InstanceId in ({0})", string.Join(",", ids));

			List<string> dbIdList = new List<string>();
			using (IDbCommand cmd2 = CreateCommand(transaction, selectIds))
			{
				if (transaction != null)
					cmd2.Transaction = transaction;

				using (IDataReader reader = TryExecuteReader(cmd2))
				{
					while (reader.Read())
						dbIdList.Add(Convert.ToInt32(reader["id"]).ToString());
				}
			}
			string dbCondition;
			if (dbIdList.Count == 0)
				dbCondition = string.Format("{0}LinkId is null", prefix);
			else
				dbCondition = string.Format("(({0}LinkId in ({1}) and {0}LinkType={2}) or {0}LinkId is null)", prefix, string.Join(", ", dbIdList.ToArray()), (byte)ErrorLinkType.Database);
			return dbCondition;
		}

		string GetDbCondition(int instanceId, string prefix, SqlCeTransaction transaction)
		{
			return GetDbCondition(new int[] { instanceId }, prefix, transaction);
		}

		/// <summary>
		/// Marks errors and warnings from the four upload-related areas of one database as
		/// repaired, in a single transaction.
		/// </summary>
		public void DismissUploadErrors(int databaseId)
		{
			ExecuteInTransaction(delegate (SqlCeTransaction transaction)
			{
				DismissEvents(transaction, databaseId, new EventsType[] { EventsType.Error, EventsType.Warning }, new ActionType[] { ActionType.CloudBackup, ActionType.CustomUpload, ActionType.OfflineCloudBackup, ActionType.FtpBackup });
			});
		}

		/// <summary>
		/// Works in two steps: first it collects checksums of unrepaired matching events linked to
		/// the database, then it zeroes and flags those rows. A checksum present on several days
		/// appears more than once in the list, which IN tolerates.
		/// </summary>
		private void DismissEvents(SqlCeTransaction transaction, int databaseId, EventsType[] severities, ActionType[] areas)
		{
			List<string> crc32List = new List<string>();

			string area_list = string.Join(", ", areas.Select(x => ((byte)x).ToString()).ToArray());
			string sev_list = string.Join(", ", severities.Select(x => ((byte)x).ToString()).ToArray());

			string selEvents = string.Format(@"
select e2d.Crc32
from Errors e
inner join Error2Days e2d on e2d.Crc32 = e.Crc32
where
		e.Area in ({0})
	and e.EventType in ({1})
	and e2d.LinkId = {2} and e2d.LinkType = {3}
	and WasRepaired = 0
", area_list, sev_list, databaseId, (int)ErrorLinkType.Database);

			using (IDbCommand cmdErrors = CreateCommand(transaction, selEvents))
			{
				using (IDataReader reader = TryExecuteReader(cmdErrors))
				{
					while (reader.Read())
						crc32List.Add(Convert.ToInt32(reader["Crc32"]).ToString());
				}
			}

			// Skipped when nothing matched, so the GUI state is set only when matching rows were
			// found.
			if (crc32List.Count > 0)
			{
				string crcs = string.Join(", ", crc32List.ToArray());
				string upd = string.Format(@"
UPDATE Error2Days
SET
	WasRepaired = 1,
	Count = 0
WHERE Crc32 IN ({0}) AND LinkId = {1} AND LinkType = {2}", crcs, databaseId, (int)ErrorLinkType.Database);

				TryExecuteNonQuery(transaction, upd);
				ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.BACKUP_ERRORS);
			}
		}

		/// <summary>
		/// Counts, per server display name, the non-dismissed database-linked Error2Days rows in
		/// the date range, split by EventType into ErrorCount and WarningCount. Each day row counts
		/// once regardless of its Count column. Results are keyed by DisplayName, which the GROUP
		/// BY makes distinct.
		/// </summary>
		public Dictionary<string, EventsSummary> GetStatusesForInstances(DateTime startDate, DateTime endDate)
		{
			var oQuery = new SqlQueryPart(@"
select sum(case when [EventType] = 3 then 1 else 0 end) as ErrorCount,
	sum(case when [EventType] = 2 then 1 else 0 end) as WarningCount,
	ss.DisplayName
from Errors e
inner join Error2Days e2d on e2d.crc32 = e.crc32 and e2d.LinkType = @DbLinkType
inner join databases d on e2d.LinkId = d.id
inner join sqlservers ss on ss.id = d.instanceId
where e2d.Dismissed = 0 and e2d.Date between @StartDate and @EndDate
group by ss.DisplayName
");

			oQuery.AddParameter("StartDate", startDate);
			oQuery.AddParameter("EndDate", endDate);
			oQuery.AddParameter("DbLinkType", (int)ErrorLinkType.Database);

			Dictionary<string, EventsSummary> info = new Dictionary<string, EventsSummary>();
			ExecuteInTransaction(delegate (SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = CreateCommand(transaction, oQuery.Text))
				{
					oQuery.ApplyParametersToCmd(cmd);

					using (IDataReader reader = TryExecuteReader(cmd))
					{
						while (reader.Read())
						{
							string name = Convert.ToString(reader["DisplayName"]);
							EventsSummary stat = new EventsSummary();
							stat.TotalErrorCount = Convert.ToInt32(reader["ErrorCount"]);
							stat.TotalWarningCount = Convert.ToInt32(reader["WarningCount"]);
							info.Add(name, stat);
						}
					}
				}
			});

			return info;
		}

		/// <summary>
		/// Computes the checksum under which an event is stored: the UTF-16 bytes of the event id's
		/// decimal text are hashed, and the first four result bytes are read as an int. The reset
		/// comes first so data from a previous call is not included.
		/// </summary>
		private int GetCrc32(EventId eventId)
		{
			_crc32.ResetChecksum();
			string eventIdString = ((int)eventId).ToString();
			_crc32.AddData(Encoding.Unicode.GetBytes(eventIdString));
			return BitConverter.ToInt32(_crc32.GetResult(), 0);
		}

		/// <summary>
		/// Returns an empty list without querying when no instances are given. Each EventId is
		/// turned into its stored checksum, then SelectErrors_Body runs with a filter that excludes
		/// repaired rows but not dismissed ones; dismissed rows have Count 0, so they add nothing
		/// to the totals.
		/// </summary>
		public List<ErrorItem> GetActiveErrorsById(int[] instanceIds, HistoryRange range, params EventId[] events)
		{
			if (instanceIds == null || instanceIds.Length == 0)
				return new List<ErrorItem>();

			List<ErrorItem> errors = null;
			string[] listCodes = Array.ConvertAll(events, delegate (EventId e) { return GetCrc32(e).ToString(); });

			ExecuteInTransaction(delegate (SqlCeTransaction oTransaction)
			{
				string dbCondition;
				dbCondition = GetDbCondition(instanceIds, "e2d.", oTransaction);

				string sConditions = string.Format(@"e2d.crc32 in ({0}) and e2d.WasRepaired = 0 and {1}",
					string.Join(",", listCodes), dbCondition);
				errors = SelectErrors_Body(range, sConditions, oTransaction);
			});

			return errors;
		}

		protected override string TableName
		{
			get { return "Errors"; }
		}
	}

}
