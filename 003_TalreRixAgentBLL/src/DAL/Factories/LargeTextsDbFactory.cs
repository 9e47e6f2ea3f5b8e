/*
 * Stores text values in the LargeTexts table keyed by an integer hash, and writes a row only when
 * no row with that hash exists yet. Save looks the hash up through SelectByHashCode and calls
 * Insert only when nothing is found. Insert then reads the generated identity into the object's
 * Id. Every statement runs on the transaction the caller passes in.
 */
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL.DAL;
using System;
using System.Data;

namespace TalreRix.AgentBLL.DAL.Factories
{
	public class LargeTextsDbFactory : BaseDbFactory
	{
		public LargeTextsDbFactory(SyncCeEngine connection)
			: base(connection)
		{
		}

		protected override string TableName
		{
			get
			{
				return "LargeTexts";
			}
		}

		public void Insert(TalreRix.SharedLocalBLL.DAL.LargeTextsDb textObject, SqlCeTransaction transaction)
		{
			var safeSql = @"
insert into LargeTexts
(
	[Hash],
	[Type],
	[Value]
)
values
(
	@Hash,
	@Type,
	@Value
)";
			using (IDbCommand cmd = CreateCommand(transaction, safeSql))
			{
				AddParameterWithValue(cmd, "@Hash", textObject.Hash);
				AddParameterWithValue(cmd, "@Type", textObject.Type);
				AddParameterWithValue(cmd, "@Value", textObject.Value);
				TryExecuteNonQuery(cmd);

				cmd.CommandText = "SELECT @@IDENTITY";
				textObject.Id = Convert.ToInt32(TryExecuteScalar(cmd));
			}
		}

		/// <summary>
		/// When a row with the same hash already exists, nothing is written and textObject.Id is
		/// left unchanged. The existing row's Id is not copied back.
		/// </summary>
		public void Save(TalreRix.SharedLocalBLL.DAL.LargeTextsDb textObject, SqlCeTransaction transaction)
		{
			TalreRix.SharedLocalBLL.DAL.LargeTextsDb oObject = SelectByHashCode(textObject.Hash, transaction);
			if (oObject == null)
			{
				Insert(textObject, transaction);
			}
		}

		private string GetColumnList()
		{
			return "[Id], [Hash], [Type], [Value]";
		}

		private LargeTextsDb SelectByHashCode(int hash, SqlCeTransaction transaction)
		{

			// The int hash is formatted straight into the WHERE clause. For example, hash -42
			// gives "where Hash = -42".
			string safeSql = string.Format("SELECT {0} FROM [LargeTexts] l where Hash = {1}", GetColumnList(), hash);
			using (IDbCommand cmd = CreateCommand(transaction, safeSql))
			using (IDataReader reader = TryExecuteReader(cmd))
			{
				if (reader.Read())
				{
					LargeTextsDb oDb = ReadDbInfo(reader);
					return oDb;
				}
			}
			return null;
		}

		private LargeTextsDb ReadDbInfo(IDataReader reader)
		{
			LargeTextsDb oDb = new LargeTextsDb
			{
				Id = Convert.ToInt32(reader["Id"]),
				Hash = Convert.ToInt32(reader["Hash"]),
				Type = (LargetTextType)Convert.ToByte(reader["Type"]),
				Value = Convert.ToString(reader["Value"])
			};
			return oDb;
		}
	}
}
