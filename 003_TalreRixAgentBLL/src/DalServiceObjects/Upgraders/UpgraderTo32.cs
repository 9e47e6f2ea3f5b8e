/*
 * Sets Revisions.Maker, per database, to a schedule id found through that database's server, after
 * making the column a non-null int. Execute runs the column change, the Maker fill and the version
 * update in one transaction and commits only if all three succeed. Any exception rolls everything
 * back and is returned as message plus stack trace instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
	internal class UpgraderTo32: BaseUpdater, IOneStepUpgrader
	{
		public UpgraderTo32(SqlCeConnection conn, int version) : base(conn, version)
		{

		}

		// returns error description or empty string
		public string Execute()
		{
			using (SqlCeTransaction transaction = Connection.BeginTransaction())
			{
				try
				{
					UpgradeSchema(transaction);
					Update_Revisions_Maker(transaction);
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


		private void UpgradeSchema(SqlCeTransaction transaction)
		{
			string scriptText =
@"
alter table Revisions alter column Maker int not null;
";

			// Statements are split on ';' and blank pieces are skipped, so no statement here may
			// contain a semicolon inside a literal.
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

		private void Update_Revisions_Maker(SqlCeTransaction transaction)
		{
			string sql = 
@" 
select distinct sch.Id as ScheduleId, r.DatabaseId
from revisions r
inner join databases d on r.databaseId = d.id
inner join SqlServers s on d.InstanceId = s.id
left join Schedules sch on sch.InstanceId = s.Id
";


			Dictionary<int, int> r2m = new Dictionary<int, int>(); // key: databaseid, value: makerid

			using (SqlCeCommand cmd = Connection.CreateCommand())
			{
				cmd.Transaction = transaction;
				cmd.CommandText = sql;
				using (SqlCeDataReader dataReader = cmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						int dbId = Convert.ToInt32(dataReader["DatabaseId"]);
						int schId;
						object schIdObj = dataReader["ScheduleId"];
						if (schIdObj is DBNull || schIdObj == null)
						{
							schId = 0;
						}
						else
						{
							schId = Convert.ToInt32(schIdObj);
						}
						// The first schedule read for a database wins: if database 5 comes back
						// with schedules 3 and 7, Maker takes whichever the reader returned first,
						// and a database whose server has no schedule gets 0.
						if (!r2m.ContainsKey(dbId))
						{
							r2m.Add(dbId, schId);
						}
					}
				}
				// The reader's using block has ended, so the same command object can be reused for
				// one UPDATE per database.
				foreach (KeyValuePair<int,int> kvp in r2m)
				{
					cmd.CommandText = string.Format("UPdate Revisions SET Maker = {0} WHERE DatabaseId = {1}", kvp.Value, kvp.Key);
					cmd.ExecuteNonQuery();
				}
			}
		}
	}
}
