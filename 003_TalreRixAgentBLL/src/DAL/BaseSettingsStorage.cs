/*
 * Base class for settings stores kept in SQL Server Compact files. The file-path constructor
 * creates the file if it is missing, opens a connection, and wraps it in a SyncCeEngine. Then, in
 * one transaction, it builds the tables from an embedded SQL script and calls InitData when the
 * file is new or holds no tables. Subclasses name the script through GetDbSchemaFile and may seed
 * rows by overriding InitData. Connection exposes the engine's core connection, which Dispose
 * releases.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;

namespace TalreRix.AgentBLL.DAL
{
    public abstract class BaseSettingsStorage: IDisposable
    {
        /// <summary>
        /// Gets системыйSqlCeConnection
        /// </summary>
        public SqlCeConnection Connection
        {
            // Returns null when Engine was never set, as with the parameterless constructor.
            get { return Engine != null ? Engine.CoreConnection : null; }
        }

        protected IErrorManager _ErrorManager;
        protected readonly string FileName;

        public readonly SyncCeEngine Engine;

        /// <summary>
        /// Leaves FileName and Engine unset, so Connection returns null and Dispose does nothing.
        /// </summary>
        public BaseSettingsStorage()
        {
        }

        public BaseSettingsStorage(string filename)
        {
            FileName = filename;
            // The existence check is kept so that a newly created file always gets its schema,
            // without querying its tables first.
            var bFileExists = File.Exists(FileName);
            if (!bFileExists)
            {
                CreateFile(FileName);
            }
            string databasePassword;
            var connection = SettingsStorageHelper.TryOpenConnection(FileName, out databasePassword);
            Engine = new SyncCeEngine(connection);
            Engine.ExecuteInTransaction(transaction =>
            {
                // A file that exists but has no tables is treated like a new one, so the schema is
                // built and seeded in the same transaction.
                if (!bFileExists || StorageFileIsEmpty(transaction))
                {
                    CreateDbStructure(transaction);
                    InitData(transaction);
                }
            });
        }

        /// <summary>
        /// Получить имя файла с DОС БД.
        /// </summary>
        protected abstract string GetDbSchemaFile();

        protected void CreateDbStructure(SqlCeTransaction transaction)
        {
            string dbSchema;
            string fileName = GetDbSchemaFile();
            var name = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            Console.WriteLine(name.Length);
            using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName)))
            {
                dbSchema = reader.ReadToEnd();
            }
            // Cuts the script at each occurrence of the text GO and runs each non-blank piece as
            // its own command, in order, inside the caller's transaction.
            var commands = dbSchema.Split(new[] { "GO" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var t in commands)
            {
                var textCommand = t.Trim();
                if (textCommand.Length == 0) continue;
                using (var command = Engine.CreateCommand(transaction, textCommand))
                {
                    command.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Находится ли файл в нулевом состоявнии (новый файл)
        /// </summary>
        /// <returns>Результат</returns>
        protected bool StorageFileIsEmpty(SqlCeTransaction transaction)
        {
            string qry = "SELECT count(*) FROM INFORMATION_SCHEMA.TABLES";
            using (IDbCommand command = Engine.CreateCommand(transaction, qry))
            {
                // Counts every table visible in INFORMATION_SCHEMA, so any single table makes the
                // file count as not empty.
                int count = (int)command.ExecuteScalar();
                return count == 0;
            }
        }
        /// <summary>
        /// Снижать базу
        /// </summary>
        public static void Shrink(string connectionString)
        {
            // Reclaims unused space in the file; the using block releases the engine afterwards.
            using (var engine = new SqlCeEngine(connectionString))
            {
                engine.Shrink();
            }
        }

        protected void CreateFile(string fileName)
        {
            // Creates a missing directory first, since the database file cannot be created in a
            // nonexistent folder.
            string dir = Path.GetDirectoryName(fileName);
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);
            // The maximum database size goes into the connection string used to create the empty
            // file.
            int maxDbSize = RegistryWorker.Instance.InternalVariables.MaxDbSize;
            string connectionString =
                SettingsStorageHelper.GetConnectionString(fileName, maxDbSize);
            var engine = new SqlCeEngine(connectionString);
            engine.CreateDatabase();
        }

        /// <summary>
        /// Runs only when the schema has just been built, within the same transaction.
        /// </summary>
        protected virtual void InitData(SqlCeTransaction transaction)
        {

        }

        public void SetErrorManager(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            // Hands the same manager to the engine so both report to one place.
            Engine.ErrorManager = errorManager;
        }

        public virtual void Dispose()
        {
            if (Connection != null)
                Connection.Dispose();
        }
    }
}
