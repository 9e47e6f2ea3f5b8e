/*
 * Ensures ConfigurationItems.Value is ntext not null and records version 2.9 in one transaction.
 * The check runs the same way as in the 2.8 step, so a column that is already ntext is left alone.
 */
using System;
using System.Data.SqlServerCe;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    #region version 2.9
    internal class UpgraderTo29 : BaseUpdater, IOneStepUpgrader
    {
        public UpgraderTo29(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        /// <summary>
        /// Returns an empty string after committing, or the exception message and stack trace after
        /// rolling back.
        /// </summary>
        public string Execute()
        {
            SqlCeTransaction transaction = Connection.BeginTransaction();
            try
            {
                UpgradeConfigItems_Value(transaction);
                UpdateVersion(transaction);
            }
            catch (Exception exception)
            {
                transaction.Rollback();
                return exception.Message + "\r\n" + exception.StackTrace;
            }

            transaction.Commit();
            return string.Empty;
        }

        private void UpgradeConfigItems_Value(SqlCeTransaction transaction)
        {
            string sqlText = "select DATA_TYPE from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ConfigurationItems' and COLUMN_NAME = 'Value'";
            object oResult = ExecuteScalar(sqlText, transaction);
            // Missing column metadata is treated as an error, which sends Execute to rollback.
            if (oResult == null || oResult is DBNull)
                throw new NullReferenceException("oResult");
            string type = (string)oResult;
            // The type name is compared without regard to case, so "NTEXT" also skips the alter.
            if (string.Compare(type, "ntext", true) != 0)
            {
                sqlText = "alter table ConfigurationItems alter column Value ntext not null";
                ExecuteScript(sqlText, transaction);
            }
        }
    }
    #endregion
}
