/*
 * Stores the file set task settings in FileSet_Tasks. The passphrase is encrypted through
 * SettingsCrypter on every write and decrypted on every read. Save inserts when the task's Id is 0
 * or below and writes the new Id back to the task; otherwise it updates the row with the matching
 * Id. GetTask returns the first row the query yields, or null when the table is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;

namespace TalreRix.AgentBLL.DalFactories
{
	public class FileSetTasksDbFactory : BaseDbFactory
	{
		public FileSetTasksDbFactory(SyncCeEngine connection)
			: base(connection)
		{
		}

		protected override string TableName
		{
			get
			{
				return "FileSet_Tasks";
			}
		}

		#region Save

		public void Save(FileSetTask task)
		{
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				if (task.Id <= 0)
				{
					Insert(task, transaction);
				}
				else
				{
					Update(task, transaction);
				}
				return;
			});
		}

		/// <summary>
		/// DateCreated is stamped in UTC here and is set only on insert.
		/// </summary>
		private void Insert(FileSetTask task, System.Data.IDbTransaction transaction)
		{
			var oFields = new Dictionary<string, object>();

			oFields.Add("DateCreated", DateTime.UtcNow);
			oFields.Add("Compress", task.Compress);
			oFields.Add("Passphrase", SettingsCrypter.StringEncrypter.EncryptValue(task.Passphrase));
			oFields.Add("Template", task.Template);
			oFields.Add("RescanPeriod", task.RescanPeriod);
			oFields.Add("RescanPeriodType", (int)task.RescanPeriodType);
			oFields.Add("ExpireAfterDays", task.ExpireAfterDays);

			task.Id = Insert(transaction, oFields);
		}

		

		/// <summary>
		/// Writes the same fields as Insert except DateCreated, which keeps its original value. The
		/// passphrase is encrypted again on every update.
		/// </summary>
		private void Update(FileSetTask task, System.Data.IDbTransaction transaction)
		{

			Dictionary<string, object> oFields = new Dictionary<string, object>();
			oFields.Add("Compress", task.Compress);
			oFields.Add("Passphrase", SettingsCrypter.StringEncrypter.EncryptValue(task.Passphrase));
			oFields.Add("Template", task.Template);
			oFields.Add("RescanPeriod", task.RescanPeriod);
			oFields.Add("RescanPeriodType", (int)task.RescanPeriodType);
			oFields.Add("ExpireAfterDays", task.ExpireAfterDays);

			var oWhere = SqlQueryPart.CreateWhere("Id", task.Id);

			Update(oWhere, oFields, transaction);
		}

		#endregion

		#region GetTasks

		public FileSetTask GetTask()
		{
			

			// The query asks for a single row only, so GetTask never returns more than one task.
			string sSql = String.Format(@"SELECT TOP 1 * FROM {0}", TableName);
			FileSetTask oTask = null;

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (System.Data.IDbCommand cmd = CreateCommand(transaction, sSql))
				using (System.Data.IDataReader reader = cmd.ExecuteReader())
				{

					if (reader.Read())
					{
						oTask = (FileSetTask)FillInfo(reader);
					}
				}
			});
			return oTask;
		}

		#endregion // GetTasks

		#region Reader

		/// <summary>
		/// Decrypts Passphrase to mirror the encryption done in Insert and Update. RescanPeriodType
		/// is stored as an int and cast back to PeriodType.
		/// </summary>
		protected override object FillInfo(System.Data.IDataReader record)
		{
			return new FileSetTask
			{
				Id = Convert.ToInt32(record["Id"]),
				Compress = Convert.ToBoolean(record["Compress"]),
				Passphrase = SettingsCrypter.StringEncrypter.DecryptValue(Convert.ToString(record["Passphrase"])),
				Template = Convert.ToString(record["Template"]),
				RescanPeriod = Convert.ToInt32(record["RescanPeriod"]),
				RescanPeriodType = (PeriodType)Convert.ToInt32(record["RescanPeriodType"]),
				ExpireAfterDays = Convert.ToInt32(record["ExpireAfterDays"])
			};
		}

		#endregion // Reader
	}
}
