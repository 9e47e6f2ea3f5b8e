/*
 * Stores one email settings record in the EmailSettings table and reads it back. Apply runs a
 * Delete with an empty filter and then an Insert inside a single transaction. The Insert always
 * writes Id 1 and Status 1. Select either opens its own transaction or uses the caller's. It maps
 * the first row found and falls back to TransEmailSettings.CreateDefault when no row exists.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DAL.Factories
{
	public class EmailSettingsFactory : BaseDbFactory
	{
		public EmailSettingsFactory(SyncCeEngine connection)
			: base(connection)
		{
		}

		/// <summary>
		/// Delete and Insert receive the same transaction object, so both steps belong to one unit
		/// of work. Reordering them would remove the newly inserted row.
		/// </summary>
		public void Apply(TalreRix.SharedLocalBLL.DAL.TransEmailSettings settings)
		{
			ExecuteInTransaction(delegate(SqlCeTransaction oTransaction)
			{
				Delete(string.Empty, oTransaction);

				Insert(settings, oTransaction);
			});
		}

		private void Insert(TalreRix.SharedLocalBLL.DAL.TransEmailSettings settings, SqlCeTransaction transaction)
		{

			// Only DeliveryMode, SmtpSettings and DefaultEmailList come from the settings object.
			// Id and Status are fixed at 1, and DateCreated is stamped in UTC at insert time.
			string sSafeSql = @"
INSERT INTO [EmailSettings]
(
	 [Id]
    ,[Status]
	,[DateCreated]
    ,[DeliveryMode]
    ,[SmtpSettings]
	,[DefaultEmailList]
)
VALUES
(
	 @Id
    ,@Status
    ,@DateCreated
    ,@DeliveryMode
    ,@SmtpSettings
    ,@DefaultEmailList
)
";

			using (IDbCommand cmd = CreateCommand(transaction, sSafeSql))
			{
				AddParameterWithValue(cmd, "@Id", 1);
				AddParameterWithValue(cmd, "@Status", 1);
				AddParameterWithValue(cmd, "@DateCreated", DateTime.UtcNow);
				AddParameterWithValue(cmd, "@DeliveryMode", settings.DeliveryMode);
				// Null SmtpSettings or DefaultEmailList values are written as empty strings, not
				// as database nulls.
				AddParameterWithValue(cmd, "@SmtpSettings", settings.SmtpSettings ?? string.Empty);
				AddParameterWithValue(cmd, "@DefaultEmailList", settings.DefaultEmailList ?? string.Empty);

				TryExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// This overload wraps the transactional Select in its own transaction and returns what
		/// that call produced.
		/// </summary>
		public TalreRix.SharedLocalBLL.DAL.TransEmailSettings Select()
		{
			TalreRix.SharedLocalBLL.DAL.TransEmailSettings oSettings = null;

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				oSettings = Select(transaction);
			});

			return oSettings;
		}

		/// <summary>
		/// Only the first row of SELECT * is used. When the table is empty, the default settings
		/// from CreateDefault are returned instead of null.
		/// </summary>
		public TalreRix.SharedLocalBLL.DAL.TransEmailSettings Select(SqlCeTransaction transaction)
		{
			TalreRix.SharedLocalBLL.DAL.TransEmailSettings oSettings = null;

			string sSql = string.Format("SELECT * FROM [{0}]", TableName);
			using (IDbCommand cmd = CreateCommand(transaction, sSql))
			using (IDataReader reader = TryExecuteReader(cmd))
			{
				if (reader.Read())
				{
					oSettings = ReadSettings(reader);
				}
				else
				{
					// if there are no settings then just create default ones
					oSettings = TalreRix.SharedLocalBLL.DAL.TransEmailSettings.CreateDefault();
				}
			}

			return oSettings;
		}

		/// <summary>
		/// Only three columns are mapped. Id, Status and DateCreated are not carried into the
		/// returned object.
		/// </summary>
		private TalreRix.SharedLocalBLL.DAL.TransEmailSettings ReadSettings(IDataReader reader)
		{
			TalreRix.SharedLocalBLL.DAL.TransEmailSettings settings = new TalreRix.SharedLocalBLL.DAL.TransEmailSettings
			{
				DeliveryMode = Convert.ToInt32(reader["DeliveryMode"]),
				SmtpSettings = Convert.ToString(reader["SmtpSettings"]),
				DefaultEmailList = Convert.ToString(reader["DefaultEmailList"])
			};

			return settings;
		}


		protected override string TableName
		{
			get
			{
				return "EmailSettings";
			}
		}
	}
}
