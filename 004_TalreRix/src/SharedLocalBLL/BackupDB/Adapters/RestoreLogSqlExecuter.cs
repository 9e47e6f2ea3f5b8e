/*
 * Builds the RESTORE LOG statement for a transaction log restore; apart from the statement and the
 * backup type, all behaviour comes from RestoreSqlExecuter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TalreRix.AgentBLL.BackupDB.Adapters;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.BackupDB.Adapters
{
    /// <summary>
    /// Выполняет восстановление резервной копии журнала транзакций
    /// </summary>
    class RestoreLogSqlExecuter : RestoreSqlExecuter
    {
        protected override RevBackupType BackupType
        {
            get { return RevBackupType.TransactionLog; }
        }

        /// <summary>
        /// Создает объект.
        /// </summary>
        public RestoreLogSqlExecuter(SqlConnection conn, RestoringSettings settings, IErrorManager errorManager)
            : base(conn, settings, null, errorManager)
        {
        }


        /// <summary>
        /// Возвращает команду, которую нужно выполнить.
        /// Например, sql текст (если это такая команда).
        /// </summary>
        public override string GetCommand(List<string> deviceNames)
        {
            // The database name stays the @databasename placeholder, and the devices are joined
            // with commas as given.
            string sqlCommand = string.Format("RESTORE LOG @databasename FROM {0} ",
                                              string.Join(",", deviceNames.ToArray()));
            var settingsParams = new List<string>();
            string recoveryType = GetRecoveryType();
            // The recovery option is always added first, so the statement always ends with a WITH
            // clause.
            settingsParams.Add(recoveryType);
            if (_Settings.DataFiles != null && _Settings.DataFiles.Length > 0)
            {
                foreach (BackupFileInfoForRestore fileInfo in _Settings.DataFiles)
                {
                    string fileName = fileInfo.GetNewFileName();
                    // Each data file in the settings gets a move clause with its quotes doubled,
                    // e.g. the logical name a'b becomes 'a''b'.
                    var moveSettingsString = string.Format("move '{0}' to '{1}'", EscapeQuotes(fileInfo.LogicalName), EscapeQuotes(fileName));
                    settingsParams.Add(moveSettingsString);
                }
            }

            // In this class BackupType is TransactionLog, so only UseStopSettings decides; at most
            // one stop option is added, checked in the order StopAt, StopAtMark, StopBeforeMark.
            if (BackupType != RevBackupType.Differential && _Settings.UseStopSettings)
            {
                if (!string.IsNullOrEmpty(_Settings.StopAt))
                {
                    // Surrounding single quotes are trimmed before escaping, so 't1' and t1 both
                    // give STOPAT = 't1'.
                    settingsParams.Add("STOPAT = '"+ EscapeQuotes(_Settings.StopAt.Trim(new []{'\''})) +"'");
                }
                else if (!string.IsNullOrEmpty(_Settings.StopAtMark))
                {
                    settingsParams.Add("STOPATMARK = '"+ _Settings.StopAtMark.Replace("'", "''")+"'");
                }
                else if (!string.IsNullOrEmpty(_Settings.StopBeforeMark))
                {
                    settingsParams.Add("STOPBEFOREMARK = '" + _Settings.StopBeforeMark.Replace("'", "''") + "'");
                }
            }
            //STOPAT = 'date_time', STOPATMARK = 'mark_name' [ AFTER datetime ] | STOPBEFOREMARK = 'mark_name' [ AFTER datetime ]
            if (settingsParams.Count > 0)
                sqlCommand += " WITH " + string.Join(", ", settingsParams.ToArray());
            // E.g. devices {d1}, recovery option R, one file L1 moved to N1 and StopAtMark m give
            // RESTORE LOG @databasename FROM d1  WITH R, move 'L1' to 'N1', STOPATMARK = 'm'.
            return sqlCommand;
        }

        /// <summary>
        /// Экранирует одинарные кавычки для строкового литерала sql.
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            // Null passes through as null; each single quote becomes two.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
