using System;
using System.IO;
using System.Data.SqlServerCe;
using System.Runtime.ExceptionServices;
using System.Security;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.AgentBLL.DAL
{
    class SettingsStorageHelper
    {
        /// <summary>
        /// Коэфффициент размера базы, 1MB.
        /// </summary>
        private const int I_1MB = 1048576;
       
        /// <summary>
        /// Англо-американская культура в числовом формате LCID.
        /// </summary>
        public const int LCID_ENGLISH_USA = 1033;
      
        /// <summary>
        /// Максимально допустимый размер БД с учетом следующих факторов
        /// http://blogs.msdn.com/b/sqlservercompactpm/archive/2011/09/01/maximum-database-file-size-of-4gb-for-sql-ce-4-0.aspx
        /// Все значения от Microsoft имеют некоторый технический запас, поэтому мы берем минимальный приемлемый запас 0.1%. 
        /// </summary>
        private const int I_MAX_DBSIZE_MB = 4091;

        /// <summary>
        /// Код ошибки: слишком большой размер базы при вставке записи; буфер для записи о ревизиях становится слишком большим.
        /// Описывается только https://support.microsoft.com/kb/3022705 , в таких случаях обнаруживался размер sdf файла в настройках ~300 Mb (размер растет с каждой вставкой и размер возрастает прямопропорционально)
        /// Надеюсь это не то же самое что и http://www.sqlmag.com/blog/understanding-sql-server-compact-expansions-and-limits
        /// </summary>
        public const int SSCE_M_DATABASETOOBIG = 25104;

        /// <summary>
        /// Код ошибки: БД повреждена.
        /// </summary>
        private const int SSCE_M_DATABASECORRUPTED = 25017;

        /// <summary>
        /// Код ошибки: нет доступа к файлу БД.
        /// </summary>
        private const int SSCE_M_FILEACCESSDENIED = 25039;

        /// <summary>
        /// Regular connection string getter.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="maxDbSize"></param>
        /// <returns></returns>
        public static string GetConnectionString(string fileName, int maxDbSize)
        {
            // LCID 1033 fixes the collation; Max Database Size is in megabytes.
            return String.Format("Data Source = {0}; LCID = {1}; Max Database Size = {2}", fileName, LCID_ENGLISH_USA, maxDbSize);
        }

        /// <summary>
        /// Метод получения строки подключения.
        /// </summary>
        /// <param name="fileName">Путь до файла.</param>
        /// <returns></returns>
        public static string GetConnectionString(string fileName)
        {
            System.Int32 dbSize = TalreRix.SharedLocalBLL.RegistryWorker.Instance.InternalVariables.MaxDbSize;
            FileInfo fi = new FileInfo(fileName);
            // Never asks for less than the file's current size, for example a 300 MB file with a
            // registry value of 256 gives 300.
            dbSize = Math.Max(dbSize, (int)(fi.Length / I_1MB));
            return GetConnectionString(fileName, dbSize);

          
        }

        /// <summary>
        /// Метод подключения к БД c обработкой исключений от SQL server.
        /// </summary>
        /// <param name="fileName">Путь до файла.</param>
        /// <param name="errorMessage">Текст ошибки.</param>
        public static SqlCeConnection TryOpenConnection(string fileName,
         out string errorMessage)

        {
            errorMessage = null;
            Int32 dbSize = TalreRix.SharedLocalBLL.RegistryWorker.Instance.InternalVariables.MaxDbSize;
            FileInfo fi = new FileInfo(fileName);
            // Starts with about 100 MB of headroom over the current file, capped at 4091. For
            // example, a 150 MB file gives min(250, 4091) = 250, which is then raised to the
            // registry value if that is larger.
            dbSize = Math.Max(dbSize,
             Math.Min((int)(fi.Length / I_1MB) + 100, I_MAX_DBSIZE_MB));
            RepairOption[] options = {RepairOption.RecoverAllPossibleRows};
            int optInd = 0;

            SqlCeConnection conn = new SqlCeConnection();
            bool connectedSuccessfully = false;
            // Keeps retrying until the open succeeds. Each branch must either change something
            // (size, format, repair step) or throw, otherwise the loop never ends.
            while (!connectedSuccessfully)
            {
                try
                {
                    conn.ConnectionString = GetConnectionString(fileName, dbSize);
                    conn.Open();
                    connectedSuccessfully = true;
                }
                catch (SqlCeInvalidDatabaseFormatException)
                {
                    using (SqlCeEngine e = new SqlCeEngine(conn.ConnectionString))
                    {
                        // Upgrades an older file format in place, then loops back and opens it
                        // again. If the upgrade throws, the exception leaves this method.
                        e.Upgrade();
                    }
                }
                catch (SqlCeException sqlCeException)
                {
                    if (sqlCeException.NativeError == SSCE_M_DATABASETOOBIG &&
                        dbSize < I_MAX_DBSIZE_MB)
                    {
                        // Doubles the allowed size, capped at the 4091 MB limit. Once that limit
                        // is reached, this same error falls through and is rethrown.
                        dbSize = Math.Min(dbSize * 2, I_MAX_DBSIZE_MB);
                    }
                    else if (sqlCeException.NativeError == SSCE_M_FILEACCESSDENIED)
                    {
                        throw new SdfAccessDeniedException(fileName);
                    }
                    else if (sqlCeException.NativeError == SSCE_M_DATABASECORRUPTED)
                    {
                        if (optInd >= options.Length)
                        {
                            throw;
                        }
                        else
                        {
                            // Each repair option is tried at most once. The loop retries even when
                            // the repair failed, and the next corruption error is then rethrown.
                            if (RepairDatabase(conn.ConnectionString, options[optInd++]))
                            {
                                errorMessage = string.Format("The '{0}' database file was repaired.", fileName);
                            }
                            continue;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return conn;
        }

        /// <summary>
        /// Ремонт указанной БД.
        /// </summary>
        /// <param name="connectionString">Строка соединения в текущей БД.</param>
        /// <param name="mode">Режим ремонта.</param>
        /// <returns>Успешность выполнения.</returns>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        static bool RepairDatabase(string connectionString, RepairOption mode)
        {
            try
            {
                using (SqlCeEngine eng = new SqlCeEngine(connectionString))
                {
                    eng.Repair(connectionString, mode);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
