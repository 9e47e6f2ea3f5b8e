using System;
using System.Data.SqlServerCe;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    /// <summary>
    /// Base for upgrade steps written in code. Every helper runs on the shared connection and
    /// inside the transaction the caller passes in.
    /// </summary>
    public abstract class BaseUpdater
    {
        /// <summary>
        /// Подключение к текущей БД.
        /// </summary>
        protected readonly SqlCeConnection Connection;

        /// <summary>
        /// Целевая версия БД.
        /// </summary>
        protected readonly int Version;

        /// <summary>
        /// Требуется ли сжатие БД.
        /// </summary>
        public virtual bool NeedShrink { get { return false; } }

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="conn">Подключение.</param>
        /// <param name="version">Целевая версия БД.</param>
        public BaseUpdater(SqlCeConnection conn, int version)
        {
            Connection = conn;
            Version = version;
        }

        /// <summary>
        /// Обновление версии БД.
        /// </summary>
        /// <param name="transaction">Транзакция в текущей БД.</param>
        protected void UpdateVersion(SqlCeTransaction transaction)
        {
            string strScript = string.Format("update ConfigurationItems set value = '{0}' where Id = {1}",
                Version, (int)ScriptParameters.CurrentVersion);
            ExecuteScript(strScript, transaction);
        }

        /// <summary>
        /// Обертка вокруг выполнения скрипта в текущей БД.
        /// </summary>
        /// <param name="script">Выполняемый скрипт.</param>
        /// <param name="transaction">Текущая транзакция БД.</param>
        protected void ExecuteScript(string script, SqlCeTransaction transaction)
        {
           
            using (SqlCeCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = script;
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Обертка вокруг выполнения скриптов (скрипты разделяются строкой ;) в текущей БД.
        /// </summary>
        /// <param name="script">Выполняемый скрипт.</param>
        /// <param name="transaction">Текущая транзакция БД.</param>
        protected void ExecuteScriptSet(string script, SqlCeTransaction transaction)
        {
            using (SqlCeCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                foreach (string line in
                    script.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    var strCmd = line.Trim();
                    if (!string.IsNullOrEmpty(strCmd))
                    {
                        cmd.CommandText = strCmd;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Обертка вокруг выполнения скрипта в текущей БД, возвращающая скалярное значение.
        /// </summary>
        /// <param name="script">Выполняемый скрипт.</param>
        /// <param name="transaction">Текущая транзакция БД.</param>
        /// <returns>Результат выполнения скрипта.</returns>
        protected object ExecuteScalar(string script, SqlCeTransaction transaction)
        {
            
            using (SqlCeCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = script;
                cmd.Transaction = transaction;
                return cmd.ExecuteScalar();
            }
        }
    }
}
