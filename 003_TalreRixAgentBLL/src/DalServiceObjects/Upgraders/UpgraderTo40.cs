/*
 * Converts the stored product state into the account state format in one transaction. The
 * encrypted ProductState configuration value is read and decrypted, then parsed as a
 * ProductStateInfo and converted by AccountStateInfo.CreateFrom. The result is serialised,
 * encrypted and written back under the same configuration Id before the version is updated.
 */
using System;
using System.Data.SqlServerCe;

using TalreRix.SharedLocalBLL.Crypting;


using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    class UpgraderTo40 : BaseUpdater, IOneStepUpgrader
    {
        /// <summary>
        /// The same crypter both decrypts the old value and encrypts the new one.
        /// </summary>
        SettingsCrypter _Cryptor = new SettingsCrypter();
        
        public UpgraderTo40(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        public string Execute()
        {
            using (var t = Connection.BeginTransaction()) 
            {
                try
                {
                    string productStateXml = SelectProductStateInfo(t);

                    ProductStateInfo oldProductState = new ProductStateInfo();
                    oldProductState.LoadFromXml(productStateXml);

                    AccountStateInfo newAccountState = AccountStateInfo.CreateFrom(oldProductState);

                    UpdateAccountState(newAccountState, t);

                    UpdateVersion(t);
                    
                    t.Commit();

                    return string.Empty;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    return ex.Message + "\r\n" + ex.StackTrace;
                }
            }
        }

        string SelectProductStateInfo(SqlCeTransaction transaction)
        {
            string sql = String.Format("select [Value] from ConfigurationItems where Id = {0}", (int)ConfigItem.ProductState);
            // ToString is called on the scalar directly, so a missing ProductState row throws here
            // and Execute rolls back.
            string ret = ExecuteScalar(sql, transaction).ToString();
            return _Cryptor.DecryptValue(ret);
        }

        void UpdateAccountState(AccountStateInfo accountState, SqlCeTransaction transaction)
        {
            string accountStateXml = accountState.ToXml();
            // Single quotes are doubled because the encrypted text is placed inside a SQL string
            // literal. For example, a'b is written as a''b.
            string sql = string.Format("update ConfigurationItems set value = '{0}' where Id = {1}", _Cryptor.EncryptValue(accountStateXml).Replace("'", "''"), (int)ConfigItem.ProductState);
            ExecuteScript(sql, transaction);
        }
    }
}
