/*
 * Stores file records in the Files table, each with a database id, a file name and a passphrase
 * kept encrypted through StringEncrypter. Save treats the file name as the key: it looks a row up
 * with Select, then calls Update with the found id or Insert. Insert reads back the new identity,
 * so fileInfo.Id is set afterwards in both cases. Select decrypts passphrases on the way out, and
 * SelectAll wraps it in its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.SharedLocalBLL.DAL;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;

namespace TalreRix.AgentBLL.DAL.Factories
{
    public class FilesDbFactory : BaseDbFactory
    {
        public FilesDbFactory(SyncCeEngine connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Single quotes in the name are doubled before it goes into the filter, so a'b becomes
        /// 'a''b'. A null name is searched as empty, and only the first match is used.
        /// </summary>
        public int Save(FileStorageInfo fileInfo, SqlCeTransaction transaction)
        {
            List<FileStorageInfo> files = Select(1, "WHERE FileName = '" + (fileInfo.FileName ?? string.Empty).Replace("'", "''") + "'", transaction);

            if (files != null && files.Count > 0)
            {
                fileInfo.Id = files[0].Id;
                Update(fileInfo, transaction);
            }
            else
            {
                Insert(fileInfo, transaction);
            }

            return fileInfo.Id;
        }

        private void Insert(FileStorageInfo fileInfo, SqlCeTransaction transaction)
        {
            const string query =
@"INSERT INTO [Files](DateCreated, [DatabaseId], [FileName], [PassPhrase]) VALUES (@DateCreated, @DatabaseId, @FileName, @PassPhrase) ";

            using (IDbCommand cmd = CreateCommand(transaction, query))
            {
                // DateCreated is set only on insert, in UTC, and Update leaves it untouched.
                AddParameterWithValue(cmd, "@DateCreated", DateTime.UtcNow);
                AddParameterWithValue(cmd, "@DatabaseId", fileInfo.DatabaseId);
                AddParameterWithValue(cmd, "@FileName", fileInfo.FileName);
                AddParameterWithValue(cmd, "@PassPhrase", TryGetValueForSql(StringEncrypter.EncryptValue(fileInfo.PassPhrase)));

                TryExecuteNonQuery(cmd);
                // The same command and transaction are reused, so SELECT @@IDENTITY returns the id
                // generated by the insert just above on this connection. That id is then written
                // back into fileInfo.
                cmd.CommandText = "SELECT @@IDENTITY";
                fileInfo.Id = Convert.ToInt32(TryExecuteScalar(cmd));
            }
        }

        private void Update(FileStorageInfo fileInfo, SqlCeTransaction transaction)
        {
            const string cmdText =
                "UPDATE [Files] SET [DatabaseId] = @DatabaseId, [FileName] = @FileName, [PassPhrase] = @PassPhrase WHERE Id = @Id";
            using (IDbCommand cmd = CreateCommand(transaction, cmdText))
            {
                AddParameterWithValue(cmd, "@Id", fileInfo.Id);
                AddParameterWithValue(cmd, "@DatabaseId", fileInfo.DatabaseId);
                AddParameterWithValue(cmd, "@FileName", fileInfo.FileName);
                // Here a null passphrase is encrypted as an empty string before binding.
                AddParameterWithValue(cmd, "@PassPhrase", StringEncrypter.EncryptValue(fileInfo.PassPhrase ?? string.Empty));

                TryExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// A top above zero adds TOP(n), so top 1 gives SELECT TOP(1) [Id], and so on. Zero or less
        /// returns every row. The where argument is raw SQL appended after the table name and must
        /// carry its own WHERE keyword, as Save's filter does.
        /// </summary>
        public List<FileStorageInfo> Select(int top, string where, SqlCeTransaction transaction)
        {
            string query = string.Format(@"SELECT {0} [Id], [DatabaseId], [FileName], [PassPhrase] FROM [Files]", top > 0 ? string.Format("TOP({0})", top) : string.Empty);
            if (!string.IsNullOrEmpty(where))
            {
                query += " " + where;
            }

            var list = new List<FileStorageInfo>();
            using (IDbCommand cmd = CreateCommand(transaction, query))
            {
                using (IDataReader dr = TryExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        var file = new FileStorageInfo();
                        // The direct casts expect non-null Id, DatabaseId and FileName. Only
                        // PassPhrase may be DBNull, which maps to null.
                        file.Id = (int)dr["Id"];
                        file.DatabaseId = (int)dr["DatabaseId"];
                        file.FileName = (string)dr["FileName"];
                        file.PassPhrase = dr["PassPhrase"] is DBNull ? null : StringEncrypter.DecryptValue((string)dr["PassPhrase"]);
                        list.Add(file);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The list is filled inside the transaction callback and returned after
        /// ExecuteInTransaction comes back.
        /// </summary>
        public List<FileStorageInfo> SelectAll()
        {
            List<FileStorageInfo> files = null;
            ExecuteInTransaction(transaction =>
                                     {
                                         files = Select(0, string.Empty, transaction);
                                     });
            return files;
        }

        protected override string TableName
        {
            get { return "Files"; }
        }
    }
}
