/*
 * Wraps one SqlConnection and runs the catalog queries, permission checks, and login and database
 * commands that the rest of the code sends to SQL Server. The caller opens the connection with
 * Open before any query. Most methods also read the Version property, whose first access runs a
 * query of its own and caches the result. Many methods choose between the sys catalog views and
 * the older dbo system tables by major version, with 8 and below taking the older layout. Dispose
 * only closes the connection, and GetLocalInstances and GetSqlVersion work without one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using Microsoft.Win32;
using TalreRix.RepositoryBLL.Utils;
using System.Security.Principal;

namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Адаптер, предоставляющий набор функций для доступа к стандартным данным SQL Server.
    /// Может быть использован как ресурс-контроллер в блоке using.
    /// </summary>
    public class SqlAdapter : IDisposable
    {
        /// <summary>
        /// Соединение для подключения к SQL-серверу. Может быть как созданным, так и открытым.
        /// Разрушать соединение SQL-адаптер не будет, это задача клиента.
        /// </summary>
        public readonly SqlConnection Connection;

        /// <summary>
        /// Null until the Version getter first runs; after that the server is not asked again for
        /// the life of this adapter.
        /// </summary>
        private Version _Version;
        /// <summary>
        /// Версия SQL-сервера, к которому Адаптер выполняет запросы(Major.Minor.Build)
        /// </summary>
        public Version Version
        {
            get
            {
                // This lookup needs an open Connection, so reading Version before Open makes the
                // query throw.
                if (_Version == null)
                {
                    _Version = GetVersion();
                }
                return _Version;
            }
        }

        /// <param name="connection">
        /// Соединение для подключения к SQL-серверу. Может быть как созданным, так и открытым.
        /// </param>
        public SqlAdapter(SqlConnection connection)
        {
            this.Connection = connection;
        }

        /// <param name="connectionString">
        /// Строка для соединения с SQL-сервером
        /// </param>
        public SqlAdapter(string connectionString)
        {
            this.Connection = new SqlConnection(connectionString);
        }

        /// <param name="instance">
        /// Реквизиты соединения с сервером SQL, проверка на корректность не выполняется, ошибка прозойдет в момент Open()
        /// </param>
        public SqlAdapter(SqlServerInfo instance)
            : this(ConnectionStringBuilder.GetConnectionString(instance))
        {
        }

        /// <param name="instance">
        /// A server as the GUI keeps it; with Windows authentication its login is not used.
        /// </param>
        public SqlAdapter(SqlServersInfo instance)
            : this(ConnectionStringBuilder.GetConnectionString(instance.Name, instance.WinAuth ? null : instance.Login, instance.Password))
        {
        }

        /// <summary>
        /// Builds the connection string from its parts through ConnectionStringBuilder; nothing
        /// connects until Open.
        /// </summary>
        public SqlAdapter(string instance, string database, string login, string password)
            : this(ConnectionStringBuilder.GetConnectionString(instance, database, login, password))
        {
        }

        /// <summary>
        /// Must be called before any query method except ChangeRecoveryModelToFull, which opens a
        /// closed connection by itself.
        /// </summary>
        public void Open()
        {
            this.Connection.Open();
        }

        private Version GetVersion()
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = this.Connection;
                // @@microsoftversion packs major, minor and build into one integer, which
                // GetSqlVersion unpacks.
                cmd.CommandText = "select @@microsoftversion";

                int fullversion = (int)cmd.ExecuteScalar();

                return GetSqlVersion(fullversion);
            }
        }

        /// <summary>
        /// Конвертирует 32-битовый номер версии в формат Version
        /// </summary>
        public static Version GetSqlVersion(int fullversion)
        {
            // The shift binds tighter than &, so each part is shifted and then masked: major is
            // the top byte, minor the next byte, and build the low 16 bits. For example,
            // 0x0A0009E3 gives major 0x0A = 10, minor 0x00 = 0 and build 0x09E3 = 2531, that is
            // 10.0.2531.
            return new Version(fullversion >> 24 & 0xff, fullversion >> 16 & 0xff, fullversion & 0xffff);
        }

        public bool ExistsLogin(string login)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = this.Connection;
                // Uses the older syslogins view on every version, with the login passed as a
                // parameter; the answer is only whether a row comes back.
                cmd.CommandText = "select [loginname] from master.dbo.syslogins where loginname = @login";
                cmd.Parameters.AddWithValue("@login", login);
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    return r.Read();
                }
            }
        }

        /// <summary>
        /// Reads a single value from the open connection as a flag. No row or a NULL counts as
        /// false, and any other value goes through Convert.ToBoolean, so 1 is true and 0 is false.
        /// </summary>
        private bool ExecuteBoolScalar(string query)
        {
            using (SqlCommand cmd = this.Connection.CreateCommand())
            {
                cmd.CommandText = query;
                var value = cmd.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return false;
                }

                return Convert.ToBoolean(value);
            }
        }

        public bool CanBackupAndRestore()
        {
            // Backup and restore count as allowed only when the current login is in the sysadmin
            // role.
            var query = "select IS_SRVROLEMEMBER('sysadmin')";

            return ExecuteBoolScalar(query);
        }

        /// <summary>
        /// в databaseName задаем даже если БД не существует, так как можем воссоздать в любом случае
        /// </summary>
        public bool CanRestore(string databaseName)
        {
            // For an existing database, membership in sysadmin or dbcreator is enough; for a
            // missing one, that role check is also combined with the CREATE DATABASE permission.
            // The | and & act bitwise on 0 or 1 results. For example, a dbcreator member without
            // CREATE DATABASE rights gets (0 | 1) & 0 = 0 for a new name. A NULL in any term makes
            // the result NULL, which reads as false.
            var query = @"
if exists(select name from master.sys.databases where name = @DbName) 
	select IS_SRVROLEMEMBER('sysadmin') | IS_SRVROLEMEMBER('dbcreator') 
else
	select (IS_SRVROLEMEMBER('sysadmin') | IS_SRVROLEMEMBER('dbcreator')) & HAS_PERMS_BY_NAME(null, 'database', 'CREATE DATABASE')
";

            using (SqlCommand cmd = this.Connection.CreateCommand())
            {
                cmd.CommandText = query;
                // The name is bound as a parameter, so its characters are compared as data and
                // never become part of the query text.
                cmd.Parameters.AddWithValue("@DbName", databaseName);
                var value = cmd.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return false;
                }

                return Convert.ToBoolean(value);
            }
        }

        public bool IsIntegratedSecurityOnly()
        {
            // SERVERPROPERTY returns 1 when the server accepts only Windows authentication, so
            // true means SQL logins cannot connect.
            var query = "SELECT SERVERPROPERTY('IsIntegratedSecurityOnly')";

            return ExecuteBoolScalar(query);
        }

        public List<string> GetDbNames()
        {
            List<string> res = new List<string>();

            using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = Connection;
                // Version 9 and later expose sys.databases, while 8 and below keep only
                // dbo.sysdatabases; both queries return the same sorted names without tempdb.
                if (Version.Major > 8)
                {
                    cmd.CommandText = "select [name] from [master].[sys].[databases] where [name] <> 'tempdb' order by [name]";
                }
                else
                {
                    cmd.CommandText = "select [name] from [master].[dbo].[sysdatabases] where [name] <> 'tempdb' order by [name]";
                }
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        res.Add((string)r["name"]);
                    }
                }
            }

            return res;
        }

        public List<LiveDbProperties> GetDbListWithProperties()
        {
            // An empty name adds no filter, so every database except tempdb is listed.
            return _GetDbListWithProperties(string.Empty);
        }

        private List<LiveDbProperties> _GetDbListWithProperties(string dbName)
        {
            // A non-empty dbName adds both this filter and, further down, the @DbName parameter;
            // the two must stay in step or the query fails for a missing parameter.
            string whereStatement = !string.IsNullOrEmpty(dbName) ? " and d.name = @DbName" : string.Empty;

            string commandText;
            // The version 8 query also applies whereStatement, so GetDbProperties on such servers
            // gets the requested database.
            if (Version.Major <= 8)
            {
                // The oldest layout has no file types or recovery model. FILESTREAM is fixed at 0,
                // Model is empty (so IsModelSimple is false), encryption is a constant false bit,
                // and CountFileGroup counts files with a nonzero groupid, which leaves out the
                // log.
                commandText =
string.Format(@"
select
	d.name,
	0 as HasFileStream,
	COUNT(f.fileid) as CountFileGroup,
	'' as Model,
	DATABASEPROPERTYEX(d.name, 'Status') as Status,
	convert(bit, 0) as IsEncrypted
from master.dbo.sysaltfiles f
inner join master.dbo.sysdatabases d on d.dbid = f.dbid
where f.groupid <> 0 and d.name <> 'tempdb' {0}
group by d.name
order by d.name
", whereStatement);

            }
            else if (Version.Major == 9)
            {
                // Version 9 counts data files (type 0) and FILESTREAM containers (type 2) per
                // database and adds is_in_standby; encryption is still a constant false.
                commandText =
string.Format(@"
select
	d.name,
	SUM(case when f.type = 2 then 1 else 0 end) as HasFileStream,
	SUM(case when f.type = 0 then 1 else 0 end) as CountFileGroup,
	d.recovery_model_desc as Model,
	DATABASEPROPERTYEX(d.name, 'Status') as Status,
	convert(bit, 0) as IsEncrypted,
	d.is_in_standby
from master.sys.master_files f
inner join master.sys.databases d on d.database_id = f.database_id
where f.type in (0, 2) and d.name <> 'tempdb' {0}
group by d.name, d.recovery_model_desc, d.is_in_standby
order by d.name
", whereStatement);

            }
            else
            {
                // Version 10 and later also read is_read_only and the real is_encrypted flag; each
                // extra column selected here also has to appear in the group by list.
                commandText =
string.Format(@"
select
	d.name,
	SUM(case when f.type = 2 then 1 else 0 end) as HasFileStream,
	SUM(case when f.type = 0 then 1 else 0 end) as CountFileGroup,
	d.recovery_model_desc as Model,
	DATABASEPROPERTYEX(d.name, 'Status') as Status,
	d.is_read_only,
	d.is_encrypted as IsEncrypted,
	d.is_in_standby
from master.sys.master_files f
inner join master.sys.databases d on d.database_id = f.database_id
where f.type in (0, 2) and d.name <> 'tempdb' {0}
group by d.name, d.recovery_model_desc, d.is_encrypted, d.is_read_only, d.is_in_standby
order by d.name
", whereStatement);

            }

            List<LiveDbProperties> accum = new List<LiveDbProperties>();

            using (SqlCommand cmd = new SqlCommand(commandText, this.Connection))
            {
                if (!string.IsNullOrEmpty(dbName))
                {
                    cmd.Parameters.AddWithValue("@DbName", dbName);
                }
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    // Column names are collected once so that optional columns are read only when
                    // the chosen query selects them. is_read_only exists only in the newest query,
                    // and is_in_standby in version 9 and later.
                    var fieldNames = new List<string>();
                    for (int i = 0; i < r.FieldCount; i++ )
                    {
                        fieldNames.Add(r.GetName(i));
                    }

                    while (r.Read())
                    {
                        // HasFileStream above 0 marks FILESTREAM use, and CountFileGroup above 1
                        // marks a multi-file database. For example, two data files and one
                        // FILESTREAM container give 1 and 2, so both flags are true. The model
                        // comparison ignores case.
                        LiveDbProperties curItem = new LiveDbProperties()
                        {
                            Name = (string)r["name"],
                            IsUseFileStream = Convert.ToInt32(r["HasFileStream"]) > 0,
                            IsMultipleFileDb = Convert.ToInt32(r["CountFileGroup"]) > 1,
                            IsModelSimple = string.Compare((string)r["Model"], "SIMPLE", true) == 0,
                            State = DatabaseStatusFromString(Convert.ToString(r["Status"])),
                            IsEncrypted = Convert.ToBoolean(r["IsEncrypted"]),
                            IsReadOnly = fieldNames.Contains("is_read_only") ? 
                                            Convert.ToBoolean(r["is_read_only"]) : false,
                            IsInStandBy = fieldNames.Contains("is_in_standby") ? 
                                            Convert.ToBoolean(r["is_in_standby"]) : false
                        };
                        accum.Add(curItem);
                    }
                }
            }

            return accum;
        }

        public LiveDbProperties GetDbProperties(string dbName)
        {
            // The filtered query groups by d.name, so it yields at most one row. An unknown name,
            // or a database with no matching files under the inner join, gives null.
            var items = _GetDbListWithProperties(dbName);
            if (items.Count > 0)
            {
                return items[0];
            }
            
            return null;
        }

        public List<string> GetSqlLogins()
        {
            string commandtext;
            // Version 9 and later list only enabled SQL logins from sys.sql_logins. Version 8 and
            // below take non-Windows names from syslogins, aliased to name so the same reader loop
            // serves both.
            if (Version.Major > 8)
            {
                commandtext = "select [name] from [master].[sys].[sql_logins] where [is_disabled] = 0 order by [name]";
            }
            else
            {
                commandtext = "select [loginname] as [name] from master.dbo.syslogins where isntname = 0 order by [loginname]";
            }

            List<string> accum = new List<string>();

            using (SqlCommand cmd = new SqlCommand(commandtext, this.Connection))
            {
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        accum.Add((string)r["name"]);
                    }
                }
            }

            return accum;
        }

        public void GrantSA_Privs(string login)
        {
            // The login is bound as a parameter to sp_addsrvrolemember, which adds it to the
            // sysadmin fixed role.
            string commandtext = "sp_addsrvrolemember @login, 'sysadmin'";

            using (SqlCommand cmd = new SqlCommand(commandtext, this.Connection))
            {
                cmd.Parameters.AddWithValue("@login", login);
                cmd.ExecuteNonQuery();
            }
        }

        private static string EscapeIdentifier(string name)
        {
            // Doubles each closing bracket so the name can sit inside [ ]; for example a]b becomes
            // a]]b. Null passes through as null.
            return name == null ? null : name.Replace("]", "]]");
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles each single quote for use inside ' '; for example it's becomes it''s. Null
            // passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        public void CreateSA_SqlUser(string login, string password, bool enforcePolicy)
        {
            string commandtext;
            if (Version.Major > 8)
            {
                // The name and password are formatted into the command text after escaping: the
                // login as a bracketed identifier, the password as a quoted literal.
                commandtext = string.Format("CREATE LOGIN [{0}] WITH PASSWORD = '{1}'", EscapeIdentifier(login), EscapeLiteral(password));
                // CHECK_POLICY=off is appended when enforcePolicy is false.
                if (!enforcePolicy)
                {
                    commandtext = commandtext + ", CHECK_POLICY=off";
                }
            }
            else
            {
                // Version 8 and below use sp_addlogin with both values as quoted literals, and no
                // policy option is added there.
                commandtext = string.Format("sp_addlogin '{0}','{1}'", EscapeLiteral(login), EscapeLiteral(password));
            }

            using (SqlCommand cmd = new SqlCommand(commandtext, this.Connection))
            {
                cmd.ExecuteNonQuery();
            }
            // The role grant runs only after the login exists, on the same connection; if creation
            // throws, no grant is attempted.
            this.GrantSA_Privs(login);
        }

        public void CreateSA_WinUser(string login)
        {
            string commandtext;
            if (Version.Major > 8)
            {
                // Newer servers create a login mapped to the Windows account, and older ones call
                // sp_grantlogin; both then get sysadmin through GrantSA_Privs.
                commandtext = string.Format("create login [{0}] from windows", EscapeIdentifier(login));
            }
            else
            {
                commandtext = string.Format("sp_grantlogin '{0}';", EscapeLiteral(login));
            }

            using (SqlCommand cmd = new SqlCommand(commandtext, this.Connection))
            {
                cmd.ExecuteNonQuery();
            }
            this.GrantSA_Privs(login);
        }

        /// <summary>
        /// Returns SYSTEM_USER when that name exists in sys.server_principals. Otherwise it logs a
        /// warning and tries the principal name for SUSER_ID(). If that is empty too, it logs again
        /// and falls back to SYSTEM_USER.
        /// </summary>
        public string GetSystemUser(IErrorManager errorManager)
        {
            using (SqlCommand cmd = this.Connection.CreateCommand())
            {
                cmd.CommandText = "select SYSTEM_USER";
                // This first read is outside the try, so its failure reaches the caller. Failures
                // in the checks after it are only recorded through errorManager, and SYSTEM_USER
                // is returned.
                string systemUser = (string)cmd.ExecuteScalar();
                try
                {
                    cmd.CommandText = "select top(1) principal_id from sys.server_principals where name = SYSTEM_USER";
                    var value = cmd.ExecuteScalar();

                    // ExecuteScalar gives null when no row matches, which signals that SYSTEM_USER
                    // has no server principal.
                    if (value != null)
                    {
                        return systemUser;
                    }

                    errorManager.Log("WARNING: SYSTEM_USER({0}) not found!", systemUser);

                    cmd.CommandText = "select top(1) name from sys.server_principals where principal_id = SUSER_ID()";
                    var suserName = (string)cmd.ExecuteScalar();
                    if (!string.IsNullOrEmpty(suserName))
                    {
                        errorManager.Log("WARNING: Using {0} instead {1}!", suserName, systemUser);
                        return suserName;
                    }

                    errorManager.Log("WARNING: SYSTEM_USER not found!");
                }
                catch (Exception ex)
                {
                    errorManager.AddError(ex);
                }

                return systemUser;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Only closes the connection and leaves the SqlConnection object for its owner to
            // dispose; a connection passed in by the caller is closed here as well.
            if (this.Connection != null && this.Connection.State != ConnectionState.Closed)
            {
                this.Connection.Close();
            }
        }

        #endregion

        /// <summary>
        /// Reads InstalledInstances from the local registry. The default instance MSSQLSERVER maps
        /// to the machine name, each named instance maps to MACHINE\NAME, and the list is sorted.
        /// For example, a machine called PC with MSSQLSERVER and SQLEXPRESS gives PC,
        /// PC\SQLEXPRESS.
        /// </summary>
        public static List<string> GetLocalInstances()
        {
            try
            {
                var sqlServerKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
                // A missing key or value leaves a null that makes the next access throw; the catch
                // below turns that, and any other failure, into an empty list.
                var installedInstances = (string[])sqlServerKey.GetValue("InstalledInstances");
                List<string> result = new List<string>();
                // An empty array still yields the machine name on its own.
                if (installedInstances.Length > 0)
                {
                    foreach (string server in installedInstances)
                    {
                        if (server == "MSSQLSERVER")
                        {
                            result.Add(Environment.MachineName);
                        }
                        else
                        {
                            result.Add(Environment.MachineName + @"\" + server);
                        }
                    }
                    result.Sort();
                }
                else
                    result.Add(Environment.MachineName); // this is a SQL 2005 Express Local instance.
                return result;
            }
            catch
            {
                return new List<string>();
            }
        }

        public bool IsDbExists(string dbName)
        {
            string commandtext;
            if (Version.Major > 8)
            {
                // The name is bound as a parameter, and the result is true as soon as one row is
                // read.
                commandtext = "select [name] from [master].[sys].[databases] where [name] = @DbName";
            }
            else
            {
                commandtext = "select [name] from [master].[dbo].[sysdatabases] where [name] = @DbName";
            }

            using (SqlCommand cmd = new SqlCommand(commandtext, this.Connection))
            {
                cmd.Parameters.AddWithValue("@DbName", dbName);
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    if (r.Read())
                        return true;
                    else
                        return false;
                }
            }
        }

        public bool IsUseFileStream()
        {
            // FILESTREAM exists only from version 10, so older servers answer false without a
            // query.
            if (Version.Major < 10)
                return false;

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = this.Connection;
                // sys.filegroups describes the connection's current database, not master, so the
                // answer depends on the database the connection string selects.
                cmd.CommandText = "select COUNT(*) from sys.filegroups where [type] = 'FD'";
                var value = cmd.ExecuteScalar();
                if (value == null || value == DBNull.Value)
                {
                    return false;
                }

                return Convert.ToInt32(value) > 0;
            }
        }

        public bool IsMultipleFileDb()
        {
            string commandtext;
            if (Version.Major > 8)
            {
                // Counts data files of the current database only: type 0 on version 9 and later,
                // and a nonzero groupid on older servers, which leaves out the log. More than one
                // file returns true.
                commandtext = "select COUNT(*) from sys.database_files where type = 0";
            }
            else
            {
                commandtext = "select COUNT(*) from sysfiles where groupid <> 0";
            }
            using (SqlCommand cmd = new SqlCommand(commandtext, this.Connection))
            {
                var obj = cmd.ExecuteScalar();
                if (obj == null || obj == DBNull.Value)
                {
                    return false;
                }

                return Convert.ToInt32(obj) > 1;
            }
        }

        public void ChangeRecoveryModelToFull(string dbName)
        {
            // The name goes into the text as a bracketed, escaped identifier rather than as a
            // parameter.
            string commandtext = string.Format("ALTER DATABASE [{0}] SET RECOVERY FULL", EscapeIdentifier(dbName));

            using (SqlCommand cmd = new SqlCommand(commandtext, this.Connection))
            {
                if (this.Connection.State != ConnectionState.Open)
                {
                    this.Open();
                }

                cmd.ExecuteNonQuery();
            }
        }

        private static DatabaseState DatabaseStatusFromString(string status)
        {
            // Uppercasing makes the match case-insensitive. Any other text, including the empty
            // string that Convert.ToString gives for DBNull, maps to Unknown.
            status = status.ToUpper();
            switch (status)
            {
                case "ONLINE":
                    return DatabaseState.Online;
                case "OFFLINE":
                    return DatabaseState.Offline;
                case "RESTORING":
                    return DatabaseState.Restoring;
                case "RECOVERING":
                    return DatabaseState.Recovering;
                case "RECOVERY PENDING":
                    return DatabaseState.RecoveryPending;
                case "SUSPECT":
                    return DatabaseState.Suspect;
                case "EMERGENCY":
                    return DatabaseState.Emergency;
                default:
                    return DatabaseState.Unknown;
            }
        }

        public SqlServerDataFolders GetDefaultSqlServerFolders()
        {
            using (SqlCommand cmd = this.Connection.CreateCommand())
            {
                // Each folder comes from the instance registry value through xp_instance_regread.
                // When that value is unset, the folder is cut from master's own file path up to
                // the file name: C:\SQL\DATA\master.mdf gives C:\SQL\DATA\ as Data, and Log is
                // found the same way from mastlog.ldf, with case ignored through LOWER.
                cmd.CommandText = @"
declare @DefaultData nvarchar(512)
exec master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer', N'DefaultData', @DefaultData output

if @DefaultData is null
select
	@DefaultData = SUBSTRING(physical_name, 1, CHARINDEX(N'master.mdf', LOWER(physical_name)) - 1)
FROM master.sys.master_files
WHERE database_id = 1 AND file_id = 1

declare @DefaultLog nvarchar(512)
exec master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer', N'DefaultLog', @DefaultLog output

if @DefaultLog is null
select
	@DefaultLog = SUBSTRING(physical_name, 1, CHARINDEX(N'mastlog.ldf', LOWER(physical_name)) - 1)
FROM master.sys.master_files
WHERE database_id = 1 AND file_id = 2

select @DefaultData as DefaultData, @DefaultLog as DefaultLog
";
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var defaultData = Convert.ToString(reader["DefaultData"]);
                        var defaultLog = Convert.ToString(reader["DefaultLog"]);

                        return new SqlServerDataFolders()
                        {
                            Data = defaultData,
                            Log = defaultLog
                        };
                    }
                }
            }

            // When no row is read, both Data and Log stay null.
            return new SqlServerDataFolders();
        }

        public string GetDefaultBackupFolder()
        {
            using (SqlCommand cmd = this.Connection.CreateCommand())
            {
                // Unlike the data folders, the backup folder has no fallback path. An unset
                // BackupDirectory comes back as NULL, which Convert.ToString turns into an empty
                // string; null is returned only when no row is read.
                cmd.CommandText = @"
declare @BackupFolder nvarchar(512)
exec master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer', N'BackupDirectory', @BackupFolder output

select @BackupFolder as BackupFolder
";
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var backupFolder = Convert.ToString(reader["BackupFolder"]);

                        return backupFolder;
                    }
                }
            }

            return null;
        }

        public void ExecuteScript(string script)
        {
            using (SqlCommand cmd = this.Connection.CreateCommand())
            {
                // The whole text is sent as one command, so it must form a single batch, and any
                // result rows are discarded.
                cmd.CommandText = script;

                cmd.ExecuteNonQuery();
            }
        }
        public void MakeDbActive(string databaseName)
        {
            using (SqlCommand cmd = Connection.CreateCommand())
            {
                // RESTORE WITH RECOVERY completes a database left in the restoring state and
                // brings it online; the name is passed as a parameter.
                cmd.CommandText = @"RESTORE DATABASE @DbName WITH RECOVERY";
                cmd.Parameters.AddWithValue("@DbName", databaseName);

                cmd.ExecuteNonQuery();
            }
        }

        public string GetSystemUserAdditionalInfo()
        {
            StringBuilder result = new StringBuilder();

            using (SqlCommand cmd = this.Connection.CreateCommand())
            {
                // The first block writes one line about the current login from SYSTEM_USER and the
                // SUSER functions, with the SID bytes turned into text by ByteArray.BytesToString.
                cmd.CommandText = "select SYSTEM_USER as [SYSTEM_USER], SUSER_SNAME() as [SUSER_SNAME], SUSER_SID() as [SUSER_SID], SUSER_ID() as [SUSER_ID]";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Append("Service Account(");

                        result.AppendFormat("SUSER_ID:{0};", reader["SUSER_ID"]);
                        result.AppendFormat("SUSER_SNAME:{0};", reader["SUSER_SNAME"]);
                        result.AppendFormat("SYSTEM_USER:{0};", reader["SYSTEM_USER"]);

                        byte[] suserSid = (byte[])reader["SUSER_SID"];
                        result.AppendFormat("SUSER_SID:{0};", ByteArray.BytesToString(suserSid));

                        result.AppendLine(")");
                    }
                }

                // The second block lists each server principal that matches the current SID, name
                // or ID, with its sysadmin membership, one line per principal under a heading.
                cmd.CommandText = @"SELECT name, principal_id, sid, IS_SRVROLEMEMBER('sysadmin', [name]) as is_sysadmin FROM sys.server_principals
  where sid = suser_sid() or name = SYSTEM_USER or principal_id = SUSER_ID()";

                using (var reader2 = cmd.ExecuteReader())
                {
                    result.AppendLine("select from server_principals:");
                    while (reader2.Read())
                    {
                        result.AppendFormat("principal_id:{0};", reader2["principal_id"]);
                        result.AppendFormat("name:{0};", reader2["name"]);

                        byte[] sid = (byte[])reader2["sid"];
                        result.AppendFormat("sid:{0};", ByteArray.BytesToString(sid));

                        result.AppendFormat("is_sysadmin:{0};", reader2["is_sysadmin"]);
                        result.AppendLine();
                    }
                }

                return result.ToString();
            }
        }
    }
}
