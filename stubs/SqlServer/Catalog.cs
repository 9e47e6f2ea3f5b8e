// Stands in for Microsoft SQL Server: its databases and logins, kept in the data folder given on
// the command line. A database is a data file and a log file (<name>.mdf and <name>_log.ldf when
// it was put there, elsewhere when a restore moved them) and a small <name>.state file with what
// the server remembers of it: id, recovery model, state (ONLINE, RESTORING, or ONLINE in standby)
// and its files. A <name>.mdf put into the folder becomes a database on the next statement; a
// database whose files are gone is dropped. <name>.diffbase and <name>.logbase hold the page hashes
// of the database at its last full backup (the base of differentials) and at the last backup of
// its log chain. Logins that CREATE LOGIN adds are kept in logins.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace TalreRix.SqlServer
{
    class DbFile
    {
        public string LogicalName, Path;
        public int Type;
    }

    class Database
    {
        public string Name, State = "ONLINE";
        public int Id, RecoveryModel = 1;
        public bool Standby;
        public List<DbFile> Files = new List<DbFile>();

        public string RecoveryModelDesc
        {
            get { return RecoveryModel == 3 ? "SIMPLE" : RecoveryModel == 2 ? "BULK_LOGGED" : "FULL"; }
        }

        /// <summary>A database in standby takes further log and differential restores, as one that is restoring does.</summary>
        public bool TakesRestores
        {
            get { return State == "RESTORING" || Standby; }
        }
    }

    class Login
    {
        public string Name, Password;
        public bool Sysadmin, Windows;
    }

    class Catalog
    {
        public const int PageSize = 8192;
        public readonly string Folder;
        public readonly object Lock = new object();
        private readonly Login _Admin;

        public Catalog(string folder, string login, string password)
        {
            Folder = System.IO.Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            _Admin = new Login { Name = login, Password = password, Sysadmin = true };
            string[] system = { "master", "tempdb", "model", "msdb" };
            for (int i = 0; i < system.Length; i++)
            {
                if (!File.Exists(StatePath(system[i])))
                {
                    Database db = DefaultDatabase(system[i], i + 1);
                    db.RecoveryModel = system[i] == "model" ? 1 : 3;
                    Save(db);
                }
            }
        }

        private string StatePath(string name)
        {
            return Path(name + ".state");
        }

        public string Path(string file)
        {
            return System.IO.Path.Combine(Folder, file);
        }

        /// <summary>A database of the two files named after it in the data folder, created when absent.</summary>
        private Database DefaultDatabase(string name, int id)
        {
            var db = new Database { Name = name, Id = id };
            db.Files.Add(new DbFile { LogicalName = name, Type = 0, Path = Path(name + ".mdf") });
            db.Files.Add(new DbFile { LogicalName = name + "_log", Type = 1, Path = Path(name + "_log.ldf") });
            foreach (DbFile file in db.Files)
            {
                if (!File.Exists(file.Path))
                {
                    File.WriteAllBytes(file.Path, new byte[file.Type == 0 ? PageSize : 0]);
                }
            }
            return db;
        }

        public List<Database> Databases()
        {
            lock (Lock)
            {
                var result = new List<Database>();
                foreach (string state in Directory.GetFiles(Folder, "*.state"))
                {
                    Database db = Load(state);
                    if (db.Files.All(f => File.Exists(f.Path)))
                    {
                        result.Add(db);
                    }
                    else
                    {
                        Delete(db.Name);
                    }
                }
                foreach (string mdf in Directory.GetFiles(Folder, "*.mdf"))
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(mdf);
                    if (!result.Any(d => d.Files.Any(f => f.Path == mdf) || String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        Database db = DefaultDatabase(name, Math.Max(5, result.Select(d => d.Id).DefaultIfEmpty(0).Max() + 1));
                        Save(db);
                        result.Add(db);
                    }
                }
                return result.OrderBy(d => d.Id).ToList();
            }
        }

        public Database Find(string name)
        {
            return Databases().FirstOrDefault(d => String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public int NextId()
        {
            return Math.Max(5, Databases().Select(d => d.Id).DefaultIfEmpty(0).Max() + 1);
        }

        private static Database Load(string file)
        {
            var db = new Database { Name = System.IO.Path.GetFileNameWithoutExtension(file) };
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                string key = line.Substring(0, eq), value = line.Substring(eq + 1);
                switch (key)
                {
                    case "id": db.Id = Int32.Parse(value); break;
                    case "recovery": db.RecoveryModel = Int32.Parse(value); break;
                    case "state": db.State = value; break;
                    case "standby": db.Standby = value == "1"; break;
                    case "file":
                        string[] parts = value.Split('|');
                        db.Files.Add(new DbFile { LogicalName = parts[0], Type = Int32.Parse(parts[1]), Path = parts[2] });
                        break;
                }
            }
            return db;
        }

        public void Save(Database db)
        {
            var lines = new List<string>
            {
                "id=" + db.Id, "recovery=" + db.RecoveryModel, "state=" + db.State, "standby=" + (db.Standby ? "1" : "0")
            };
            lines.AddRange(db.Files.Select(f => String.Format("file={0}|{1}|{2}", f.LogicalName, f.Type, f.Path)));
            lock (Lock)
            {
                File.WriteAllLines(StatePath(db.Name), lines.ToArray());
            }
        }

        /// <summary>Forgets a database: its state and its backup bases (its files are the caller's).</summary>
        public void Delete(string name)
        {
            foreach (string file in new[] { StatePath(name), Path(name + ".diffbase"), Path(name + ".logbase") })
            {
                File.Delete(file);
            }
        }

        /// <summary>The page hashes of a database's files (per file: length, then one MD5 per page).</summary>
        public static byte[] Hashes(List<byte[]> contents)
        {
            var result = new MemoryStream();
            var w = new BinaryWriter(result);
            using (var md5 = MD5.Create())
            {
                foreach (byte[] content in contents)
                {
                    w.Write((long)content.Length);
                    for (int at = 0; at < content.Length; at += PageSize)
                    {
                        w.Write(md5.ComputeHash(content, at, Math.Min(PageSize, content.Length - at)));
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>The pages of each file whose hash differs from the base's (all, where the base has no such page).</summary>
        public static List<int>[] ChangedPages(byte[] hashes, byte[] baseHashes)
        {
            var result = new List<List<int>>();
            var now = new BinaryReader(new MemoryStream(hashes));
            var before = new BinaryReader(new MemoryStream(baseHashes));
            for (int i = 0; now.BaseStream.Position < hashes.Length; i++)
            {
                result.Add(new List<int>());
                long length = now.ReadInt64();
                long baseLength = before.BaseStream.Position < baseHashes.Length ? before.ReadInt64() : 0;
                int pages = (int)((length + PageSize - 1) / PageSize), basePages = (int)((baseLength + PageSize - 1) / PageSize);
                for (int page = 0; page < Math.Max(pages, basePages); page++)
                {
                    byte[] hash = page < pages ? now.ReadBytes(16) : null, baseHash = page < basePages ? before.ReadBytes(16) : null;
                    if (hash != null && (baseHash == null || !hash.SequenceEqual(baseHash)))
                    {
                        result[i].Add(page);
                    }
                }
            }
            return result.ToArray();
        }

        public static byte[] ReadFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var content = new byte[stream.Length];
                for (int read = 0; read < content.Length; )
                {
                    read += stream.Read(content, read, content.Length - read);
                }
                return content;
            }
        }

        public List<Login> Logins()
        {
            var result = new List<Login> { _Admin };
            string file = Path("logins.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] parts = line.Split('\t');
                    result.Add(new Login { Name = parts[0], Password = parts[1], Sysadmin = parts[2] == "1", Windows = parts[3] == "1" });
                }
            }
            return result;
        }

        public Login FindLogin(string name)
        {
            return Logins().FirstOrDefault(l => String.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void SaveLogins(IEnumerable<Login> logins)
        {
            lock (Lock)
            {
                File.WriteAllLines(Path("logins.txt"), logins.Where(l => l != _Admin)
                    .Select(l => String.Join("\t", l.Name, l.Password, l.Sysadmin ? "1" : "0", l.Windows ? "1" : "0")).ToArray());
            }
        }
    }
}
