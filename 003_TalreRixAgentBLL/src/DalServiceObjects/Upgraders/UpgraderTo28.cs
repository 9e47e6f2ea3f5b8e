/*
 * Converts the legacy per-quota configuration rows into a single encrypted ProductInfo entry as
 * the 2.8 upgrade, all in one transaction. Execute first makes sure ConfigurationItems.Value is
 * ntext so it can hold long encrypted XML. Next it builds a ProductStateInfo from the quota and
 * SLA rows, deletes those rows, and inserts the encrypted XML under ProductInfoConfigId. Reading
 * must come before the delete, and the delete must come before the insert, because the insert
 * reuses an Id that the delete removes. Any exception rolls everything back and returns the
 * message and stack trace.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    #region version 2.8
    public class UpgraderTo28 : BaseUpdater, IOneStepUpgrader
    {
        /// <summary>
        /// These Ids are the ConfigurationItems rows read by GetQuota and SelectSLAState, and then
        /// removed by DeleteQuotaRecords.
        /// </summary>
        private const int SlaConfigId = 11;
        private const int ProductInfoConfigId = 12;
        private const int AgentsConfigId = 41;
        private const int InstancesConfigId = 42;
        private const int BackupStorageConfigId = 43;
        private const int TransfersConfigId = 44;
        private const int BackupFoldersConfigId = 45;

        private TalreRix.SharedLocalBLL.Crypting.SettingsCrypter _SettingsCrypter = new TalreRix.SharedLocalBLL.Crypting.SettingsCrypter();

        public UpgraderTo28(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        public string Execute()
        {
            SqlCeTransaction transaction = Connection.BeginTransaction();

            try
            {
                // Widening the column first ensures the insert at the end can store a value longer
                // than the previous column type allowed.
                UpgradeConfigItems_Value(transaction);

                // extract data
                ProductStateInfo state = GetProductState(transaction);

                // cleanup obsolete data
                DeleteQuotaRecords(transaction);

                // put data back
                InsertProductInfo(state, transaction);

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

        /// <summary>
        /// Reads the column's declared type and alters it to ntext not null only when it differs,
        /// case-insensitively, so a second run changes nothing. Missing metadata throws, which
        /// Execute turns into a rollback.
        /// </summary>
        private void UpgradeConfigItems_Value(SqlCeTransaction transaction)
        {
            string sqlText = "select DATA_TYPE from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = 'ConfigurationItems' and COLUMN_NAME = 'Value'";
            object oResult = ExecuteScalar(sqlText, transaction);
            if (oResult == null || oResult is DBNull)
                throw new NullReferenceException("oResult");
            string type = (string)oResult;
            if (string.Compare(type, "ntext", true) != 0)
            {
                sqlText = "alter table ConfigurationItems alter column Value ntext not null";
                ExecuteScript(sqlText, transaction);
            }
        }

        private void DeleteQuotaRecords(SqlCeTransaction transaction)
        {
            // ProductInfoConfigId is in this list too, so any existing ProductInfo row is removed
            // and the insert cannot collide with it.
            string sqlText = string.Format("delete from ConfigurationItems where Id in ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
                AgentsConfigId,
                InstancesConfigId,
                TransfersConfigId,
                BackupStorageConfigId,
                BackupFoldersConfigId,
                SlaConfigId,
                ProductInfoConfigId
                );
            ExecuteScript(sqlText, transaction);
        }

        private void InsertProductInfo(ProductStateInfo state, SqlCeTransaction transaction)
        {
            string sqlText = "insert into ConfigurationItems(Id, Name, Value) values(@id, @name, @value)";

            using (SqlCeCommand command = Connection.CreateCommand())
            {
                command.CommandText = sqlText;
                command.Transaction = transaction;
                command.Parameters.AddWithValue("@id", ProductInfoConfigId);
                command.Parameters.AddWithValue("@name", "ProductInfo");
                // NText matches the widened column. The crypter's output for the state XML is
                // stored, with null replaced by an empty string.
                command.Parameters.Add("@value", SqlDbType.NText).Value = _SettingsCrypter.EncryptValue(state.ToXml()) ?? string.Empty;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Extracts data from DB
        /// </summary>
        private ProductStateInfo GetProductState(SqlCeTransaction transaction)
        {
            // Builds an active plan with a fixed expiration date that falls back to a "Free" plan
            // with no quotas afterwards.
            ProductStateInfo state = new ProductStateInfo();
            state.Plan = new PlanInfo();
            state.Plan.ExpirationDate = new DateTime(2014, 1, 1);   // hard-coded
            state.Plan.PlanAfterExpirationDate = new PlanInfo()
                {
                    Name = "Free",
                    Quotas = new Quota[0]
                };

            // Backup storage takes its Value from row 43 (default 4) and its MeasureSize from the
            // backup folders quota read from row 45.
            Quota quotaBackupStorage = GetQuota(transaction, BackupStorageConfigId, QuotaCode.BackupStorage, 4);
            Quota quotaBackupFolders = GetQuota(transaction, BackupFoldersConfigId, QuotaCode.BackupStorage, 2);
            quotaBackupStorage.MeasureSize = quotaBackupFolders.MeasureSize;

            // Any measure other than GB or TB becomes GB. Because GetQuota returns MeasureSize No,
            // the storage quota here ends up as GB.
            if (quotaBackupStorage.MeasureSize != QuotaSizeType.GB && quotaBackupStorage.MeasureSize != QuotaSizeType.TB)
                quotaBackupStorage.MeasureSize = QuotaSizeType.GB;

            state.Plan.Quotas = new Quota[]{
                GetQuota(transaction, AgentsConfigId, QuotaCode.Agents, 0),
                GetQuota(transaction, InstancesConfigId, QuotaCode.Instances, 0),
                GetQuota(transaction, TransfersConfigId, QuotaCode.Transfers, 0),
                quotaBackupStorage
            };

            state.Status = AccountStatus.Active;
            state.SLAState = SelectSLAState(transaction);
            return state;
        }

        private SharedLocalBLL.DAL.SLA_State SelectSLAState(SqlCeTransaction transaction)
        {
            string sqlText = string.Format("select value from ConfigurationItems where Id = {0}", SlaConfigId);
            string value = (string)ExecuteScalar(sqlText, transaction);
            // The comparison ignores case. Any value other than the two accept texts, including
            // null, gives NotAccepted.
            if (string.Compare(value, "Accept", true) == 0)
                return SharedLocalBLL.DAL.SLA_State.AcceptMail;
            else if (string.Compare(value, "Accept Local", true) == 0)
                return SharedLocalBLL.DAL.SLA_State.AcceptLocal;
            return SharedLocalBLL.DAL.SLA_State.NotAccepted;
        }

        private Quota GetQuota(SqlCeTransaction transaction, int key, QuotaCode code, long defaultValue)
        {
            string sqlText = string.Format("select value from ConfigurationItems where Id = {0}", key);
            string sqlValue = (string)ExecuteScalar(sqlText, transaction);
            // A missing or empty value takes the default. Non-numeric text makes long.Parse throw,
            // which rolls back the whole upgrade.
            long value = string.IsNullOrEmpty(sqlValue) ? defaultValue : long.Parse(sqlValue);
            return new Quota()
            {
                Code = code,
                Value = value,
                MeasureSize = QuotaSizeType.No
            };
        }
    }
    #endregion
}
