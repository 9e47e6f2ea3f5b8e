/*
 * Runs one upgrade step given as SQL text on an open SQL Server Compact connection. Execute splits
 * the script on semicolons, runs each statement through a reader in a single transaction, then
 * writes Version into ConfigurationItems and commits. If anything fails, it records the target
 * version and the failing statement on the exception, rolls back and returns the error text. It
 * returns null on success. NeedShrink is taken from the first row of the statements' results.
 */
using System;
using System.Data.SqlServerCe;

using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL.DalServiceObjects
{
    public class SdfScriptExecutor : IOneStepUpgrader
    {
        public int Version;

        public bool NeedShrink { get; private set; }

        private readonly string Script;

        private readonly SqlCeConnection Connection;

        /// <summary>
        /// The connection must already be open, because Execute calls BeginTransaction on it
        /// straight away.
        /// </summary>
        public SdfScriptExecutor(SqlCeConnection connection, string script, int version)
        {
            Connection = connection;
            Script = script;
            Version = version;
        }

        public string Execute()
        {
            var transaction = Connection.BeginTransaction();
            string errorStr = null;
            using (var cmd = Connection.CreateCommand())
            {
                try
                {
                    cmd.Transaction = transaction;
                    // Every ';' ends a statement, so no single statement may contain a semicolon,
                    // even inside a string literal. Blank pieces left over after trimming are
                    // skipped below.
                    var lines = Script.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    foreach (var line in lines)
                    {
                        cmd.CommandText = line.Trim();
                        if (cmd.CommandText.Length == 0)
                        {
                            continue;
                        }
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Every statement that returns a row overwrites the flag. A row
                                // without a NeedShrink column yields false, so a later plain
                                // SELECT resets a true set by an earlier statement.
                                NeedShrink = Convert.ToBoolean(ReadUpdateProperties(reader, "NeedShrink", false));
                            }
                        }
                    }

                    UpdateVersion(transaction);
                    transaction.Commit();
                }
                catch (Exception exc)
                {
                    // cmd.CommandText still holds the statement that failed, or the last one run
                    // if the version update failed.
                    exc.Data.Add("ToVersion", Version);
                    exc.Data.Add("Command", cmd.CommandText);
                    errorStr = ErrorManager.PrepareErrorText(exc, string.Empty);
                    transaction.Rollback();
                }
            }
            return errorStr;
        }

        /// <summary>
        /// Returns the default when reading the column throws, for example when the result set has
        /// no column of that name.
        /// </summary>
        private object ReadUpdateProperties(SqlCeDataReader reader, string propertyName, object defaultValue)
        {
            try
            {
                return reader[propertyName];
            }
            catch
            {
                return defaultValue;
            }
        }

        private void UpdateVersion(SqlCeTransaction trans)
        {
            using (SqlCeCommand cmd = Connection.CreateCommand())
            {
                // Writes the target version as text into the ConfigurationItems row whose Id is
                // ScriptParameters.CurrentVersion, in the same transaction as the script.
                cmd.CommandText = string.Format("update ConfigurationItems set value = '{0}' where Id = {1}", Version, (int)ScriptParameters.CurrentVersion);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
