/*
 * Encrypts stored credentials in place, within a single SqlCe transaction, as the upgrade step to
 * schema version 15. It covers the cloud login configuration value and the secret columns of the
 * Revisions, Schedules and SqlServers tables. Execute runs the four encrypt helpers in a fixed
 * order, and the next one runs only after the previous one returns an empty string. Every helper
 * uses the same SettingsCrypter instance and the shared Connection. Each helper rolls back the
 * transaction itself when it fails, so Execute only passes that error text to the caller and never
 * commits.
 */
using System;
using System.Data.SqlServerCe;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    #region device version 1.2
    internal class UpgraderTo15 : BaseUpdater, IOneStepUpgrader
    {
        /// <summary>
        /// Id of the ConfigurationItems row holding the cloud login; it is used both to read the
        /// value and to write it back.
        /// </summary>
        private const int CloudLoginConfigId = 4;

        /// <summary>
        /// One crypter is shared by all helpers, so every column gets the same EncryptValue
        /// treatment.
        /// </summary>
        private SharedLocalBLL.Crypting.SettingsCrypter _SettingsCrypter = new SharedLocalBLL.Crypting.SettingsCrypter();

        public UpgraderTo15(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        /// <summary>
        /// Returns an empty string on success, because that is what the last helper returns, or the
        /// first helper's error text on failure. The version is updated and the commit made only
        /// when all four steps succeed.
        /// </summary>
        public string Execute()
        {
            SqlCeTransaction transaction = Connection.BeginTransaction();
            string result = null;

            result = EncryptCloudLogin(transaction);
            // A non-empty result means the helper has already rolled back, so returning here
            // leaves nothing to undo.
            if (false == string.IsNullOrEmpty(result))
                return result;

            result = EncryptRevisionsTable(transaction);
            if (false == string.IsNullOrEmpty(result))
                return result;

            result = EncryptScheduleTable(transaction);
            if (false == string.IsNullOrEmpty(result))
                return result;

            result = EncryptSqlServersTable(transaction);
            if (false == string.IsNullOrEmpty(result))
                return result;

            // Runs inside the same transaction, so the version number commits together with the
            // encrypted data or not at all.
            UpdateVersion(transaction);

            transaction.Commit();
            return result;
        }

        /// <summary>
        /// Reads the single cloud login value, encrypts it and writes it back under the same Id.
        /// Returns an empty string, or error text after rolling back.
        /// </summary>
        private string EncryptCloudLogin(SqlCeTransaction transaction)
        {
            using (SqlCeCommand command = Connection.CreateCommand())
            {
                try
                {
                    command.CommandText = string.Format("select value from ConfigurationItems where Id = {0}", CloudLoginConfigId);
                    // Convert.ToString turns a missing row (null) or DBNull into an empty string,
                    // so an empty value is still passed to EncryptValue.
                    string value = Convert.ToString(command.ExecuteScalar());

                    value = _SettingsCrypter.EncryptValue(value);

                    command.CommandText = "update ConfigurationItems set value = @value where Id = @id";
                    // A null result from the crypter is stored as an empty string rather than
                    // NULL.
                    command.Parameters.AddWithValue("@value", value ?? string.Empty);
                    command.Parameters.AddWithValue("@id", CloudLoginConfigId);

                    // The transaction is attached only before the update, so the write is part of
                    // the upgrade that Execute later commits.
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();

                    return string.Empty;
                }
                catch (Exception exception)
                {
                    // Rolling back here ends the shared transaction, which is why Execute must
                    // stop on any non-empty result.
                    transaction.Rollback();
                    return RepositoryBLL.Interfaces.ErrorManager.PrepareErrorText(exception, string.Empty);
                }
            }
        }

        /// <summary>
        /// Encrypts each non-empty Revisions passphrase, matching rows by Guid.
        /// </summary>
        private string EncryptRevisionsTable(SqlCeTransaction transaction)
        {
            using (SqlCeCommand command = Connection.CreateCommand())
            {
                try
                {
                    command.CommandText = "select [Guid], [Passphrase] from Revisions";
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        // The reader stays open while each row is updated through a separate
                        // command, so the select command is never reused during the loop.
                        while (reader.Read())
                        {
                            Guid guid = (Guid)reader["Guid"];
                            string value = Convert.ToString(reader["Passphrase"]);
                            // Empty or NULL passphrases are left as they are, unlike the Schedules
                            // and SqlServers helpers, which encrypt every value.
                            if (false == string.IsNullOrEmpty(value))
                            {
                                value = _SettingsCrypter.EncryptValue(value);
                                string text = "UPDATE Revisions SET [Passphrase] = @passphrase WHERE [Guid] = @guid";
                                using (SqlCeCommand commandUpdate = Connection.CreateCommand())
                                {
                                    commandUpdate.CommandText = text;
                                    commandUpdate.Parameters.AddWithValue("@passphrase", value ?? string.Empty);
                                    commandUpdate.Parameters.AddWithValue("@guid", guid);
                                    commandUpdate.Transaction = transaction;
                                    commandUpdate.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    return string.Empty;
                }
                catch (Exception exception)
                {
                    transaction.Rollback();
                    return RepositoryBLL.Interfaces.ErrorManager.PrepareErrorText(exception, string.Empty);
                }
            }
        }

        /// <summary>
        /// Encrypts login, password and passphrase on every Schedules row, keyed by InstanceId, in
        /// one update per row.
        /// </summary>
        private string EncryptScheduleTable(SqlCeTransaction transaction)
        {
            using (SqlCeCommand command = Connection.CreateCommand())
            {
                try
                {
                    command.CommandText = "select [InstanceId], [BackupLogin], [BackupPwd], [PassPhrase] from Schedules";
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int instanceId = (int)reader["InstanceId"];
                            string login = Convert.ToString(reader["BackupLogin"]);
                            string password = Convert.ToString(reader["BackupPwd"]);
                            string passphrase = Convert.ToString(reader["Passphrase"]);

                            // All three values are encrypted even when empty; for example, a NULL
                            // BackupLogin becomes "" first and is then passed to EncryptValue.
                            login = _SettingsCrypter.EncryptValue(login);
                            password = _SettingsCrypter.EncryptValue(password);
                            passphrase = _SettingsCrypter.EncryptValue(passphrase);

                            string text = "UPDATE Schedules SET [BackupLogin] = @login, [BackupPwd] = @password, [Passphrase] = @passphrase WHERE [InstanceId] = @instanceId";

                            using (SqlCeCommand commandUpdate = Connection.CreateCommand())
                            {
                                commandUpdate.CommandText = text;
                                commandUpdate.Parameters.AddWithValue("@login", login ?? string.Empty);
                                commandUpdate.Parameters.AddWithValue("@password", password ?? string.Empty);
                                commandUpdate.Parameters.AddWithValue("@passphrase", passphrase ?? string.Empty);
                                commandUpdate.Parameters.AddWithValue("@instanceId", instanceId);
                                commandUpdate.Transaction = transaction;
                                commandUpdate.ExecuteNonQuery();
                            }
                        }
                    }

                    return string.Empty;
                }
                catch (Exception exception)
                {
                    transaction.Rollback();
                    return RepositoryBLL.Interfaces.ErrorManager.PrepareErrorText(exception, string.Empty);
                }
            }
        }

        /// <summary>
        /// Encrypts Login and Password on every SqlServers row, keyed by Id. This is the last step
        /// before the version update.
        /// </summary>
        private string EncryptSqlServersTable(SqlCeTransaction transaction)
        {
            using (SqlCeCommand command = Connection.CreateCommand())
            {
                try
                {
                    command.CommandText = "select [Id], [Login], [Password] from SqlServers";
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int id = (int)reader["Id"];
                            string login = Convert.ToString(reader["Login"]);
                            string password = Convert.ToString(reader["Password"]);

                            login = _SettingsCrypter.EncryptValue(login);
                            // A null from the crypter is stored as an empty string further down,
                            // the same as in the other helpers.
                            password = _SettingsCrypter.EncryptValue(password);

                            string text = "UPDATE SqlServers SET [Login] = @login, [Password] = @password WHERE [Id] = @id";

                            using (SqlCeCommand commandUpdate = Connection.CreateCommand())
                            {
                                commandUpdate.CommandText = text;
                                commandUpdate.Parameters.AddWithValue("@login", login ?? string.Empty);
                                commandUpdate.Parameters.AddWithValue("@password", password ?? string.Empty);
                                commandUpdate.Parameters.AddWithValue("@id", id);
                                commandUpdate.Transaction = transaction;
                                commandUpdate.ExecuteNonQuery();
                            }                        
                        }
                    }

                    return string.Empty;
                }
                catch (Exception exception)
                {
                    transaction.Rollback();
                    return RepositoryBLL.Interfaces.ErrorManager.PrepareErrorText(exception, string.Empty);
                }
            }
        }
    }
    #endregion
}
