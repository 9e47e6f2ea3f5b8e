/*
 * Restores a database from virtual devices with a RESTORE statement built from RestoringSettings.
 * InitializeExecuter also reads the server's data root from the registry into DefaultBackupPath.
 * Start builds the statement through GetCommand and begins it asynchronously. End_body waits for
 * it and leaves exceptions to the base End, which logs them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB.Adapters
{
    class RestoreSqlExecuter : BaseSqlExecuter
    {
        /// <summary>
        /// Data root read by ExecuteDefaultBackupDir with a Data folder appended; it stays null if
        /// the registry query returns no row.
        /// </summary>
        private string DefaultBackupPath;
        protected readonly RestoringSettings _Settings;

        protected virtual RevBackupType BackupType
        {
            get { return RevBackupType.Full; }
        }

        public RestoreSqlExecuter(SqlConnection conn, RestoringSettings settings, ITransferDatabaseInfo transferInfo, IErrorManager errorManager)
            : base(conn, transferInfo, errorManager)
        {
            _Settings = settings;
        }

        public override void Start(List<string> deviceNames)
        {
            base.Start(deviceNames);

            _AsyncResult = _Command.BeginExecuteNonQuery();
        }
        // ожидание завершения
        protected override void End_body()
        {
            _Command.EndExecuteNonQuery(_AsyncResult);
        }

        public override string GetCommand(List<string> deviceNames)
        {
            // The recovery option is always added below, so the WITH clause is always present.
            // Example: with only Replace and Recovery set, the result is RESTORE DATABASE
            // @databasename FROM VIRTUAL_DEVICE='d1'  WITH REPLACE, RECOVERY.
            string q = string.Format("RESTORE DATABASE @databasename FROM {0} ", string.Join(",", deviceNames.ToArray()));


            List<string> options = new List<string>();
            if (_Settings.Replace)
            {
                options.Add("REPLACE");
            }
            string recovery = GetRecoveryType();
            options.Add(recovery);

            if (_Settings.KeepReplication)
            {
                options.Add("KEEP_REPLICATION");
            }
            if (_Settings.RestrictedUser)
            {
                options.Add("RESTRICTED_USER");
            }

            if (_Settings.DataFiles != null && _Settings.DataFiles.Length > 0)
            {
                foreach (BackupFileInfoForRestore dataFile in _Settings.DataFiles)
                {
                    string newFileName = dataFile.GetNewFileName();
                    // Each listed data file becomes a MOVE option; single quotes in the logical
                    // and new names are doubled so they stay inside their literals.
                    options.Add(string.Format("move '{0}' to '{1}'", EscapeLiteral(dataFile.LogicalName), EscapeLiteral(newFileName)));
                }
            }

            if (_Settings.UseStopSettings)
            {
                if (!string.IsNullOrEmpty(_Settings.StopAt))
                {
                    // Surrounding single quotes are trimmed before the inner ones are doubled, so
                    // a value given as 'x' is not quoted twice.
                    options.Add("STOPAT = '" + _Settings.StopAt.Trim('\'').Replace("'", "''") + "'");
                }
                if (!string.IsNullOrEmpty(_Settings.StopAtMark))
                {
                    options.Add("STOPATMARK = '" + _Settings.StopAtMark.Replace("'", "''") + "'");
                }
                if (!string.IsNullOrEmpty(_Settings.StopBeforeMark))
                {
                    options.Add("STOPBEFOREMARK = '" + _Settings.StopBeforeMark.Replace("'", "''") + "'");
                }
            }


            if (options.Count > 0)
            {
                q += " WITH " + string.Join(", ", options.ToArray());
            }

            return q;
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds an unused file path under DefaultBackupPath by trying the logical name, then
        /// name1, name2 and so on until no such file exists; with db and db1 taken, it returns db2.
        /// </summary>
        private string GetFileName(string logicalName, string extention)
        {
            string res = string.Empty;
            string end = string.Empty;
            int index = 1;
            do
            {
                res = logicalName + end;
                res = Path.Combine(DefaultBackupPath, res);
                end = index.ToString();
                ++index;
            } while (File.Exists(res));
            return res;
        }


        public override void InitializeExecuter(ConfigurationBackup config)
        {
            base.InitializeExecuter(config);
            ExecuteDefaultBackupDir();
        }

        private void ExecuteDefaultBackupDir()
        {
            // The registry value comes back in the result's Data column, which is read below.
            string qExplain = @" exec master..xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\Setup', N'SQLDataRoot'";

            SqlCommand cmd = new SqlCommand(qExplain, _Connection);

            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                if (dr.Read())
                {
                    DefaultBackupPath = Path.Combine(dr["Data"].ToString(), "Data");
                }
            }
        }

        protected string GetRecoveryType()
        {
            // Any mode not listed, including NoRecovery, maps to NORECOVERY; Standby puts its undo
            // file path in quotes with single quotes doubled.
            switch (_Settings.RecoveryMode)
            {
                case RestoreRecoveryType.Recovery:
                    return "RECOVERY";
                case RestoreRecoveryType.Standby:
                    return string.Format("STANDBY = '{0}'", EscapeLiteral(_Settings.StandbyFile));
                case RestoreRecoveryType.NoRecovery:
                default:
                    return "NORECOVERY";
            }

        }


    }
}
