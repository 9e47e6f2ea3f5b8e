// Stands in for Microsoft SQL Server: the statements it runs, known by their forms (each a regular
// expression over the statement with its white space folded; no T-SQL parser), answered from the
// stand-in's own state: the catalog of the data folder, its logins and the backups running. The
// forms are those the backup agent and its GUI send; any other statement gets an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TalreRix.SqlServer
{
    /// <summary>One statement being run: its request, the session's login, and what it answers.</summary>
    class Call
    {
        public readonly Request Request;
        public readonly Login Login;
        public readonly Catalog Catalog;
        public readonly List<Result> Results = new List<Result>();
        public readonly List<KeyValuePair<int, string>> Infos = new List<KeyValuePair<int, string>>();

        public Call(Request request, Login login, Catalog catalog)
        {
            Request = request;
            Login = login;
            Catalog = catalog;
        }

        /// <summary>A name as the statement gives it: a parameter, [bracketed] or plain.</summary>
        public string Name(string token)
        {
            if (token.StartsWith("@"))
            {
                object value;
                if (!Request.Parameters.TryGetValue(token, out value))
                {
                    throw new ServerError(137, String.Format("Must declare the scalar variable \"{0}\".", token));
                }
                return Convert.ToString(value);
            }
            return token.StartsWith("[") ? token.Substring(1, token.Length - 2).Replace("]]", "]") : token;
        }

        public void Sysadmin(int number, string message)
        {
            if (!Login.Sysadmin)
            {
                throw new ServerError(number, message);
            }
        }

        public void Scalar(string column, object value)
        {
            Results.Add(new Result(new[] { column }, value is string ? typeof(string) : value is bool ? typeof(bool) : typeof(int)).Add(value));
        }

        public Result Names(string column, IEnumerable<string> names)
        {
            var result = new Result(new[] { column }, typeof(string));
            foreach (string name in names)
            {
                result.Add(name);
            }
            Results.Add(result);
            return result;
        }
    }

    static class Statements
    {
        public const int MicrosoftVersion = (15 << 24) | 2000;
        private const string NameForm = @"(@\w+|\[(?:[^\]]|\]\])+\]|\w+)";
        private const string Literal = @"'((?:[^']|'')*)'";
        private static readonly List<KeyValuePair<Regex, Action<Call, Match>>> Forms = new List<KeyValuePair<Regex, Action<Call, Match>>>();

        private static void Form(string pattern, Action<Call, Match> run)
        {
            Forms.Add(new KeyValuePair<Regex, Action<Call, Match>>(new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline), run));
        }

        /// <summary>A statement of fixed text ({0} in it: an optional part).</summary>
        private static void Text(string text, Action<Call, Match> run, string optional = null)
        {
            string pattern = Regex.Escape(Fold(text));
            Form(optional == null ? pattern : pattern.Replace(Regex.Escape("{0}"), "(" + Regex.Escape(optional) + ")?"), run);
        }

        private static string Fold(string text)
        {
            return Regex.Replace(text, @"\s+", " ").Trim().TrimEnd(';').Trim();
        }

        private static string Unquote(string literal)
        {
            return literal.Replace("''", "'");
        }

        public static void Run(Call call)
        {
            string text = Fold(call.Request.Text);
            foreach (KeyValuePair<Regex, Action<Call, Match>> form in Forms)
            {
                Match m = form.Key.Match(text);
                if (m.Success)
                {
                    form.Value(call, m);
                    return;
                }
            }
            string first = text.Split(' ')[0];
            if (Regex.IsMatch(first, @"^(exec|execute|sp_\w+|xp_\w+)$", RegexOptions.IgnoreCase))
            {
                throw new ServerError(2812, String.Format("Could not find stored procedure '{0}'.", first));
            }
            throw new ServerError(102, String.Format("Incorrect syntax near '{0}'. (The SQL Server stand-in does not run this statement.)", first));
        }

        private static IEnumerable<Database> UserVisible(Call c)
        {
            return c.Catalog.Databases().Where(d => d.Name != "tempdb").OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase);
        }

        private static Database Find(Call c, string name)
        {
            return c.Catalog.Find(name);
        }

        private static string Status(Database db)
        {
            return db.State;
        }

        static Statements()
        {
            // The captured role name is ignored, so the answer is 1 for a sysadmin login and 0
            // otherwise, whereas SQL Server answers for the role that is named.
            Form(@"select IS_SRVROLEMEMBER\('(\w+)'\)", (c, m) => c.Scalar("", c.Login.Sysadmin ? 1 : 0));
            Text("select @@microsoftversion", (c, m) => c.Scalar("", MicrosoftVersion));
            Form(@"select SERVERPROPERTY\('(\w+)'\)(?: as (\w+))?", (c, m) =>
            {
                string property = m.Groups[1].Value.ToLowerInvariant();
                // Edition and product version are fixed values, the server name is the machine
                // name, and IsIntegratedSecurityOnly is always 0, rather than values read from an
                // installed server; an unknown property gives null, as it does in SQL Server.
                c.Scalar(m.Groups[2].Value, property == "isintegratedsecurityonly" ? (object)0 : property == "edition" ? "Developer Edition (64-bit)"
                    : property == "servername" ? Environment.MachineName : property == "productversion" ? "15.0.2000.5" : null);
            });
            Text("select SYSTEM_USER", (c, m) => c.Scalar("", c.Login.Name));
            Text("select top(1) principal_id from sys.server_principals where name = SYSTEM_USER", (c, m) => c.Scalar("principal_id", PrincipalId(c, c.Login)));
            Text("select top(1) name from sys.server_principals where principal_id = SUSER_ID()", (c, m) => c.Scalar("name", c.Login.Name));

            Text("select [name] from [master].[sys].[databases] where [name] <> 'tempdb' order by [name]", (c, m) => c.Names("name", UserVisible(c).Select(d => d.Name)));
            Text("select [name] from [master].[sys].[databases] where [name] = @DbName", (c, m) =>
            {
                Database db = Find(c, c.Name("@DbName"));
                c.Names("name", db == null ? new string[0] : new[] { db.Name });
            });
            Text("select name from sys.databases", (c, m) => c.Names("name", c.Catalog.Databases().Select(d => d.Name)));
            Text(@"select f.name as fileName, f.type as fileType, f.physical_name as filePhysicalName
                from master.sys.master_files f inner join master.sys.databases d on d.database_id = f.database_id where d.name = @DbName", (c, m) =>
            {
                var result = new Result(new[] { "fileName", "fileType", "filePhysicalName" }, typeof(string), typeof(byte), typeof(string));
                Database db = Find(c, c.Name("@DbName"));
                foreach (DbFile file in db == null ? new List<DbFile>() : db.Files)
                {
                    result.Add(file.LogicalName, (byte)file.Type, file.Path);
                }
                c.Results.Add(result);
            });
            Text(@"select SERVERPROPERTY('Edition') as Edition, @@microsoftversion as Version, SERVERPROPERTY('ServerName') as ServerName,
                collation_name as Collation, recovery_model as RecoveryModel from sys.databases where name = @DbName", (c, m) =>
            {
                var result = new Result(new[] { "Edition", "Version", "ServerName", "Collation", "RecoveryModel" }, typeof(string), typeof(int), typeof(string), typeof(string), typeof(byte));
                Database db = Find(c, c.Name("@DbName"));
                if (db != null)
                {
                    // The collation is the same fixed value for every database, whereas SQL Server
                    // reports each database's own collation.
                    result.Add("Developer Edition (64-bit)", MicrosoftVersion, Environment.MachineName, "SQL_Latin1_General_CP1_CI_AS", (byte)db.RecoveryModel);
                }
                c.Results.Add(result);
            });
            Text(@"select d.name, SUM(case when f.type = 2 then 1 else 0 end) as HasFileStream, SUM(case when f.type = 0 then 1 else 0 end) as CountFileGroup,
                d.recovery_model_desc as Model, DATABASEPROPERTYEX(d.name, 'Status') as Status, d.is_read_only, d.is_encrypted as IsEncrypted, d.is_in_standby
                from master.sys.master_files f inner join master.sys.databases d on d.database_id = f.database_id
                where f.type in (0, 2) and d.name <> 'tempdb' {0}
                group by d.name, d.recovery_model_desc, d.is_encrypted, d.is_read_only, d.is_in_standby order by d.name", (c, m) =>
            {
                var result = new Result(new[] { "name", "HasFileStream", "CountFileGroup", "Model", "Status", "is_read_only", "IsEncrypted", "is_in_standby" },
                    typeof(string), typeof(int), typeof(int), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(bool));
                foreach (Database db in UserVisible(c).Where(d => !m.Groups[1].Success || String.Equals(d.Name, c.Name("@DbName"), StringComparison.OrdinalIgnoreCase)))
                {
                    int streams = db.Files.Count(f => f.Type == 2), data = db.Files.Count(f => f.Type == 0);
                    if (streams + data > 0)
                    {
                        // IsEncrypted is always false and is_read_only just repeats the standby
                        // flag, whereas SQL Server takes each of these columns from the database's
                        // own settings.
                        result.Add(db.Name, streams, data, db.RecoveryModelDesc, Status(db), db.Standby, false, db.Standby);
                    }
                }
                c.Results.Add(result);
            }, " and d.name = @DbName");
            Text(@"SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED SELECT 0 FROM sys.dm_exec_requests AS er
                WHERE er.[command] = @Command and DB_NAME(er.[database_id]) = @DbName", (c, m) =>
            {
                var result = new Result(new[] { "" }, typeof(int));
                if (BackupRestore.IsRunning(c.Name("@Command"), c.Name("@DbName")))
                {
                    result.Add(0);
                }
                c.Results.Add(result);
            });
            // Only sysadmin gives 1 here, since dbcreator membership and the CREATE DATABASE
            // permission are never consulted, unlike SQL Server.
            Text(@"if exists(select name from master.sys.databases where name = @DbName) select IS_SRVROLEMEMBER('sysadmin') | IS_SRVROLEMEMBER('dbcreator')
                else select (IS_SRVROLEMEMBER('sysadmin') | IS_SRVROLEMEMBER('dbcreator')) & HAS_PERMS_BY_NAME(null, 'database', 'CREATE DATABASE')",
                (c, m) => c.Scalar("", c.Login.Sysadmin ? 1 : 0));

            // logins
            Text("select [name] from [master].[sys].[sql_logins] where [is_disabled] = 0 order by [name]",
                (c, m) => c.Names("name", c.Catalog.Logins().Where(l => !l.Windows).Select(l => l.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase)));
            Text("select [loginname] from master.dbo.syslogins where loginname = @login", (c, m) =>
            {
                Login login = c.Catalog.FindLogin(c.Name("@login"));
                c.Names("loginname", login == null ? new string[0] : new[] { login.Name });
            });
            // The CHECK_POLICY clause is accepted but ignored, so no password policy is enforced,
            // unlike SQL Server when the policy is on.
            Form(@"CREATE LOGIN " + NameForm + " WITH PASSWORD = " + Literal + "(?:, CHECK_POLICY ?= ?(?:on|off))?", (c, m) => CreateLogin(c, c.Name(m.Groups[1].Value), Unquote(m.Groups[2].Value), false));
            Form(@"create login " + NameForm + " from windows", (c, m) => CreateLogin(c, c.Name(m.Groups[1].Value), String.Empty, true));
            Form(@"sp_addsrvrolemember " + NameForm + ", '(\\w+)'", (c, m) =>
            {
                c.Sysadmin(15247, "User does not have permission to perform this action.");
                List<Login> logins = c.Catalog.Logins();
                string name = c.Name(m.Groups[1].Value);
                Login login = logins.FirstOrDefault(l => String.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
                if (login == null)
                {
                    throw new ServerError(15007, String.Format("'{0}' is not a valid login or you do not have permission.", name));
                }
                // A role other than sysadmin is accepted without error and changes nothing,
                // whereas SQL Server adds the login to the role that is named.
                login.Sysadmin |= String.Equals(m.Groups[2].Value, "sysadmin", StringComparison.OrdinalIgnoreCase);
                c.Catalog.SaveLogins(logins);
            });

            // registry values of the instance: its folders are the data folder
            Form(@"exec master(?:\.dbo\.|\.\.)xp_instance_regread N'HKEY_LOCAL_MACHINE', N'[^']*', N'(\w+)'", (c, m) =>
                c.Results.Add(new Result(new[] { "Value", "Data" }, typeof(string), typeof(string)).Add(m.Groups[1].Value, c.Catalog.Folder)));
            Form(@"declare @(\w+) nvarchar\(\d+\) exec master(?:\.dbo\.|\.\.)xp_instance_regread N'HKEY_LOCAL_MACHINE', N'[^']*', N'\w+', @\1 output select @\1 as (\w+)",
                (c, m) => c.Scalar(m.Groups[2].Value, c.Catalog.Folder));

            Form(@"DBCC CHECKDB\(" + Literal + @"\)", (c, m) =>
            {
                string name = Unquote(m.Groups[1].Value);
                Database db = Find(c, name);
                if (db == null)
                {
                    throw new ServerError(2520, String.Format("Could not find database '{0}'. The database either does not exist, or was dropped before a statement tried to use it. Verify if the database name is correct.", name));
                }
                if (db.State != "ONLINE")
                {
                    throw new ServerError(922, String.Format("Database '{0}' is being recovered. Waiting until recovery is finished.", db.Name));
                }
                // No pages are checked: the count is each data file's length rounded up to whole
                // pages, and the reply always reports zero errors, unlike SQL Server's real
                // consistency check.
                int pages = db.Files.Where(f => f.Type == 0).Sum(f => (int)((new FileInfo(f.Path).Length + Catalog.PageSize - 1) / Catalog.PageSize));
                c.Infos.Add(new KeyValuePair<int, string>(2536, String.Format("DBCC results for '{0}'. There are {1} pages.", db.Name, pages)));
                c.Infos.Add(new KeyValuePair<int, string>(8989, String.Format("CHECKDB found 0 allocation errors and 0 consistency errors in database '{0}'.", db.Name)));
            });
            Form(@"DROP DATABASE " + NameForm, (c, m) =>
            {
                string name = c.Name(m.Groups[1].Value);
                Database db = Find(c, name);
                if (db == null || !c.Login.Sysadmin)
                {
                    throw new ServerError(3701, String.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", name));
                }
                if (db.Id <= 4)
                {
                    throw new ServerError(3708, String.Format("Cannot drop the database '{0}' because it is a system database.", db.Name));
                }
                lock (c.Catalog.Lock)
                {
                    // The entry and its files are deleted even while the database is in use, which
                    // SQL Server refuses.
                    c.Catalog.Delete(db.Name);
                    foreach (DbFile file in db.Files)
                    {
                        File.Delete(file.Path);
                    }
                }
            });

            Form(@"BACKUP (DATABASE|LOG) " + NameForm + " TO VIRTUAL_DEVICE=" + Literal + "(?: WITH (.*))?", (c, m) =>
            {
                string name = c.Name(m.Groups[2].Value), statement = "BACKUP " + m.Groups[1].Value.ToUpperInvariant();
                c.Sysadmin(262, String.Format("{0} permission denied in database '{1}'.", statement, name));
                int pages = BackupRestore.Backup(c.Catalog, statement == "BACKUP LOG", name, Unquote(m.Groups[3].Value), m.Groups[4].Value);
                c.Infos.Add(new KeyValuePair<int, string>(3014, String.Format("{0} successfully processed {1} pages.", statement, pages)));
            });
            Form(@"RESTORE filelistonly FROM VIRTUAL_DEVICE=" + Literal, (c, m) => c.Results.Add(BackupRestore.FileList(Unquote(m.Groups[1].Value))));
            Form(@"RESTORE (DATABASE|LOG) " + NameForm + " FROM VIRTUAL_DEVICE=" + Literal + "(?: WITH (.*))?", (c, m) =>
            {
                string name = c.Name(m.Groups[2].Value), statement = "RESTORE " + m.Groups[1].Value.ToUpperInvariant();
                c.Sysadmin(3110, String.Format("User does not have permission to RESTORE database '{0}'.", name));
                int pages = BackupRestore.Restore(c.Catalog, statement == "RESTORE LOG", name, Unquote(m.Groups[3].Value), m.Groups[4].Value);
                c.Infos.Add(new KeyValuePair<int, string>(3014, String.Format("{0} successfully processed {1} pages.", statement, pages)));
            });
            Form(@"RESTORE DATABASE " + NameForm + " WITH RECOVERY", (c, m) =>
            {
                string name = c.Name(m.Groups[1].Value);
                c.Sysadmin(3110, String.Format("User does not have permission to RESTORE database '{0}'.", name));
                Database db = Find(c, name);
                if (db == null)
                {
                    throw new ServerError(911, String.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name))
                        .Then(3013, "RESTORE DATABASE is terminating abnormally.");
                }
                db.State = "ONLINE";
                db.Standby = false;
                c.Catalog.Save(db);
            });
        }

        private static int PrincipalId(Call c, Login login)
        {
            int index = c.Catalog.Logins().FindIndex(l => l.Name == login.Name);
            return index == 0 ? 1 : 255 + index;
        }

        private static void CreateLogin(Call c, string name, string password, bool windows)
        {
            c.Sysadmin(15247, "User does not have permission to perform this action.");
            List<Login> logins = c.Catalog.Logins();
            if (logins.Any(l => String.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ServerError(15025, String.Format("The server principal '{0}' already exists.", name));
            }
            logins.Add(new Login { Name = name, Password = password, Windows = windows });
            c.Catalog.SaveLogins(logins);
        }
    }
}
