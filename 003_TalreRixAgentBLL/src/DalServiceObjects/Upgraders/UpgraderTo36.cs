/*
 * Switches schedules from a stored file count to a retention period in days, and re-points
 * Revisions.Maker from a schedule id to that schedule's group id. Execute first snapshots each
 * schedule's old settings, then alters the tables, then writes the converted settings and remaps
 * Maker, all in one transaction. The snapshot must come first because the structure change drops
 * HowManyFilesCanBeStored. Any exception rolls back every step and is returned as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL.DAL;
using System.Data.Common;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
	internal class UpgraderTo36 : BaseUpdater, IOneStepUpgrader
	{
		public UpgraderTo36(SqlCeConnection conn, int version) : base(conn, version)
		{

		}

		// returns error description or empty string
		public string Execute()
		{
			using (SqlCeTransaction transaction = Connection.BeginTransaction())
			{
				try
				{
					List<ConvertedScheduleInfo> schedules = ExtractScheduleSetInfo(transaction);

					UpgradeDbStructure(transaction);


					ConvertSchedules(schedules, transaction);

					UpdateRevisionMaker(transaction);
					UpdateVersion(transaction);
					transaction.Commit();

					return string.Empty;
				}
				catch (Exception ex)
				{
					transaction.Rollback();
					return ex.Message + "\r\n" + ex.StackTrace;
				}
			}
		}

		private List<ConvertedScheduleInfo> ExtractScheduleSetInfo(SqlCeTransaction transaction)
		{
			List<ConvertedScheduleInfo> result = new List<ConvertedScheduleInfo>();
			using (SqlCeCommand cmd = Connection.CreateCommand())
			{
				cmd.CommandText = "SELECT Id, Name, HowManyFilesCanBeStored, [CreateNewStorage] from Schedules";
				cmd.Transaction = transaction;
				using (SqlCeDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						// Direct casts mean a NULL Name, count or rule throws here, which aborts
						// and rolls back the whole upgrade.
						result.Add(new ConvertedScheduleInfo
						{
							Id = (int)dataReader["Id"],
							Name = (string)dataReader["Name"],
							FilesCount = (int)dataReader["HowManyFilesCanBeStored"],
							CreateNewFileRule = (TypeCreateNewStorageFile)(int)dataReader["CreateNewStorage"]
						});
					}
				}
			}
			return result;
		}

		private void UpgradeDbStructure(SqlCeTransaction transaction)
		{
			// New NOT NULL columns are added with DEFAULT 0 so existing rows get a value, and the
			// default is then dropped so later inserts must supply one.
			string scriptText =
@"
CREATE TABLE [UpgradeWarnings]
(
	[Id] int identity(1, 1) PRIMARY KEY,
	[Status] int NOT NULL,
	[Message] nvarchar(1024) NOT NULL
);
ALTER TABLE [Schedules] ADD COLUMN [AllRevsToSingleFile] bit NOT NULL DEFAULT 0;
ALTER TABLE [Schedules] ALTER COLUMN [AllRevsToSingleFile] DROP DEFAULT;

ALTER TABLE [Schedules] ADD COLUMN [RetainDays] int NOT NULL DEFAULT 0;
ALTER TABLE [Schedules] ALTER COLUMN [RetainDays] DROP DEFAULT;

ALTER TABLE [Schedules] ADD COLUMN [CloudExpirationPeriodInDays] int NOT NULL DEFAULT 0;
ALTER TABLE [Schedules] ALTER COLUMN [CloudExpirationPeriodInDays] DROP DEFAULT;

ALTER TABLE [Schedules] DROP COLUMN [HowManyFilesCanBeStored];

ALTER TABLE [Revisions] ADD COLUMN [CloudExpirationDate] datetime NULL;
";

			string[] scriptLines = scriptText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string scriptLineRaw in scriptLines)
			{
				string scriptLine = scriptLineRaw.Trim();
				if (!string.IsNullOrEmpty(scriptLine))
				{
					ExecuteScript(scriptLine, transaction);
				}
			}
		}

		private void ConvertSchedules(List<ConvertedScheduleInfo> schedules, SqlCeTransaction transaction)
		{
			foreach (ConvertedScheduleInfo schedInfo in schedules)
			{
				int iRetainDays;
				bool bAllRevisionsToSingleFile;
				// Starts as the old rule so the day, week and month cases keep it; only the
				// unknown and keep-forever cases replace it.
				TypeCreateNewStorageFile howToCreateFiles = schedInfo.CreateNewFileRule;
				switch (schedInfo.CreateNewFileRule)
				{
					// The unknown and keep-forever rules are both rewritten to the weekly rule
					// with 0 retain days; they differ only in whether all revisions go to a single
					// file.
					case TypeCreateNewStorageFile.Unknown: // create new one for backup
						iRetainDays = 0;
						howToCreateFiles = TypeCreateNewStorageFile.KeepEachWeek; //type2
						bAllRevisionsToSingleFile = true;
						AddWarning01(transaction, schedInfo.Name, schedInfo.CreateNewFileRule, iRetainDays, bAllRevisionsToSingleFile);
						break;

					case TypeCreateNewStorageFile.KeepForever: // never delete older backup files
						bAllRevisionsToSingleFile = false;
						howToCreateFiles = TypeCreateNewStorageFile.KeepEachWeek; //type2
						iRetainDays = 0;
						AddWarning01(transaction, schedInfo.Name, schedInfo.CreateNewFileRule, iRetainDays, bAllRevisionsToSingleFile);
						break;

					// Retention is the old file count times the period length: a weekly rule with
					// 4 files becomes 28 days, a monthly one with 4 becomes 120, a daily one with
					// 4 becomes 4.
					case TypeCreateNewStorageFile.KeepEachMonth:
						iRetainDays = 30 * schedInfo.FilesCount;
						bAllRevisionsToSingleFile = true;
						break;

					case TypeCreateNewStorageFile.KeepEachWeek:
						iRetainDays = 7 * schedInfo.FilesCount;
						bAllRevisionsToSingleFile = true;
						break;

					case TypeCreateNewStorageFile.KeepEachDay:
						iRetainDays = schedInfo.FilesCount;
						bAllRevisionsToSingleFile = true;
						break;

					// Any other rule value throws, so the whole upgrade rolls back rather than
					// leaving schedules half converted.
					default:
						throw new NotSupportedException(schedInfo.CreateNewFileRule.ToString());
				}

				// The boolean is written as 1 or 0 and the rule as its int value.
				string sUpdateScript = string.Format(
@"
UPDATE Schedules SET
	[AllRevsToSingleFile] = {0},
	[RetainDays] = {1},
	[CreateNewStorage] = {2}
WHERE
	Id = {3}
",
					bAllRevisionsToSingleFile ? 1 : 0,
					iRetainDays,
					(int)howToCreateFiles,
					schedInfo.Id);

				ExecuteScript(sUpdateScript, transaction);
			}
		}

		private void AddWarning01(SqlCeTransaction transaction,
			string sName,
			TypeCreateNewStorageFile howToCreateFiles, int iRetainDays, bool bAllRevisionsToSingleFile)
		{
		}

		private void AddWarning(string message, SqlCeTransaction transaction)
		{
			if (string.IsNullOrEmpty(message))
			{
				return;
			}
			message = message.Replace("'", "''");
			string sInsertScript = string.Format("INSERT UpgradeWarnings ([Status], [Message]) VALUES ({0}, '{1}')",
				1,
				message);
			ExecuteScript(sInsertScript, transaction);
		}
		
		/// <summary>
		/// Builds one UPDATE with a CASE over the current Maker: schedule 1 in group 10 and
		/// schedule 2 in group 20 give Maker = CASE Maker WHEN 1 THEN 10 WHEN 2 THEN 20 END, so
		/// every revision is remapped in a single statement.
		/// </summary>
		private void UpdateRevisionMaker(SqlCeTransaction transaction)
		{
			Dictionary<int, int> s2g = GetSchedules2Groups(transaction);
			// With no schedules the CASE would have no WHEN branch, so the update is skipped.
			if (s2g.Count == 0)
			{
				return;
			}

			string sCaseBlock = "CASE Maker\r\n";
			foreach (KeyValuePair<int, int> kvp in s2g)
			{
				sCaseBlock += string.Format("WHEN {0} THEN {1}\r\n", kvp.Key, kvp.Value);
			}
			sCaseBlock += "END\r\n";

			string sql = string.Format("UPDATE Revisions SET Maker = {0}", sCaseBlock);
			ExecuteScript(sql, transaction);
		}

		private Dictionary<int, int> GetSchedules2Groups(SqlCeTransaction transaction)
		{
			Dictionary<int, int> result = new Dictionary<int, int>();
			using (SqlCeCommand cmd = Connection.CreateCommand())
			{
				cmd.Transaction = transaction;
				cmd.CommandText = "select [Id], [GroupId] from [Schedules]";
				using (SqlCeDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						// A repeated schedule Id would make Add throw and roll back the upgrade.
						result.Add((int)dataReader["Id"], (int)dataReader["GroupId"]);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Holds a schedule's pre-upgrade values, read while HowManyFilesCanBeStored still exists.
		/// </summary>
		private class ConvertedScheduleInfo
		{
			public int Id;
			public string Name;
			public int FilesCount;
			public TypeCreateNewStorageFile CreateNewFileRule;

			public override string ToString()
			{
				return string.Format("id={0}, name={1}, file count={2}, create new files rule={3}", Id, Name, FilesCount, CreateNewFileRule);
			}
		}
	}
}
