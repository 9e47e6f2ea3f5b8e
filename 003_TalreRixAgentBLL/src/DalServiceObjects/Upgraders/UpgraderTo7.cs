/*
 * Upgrades the local settings database by encrypting the stored GalviRen password item in
 * ConfigurationItems and then recording the new version, both inside one transaction. Execute
 * returns null on success, or returns the prepared error text after rolling back.
 */
using System;
using System.Data.SqlServerCe;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    class UpgraderTo7 : BaseUpdater, IOneStepUpgrader
    {
        private SettingsCrypter _SettingsCrypter = new SettingsCrypter();

        public UpgraderTo7(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        /// <summary>
        /// encrypt the stored cloud password and update database version
        /// </summary>
        public string Execute()
        {
            // The commit comes only after both the password update and UpdateVersion succeed, so a
            // failure at any step leaves the version unchanged.
            SqlCeTransaction transaction = Connection.BeginTransaction();
            string error = null;

            using (SqlCeCommand command = Connection.CreateCommand())
            {
                try
                {
                    command.CommandText = string.Format("select value from ConfigurationItems where Id = {0}",
                        AgentConfigListTypes.GalviRenPassword.GetHashCode());
                    // The cast yields null when no row matches, but a DBNull value fails the cast
                    // and ends in the catch.
                    string password = (string)command.ExecuteScalar();

                    password = _SettingsCrypter.EncryptValue(password);

                    // The item Id is the enum's integer code formatted into the SQL, and only the
                    // new value is passed as a parameter.
                    command.CommandText = string.Format("update ConfigurationItems set value = @Value where Id = {0}",
                            AgentConfigListTypes.GalviRenPassword.GetHashCode());
                    // A null result from encryption is stored as an empty string.
                    command.Parameters.AddWithValue("@Value", password ?? string.Empty);

                    command.Transaction = transaction;
                    command.ExecuteNonQuery();

                    UpdateVersion(transaction);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // The rollback undoes the password write and the version change together.
                    error = ErrorManager.PrepareErrorText(ex, string.Empty);
                }
            }

            return error;
        }
    }
}
