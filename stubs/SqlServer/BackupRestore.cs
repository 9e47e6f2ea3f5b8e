// Stands in for Microsoft SQL Server: BACKUP and RESTORE through a virtual device. The device is
// the client's VirtualDeviceSet (006's VDI stand-in), found through the port file it writes under
// the temp path (talrerix-vdi/MSSQLSERVER/<set name>) and driven with Write and Read commands of
// 64 KiB blocks. A backup stream is: a header block ("SSET" at 0, the kind, the database, its
// recovery model and its files with their lengths, "MQDA" 24 bytes before the block's end and the
// number of data blocks 14 bytes before it), the data blocks, and a trailer block ("TAIL" and the
// number of data blocks again) that marks the end. A full backup's data blocks hold the files,
// each padded to whole blocks; a differential's hold the 8 KiB pages changed since the last full
// backup, a log backup's the pages changed since the last backup of the log chain (full or log),
// each page as a record: file index, page number, the page. STOPAT and the like are taken and have
// no effect: these backups carry no points in time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace TalreRix.SqlServer
{
    /// <summary>
    /// Carries BACKUP and RESTORE statements over a virtual device. Device connects to the loopback
    /// port that the client's set published and sends the set name. It then moves 64 KiB blocks
    /// with Read and Write commands, while Append and Take buffer bytes across block edges. Backup
    /// reads every database file, takes Catalog.Hashes of the contents and writes the header, the
    /// data blocks and the trailer. A full or log backup that is not COPY_ONLY then stores those
    /// hashes as the base that later log and differential backups compare against. Restore reads
    /// the header, rebuilds the files of a full backup or patches in the pages of a differential or
    /// log one, checks the trailer, and then saves the catalog entry and fresh base hashes.
    /// </summary>
    class Device : IDisposable
    {
        public const int BlockSize = 65536;
        private readonly Socket _Socket;
        private readonly BinaryReader _Reader;
        private readonly BinaryWriter _Writer;
        private readonly string _Name;
        private byte[] _Block;
        private int _At;

        private Device(string name, int port)
        {
            _Name = name;
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _Socket.Connect(IPAddress.Loopback, port);
            var stream = new NetworkStream(_Socket);
            _Reader = new BinaryReader(stream);
            _Writer = new BinaryWriter(stream);
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            _Writer.Write(bytes.Length);
            _Writer.Write(bytes);
            _Writer.Flush();
        }

        public static Device Open(string name)
        {
            string file = Path.Combine(Path.Combine(Path.Combine(Path.GetTempPath(), "talrerix-vdi"), "MSSQLSERVER"), name);
            try
            {
                return new Device(name, Int32.Parse(File.ReadAllText(file)));
            }
            catch (Exception e)
            {
                if (e is IOException || e is SocketException || e is FormatException || e is UnauthorizedAccessException)
                {
                    // Any failure to reach the device gives this one message with a fixed
                    // file-not-found code: a missing port file, a refused connection, an
                    // unreadable port number or denied access. SQL Server instead reports the
                    // operating system error that actually occurred.
                    throw new ServerError(3201, String.Format("Cannot open backup device '{0}'. Operating system error 0x80070002(The system cannot find the file specified.).", name));
                }
                throw;
            }
        }

        private int Command(DeviceCommandCode code, byte[] data)
        {
            _Writer.Write((byte)code);
            _Writer.Write((uint)BlockSize);
            if (data != null)
            {
                _Writer.Write(data);
            }
            _Writer.Flush();
            return _Reader.ReadInt32();
        }

        public void Write(byte[] block)
        {
            int code;
            try
            {
                code = Command(DeviceCommandCode.Write, block);
            }
            catch (IOException e)
            {
                throw new ServerError(3202, String.Format("Write on \"{0}\" failed: {1}", _Name, e.Message));
            }
            if (code != 0)
            {
                throw new ServerError(3202, String.Format("Write on \"{0}\" failed: {1}", _Name, code));
            }
        }

        public byte[] Read()
        {
            try
            {
                int code = Command(DeviceCommandCode.Read, null);
                byte[] block = code == 0 ? _Reader.ReadBytes(BlockSize) : null;
                if (block == null || block.Length != BlockSize)
                {
                    throw new ServerError(3203, String.Format("Read on \"{0}\" failed: {1}", _Name, code));
                }
                return block;
            }
            catch (IOException e)
            {
                throw new ServerError(3203, String.Format("Read on \"{0}\" failed: {1}", _Name, e.Message));
            }
        }

        /// <summary>Appends bytes to the stream, writing each block as it fills.</summary>
        public void Append(byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                if (_Block == null)
                {
                    _Block = new byte[BlockSize];
                    _At = 0;
                }
                int n = Math.Min(count, BlockSize - _At);
                Buffer.BlockCopy(data, offset, _Block, _At, n);
                _At += n;
                offset += n;
                count -= n;
                if (_At == BlockSize)
                {
                    Write(_Block);
                    _Block = null;
                }
            }
        }

        /// <summary>Writes out the block begun, padded with zeros.</summary>
        public void EndBlock()
        {
            if (_Block != null)
            {
                Write(_Block);
                _Block = null;
            }
        }

        /// <summary>Takes bytes from the stream, reading blocks as needed.</summary>
        public void Take(byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                if (_Block == null || _At == BlockSize)
                {
                    _Block = Read();
                    _At = 0;
                }
                int n = Math.Min(count, BlockSize - _At);
                Buffer.BlockCopy(_Block, _At, data, offset, n);
                _At += n;
                offset += n;
                count -= n;
            }
        }

        /// <summary>Skips the rest of the block begun: the next Take starts a new one.</summary>
        public void Align()
        {
            _Block = null;
        }

        /// <summary>Skips the rest of the block begun and reads the next whole block.</summary>
        public byte[] NextBlock()
        {
            Align();
            return Read();
        }

        public void Dispose()
        {
            _Socket.Close();
        }
    }

    enum DeviceCommandCode : byte
    {
        Read = 1,
        Write = 2
    }

    /// <summary>The header block of a backup stream.</summary>
    class BackupHeader
    {
        public const int RecordSize = 8 + Catalog.PageSize;
        public byte Kind;
        public string Database;
        public int RecoveryModel, Records, Blocks;
        public readonly List<DbFile> Files = new List<DbFile>();
        public readonly List<long> Lengths = new List<long>();

        public string KindName
        {
            get { return Kind == 2 ? "BACKUP LOG" : "BACKUP DATABASE"; }
        }

        public byte[] ToBlock()
        {
            var text = new StringBuilder();
            text.AppendFormat("database={0}\nrecovery={1}\nrecords={2}\n", Database, RecoveryModel, Records);
            for (int i = 0; i < Files.Count; i++)
            {
                text.AppendFormat("file={0}|{1}|{2}|{3}\n", Files[i].LogicalName, Files[i].Type, Files[i].Path, Lengths[i]);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
            var block = new byte[Device.BlockSize];
            // The data block count is stored in two bytes, so a backup of more than 65535 blocks
            // of 64 KiB (about 4 GiB) fails here. SQL Server has no such limit on backup size.
            if (bytes.Length > block.Length - 64 || Blocks > ushort.MaxValue)
            {
                throw new ServerError(3013, "The database is too large for a backup of the SQL Server stand-in.");
            }
            Encoding.ASCII.GetBytes("SSET").CopyTo(block, 0);
            block[4] = Kind;
            BitConverter.GetBytes(bytes.Length).CopyTo(block, 5);
            bytes.CopyTo(block, 9);
            Encoding.ASCII.GetBytes("MQDA").CopyTo(block, block.Length - 24);
            BitConverter.GetBytes((ushort)Blocks).CopyTo(block, block.Length - 14);
            return block;
        }

        public static BackupHeader FromBlock(byte[] block, string device)
        {
            if (Encoding.ASCII.GetString(block, 0, 4) != "SSET" || Encoding.ASCII.GetString(block, block.Length - 24, 4) != "MQDA")
            {
                throw IncorrectlyFormed(device);
            }
            var header = new BackupHeader { Kind = block[4], Blocks = BitConverter.ToUInt16(block, block.Length - 14) };
            foreach (string line in Encoding.UTF8.GetString(block, 9, BitConverter.ToInt32(block, 5)).Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string value = line.Substring(eq + 1);
                switch (line.Substring(0, eq))
                {
                    case "database": header.Database = value; break;
                    case "recovery": header.RecoveryModel = Int32.Parse(value); break;
                    case "records": header.Records = Int32.Parse(value); break;
                    case "file":
                        string[] parts = value.Split('|');
                        header.Files.Add(new DbFile { LogicalName = parts[0], Type = Int32.Parse(parts[1]), Path = parts[2] });
                        header.Lengths.Add(Int64.Parse(parts[3]));
                        break;
                }
            }
            return header;
        }

        public static ServerError IncorrectlyFormed(string device)
        {
            return new ServerError(3241, String.Format("The media family on device '{0}' is incorrectly formed. SQL Server cannot process this media family.", device));
        }

        public static byte[] Trailer(int blocks)
        {
            var block = new byte[Device.BlockSize];
            Encoding.ASCII.GetBytes("TAIL").CopyTo(block, 0);
            BitConverter.GetBytes(blocks).CopyTo(block, 4);
            return block;
        }
    }

    static class BackupRestore
    {
        /// <summary>The backups running now, as "command|database" (sys.dm_exec_requests).</summary>
        private static readonly HashSet<string> Running = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static bool IsRunning(string command, string database)
        {
            lock (Running)
            {
                return Running.Contains(command + "|" + database);
            }
        }

        private static bool Has(string options, string word)
        {
            // quoted names and paths do not count
            return Regex.IsMatch(Regex.Replace(options ?? String.Empty, "'(?:[^']|'')*'", "''"), @"\b" + word + @"\b", RegexOptions.IgnoreCase);
        }

        /// <summary>BACKUP DATABASE|LOG name TO VIRTUAL_DEVICE='set' [WITH DIFFERENTIAL|COPY_ONLY]; returns the pages written.</summary>
        public static int Backup(Catalog catalog, bool log, string name, string deviceName, string options)
        {
            string statement = log ? "BACKUP LOG" : "BACKUP DATABASE";
            try
            {
                Database db = catalog.Find(name);
                if (db == null)
                {
                    throw new ServerError(911, String.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
                }
                if (db.State != "ONLINE")
                {
                    throw new ServerError(927, String.Format("Database '{0}' cannot be opened. It is in the middle of a restore.", db.Name));
                }
                bool differential = !log && Has(options, "DIFFERENTIAL"), copyOnly = Has(options, "COPY_ONLY");
                string diffBase = catalog.Path(db.Name + ".diffbase"), logBase = catalog.Path(db.Name + ".logbase");
                if (log && db.RecoveryModel == 3)
                {
                    throw new ServerError(4208, "The statement BACKUP LOG is not allowed while the recovery model is SIMPLE. Use BACKUP DATABASE or change the recovery model using ALTER DATABASE.");
                }
                if (log && !File.Exists(logBase))
                {
                    throw new ServerError(4214, "BACKUP LOG cannot be performed because there is no current database backup.");
                }
                if (differential && !File.Exists(diffBase))
                {
                    throw new ServerError(3035, String.Format("Cannot perform a differential backup for database \"{0}\", because a current database backup does not exist. Perform a full database backup by reissuing BACKUP DATABASE, omitting the WITH DIFFERENTIAL option.", db.Name));
                }
                lock (Running)
                {
                    Running.Add(statement + "|" + db.Name);
                }
                try
                {
                    List<byte[]> contents = db.Files.Select(f => Catalog.ReadFile(f.Path)).ToList();
                    byte[] hashes = Catalog.Hashes(contents);
                    var header = new BackupHeader { Kind = (byte)(log ? 2 : differential ? 1 : 0), Database = db.Name, RecoveryModel = db.RecoveryModel };
                    header.Files.AddRange(db.Files);
                    header.Lengths.AddRange(contents.Select(c => (long)c.Length));
                    List<int>[] pages = null;
                    if (header.Kind == 0)
                    {
                        header.Blocks = contents.Sum(c => (c.Length + Device.BlockSize - 1) / Device.BlockSize);
                    }
                    else
                    {
                        pages = Catalog.ChangedPages(hashes, File.ReadAllBytes(log ? logBase : diffBase));
                        header.Records = pages.Sum(p => p.Count);
                        header.Blocks = (int)(((long)header.Records * BackupHeader.RecordSize + Device.BlockSize - 1) / Device.BlockSize);
                    }
                    byte[] first = header.ToBlock();
                    using (Device device = Device.Open(deviceName))
                    {
                        device.Write(first);
                        for (int i = 0; i < contents.Count; i++)
                        {
                            if (pages == null)
                            {
                                device.Append(contents[i], 0, contents[i].Length);
                                device.EndBlock();
                                continue;
                            }
                            foreach (int page in pages[i])
                            {
                                var record = new byte[BackupHeader.RecordSize];
                                BitConverter.GetBytes(i).CopyTo(record, 0);
                                BitConverter.GetBytes(page).CopyTo(record, 4);
                                Buffer.BlockCopy(contents[i], page * Catalog.PageSize, record, 8, Math.Min(Catalog.PageSize, contents[i].Length - page * Catalog.PageSize));
                                device.Append(record, 0, record.Length);
                            }
                        }
                        device.EndBlock();
                        device.Write(BackupHeader.Trailer(header.Blocks));
                    }
                    if (!copyOnly && header.Kind != 1)
                    {
                        File.WriteAllBytes(logBase, hashes);
                        if (header.Kind == 0)
                        {
                            File.WriteAllBytes(diffBase, hashes);
                        }
                    }
                    return pages == null ? contents.Sum(c => (c.Length + Catalog.PageSize - 1) / Catalog.PageSize) : header.Records;
                }
                finally
                {
                    lock (Running)
                    {
                        Running.Remove(statement + "|" + db.Name);
                    }
                }
            }
            catch (ServerError e)
            {
                throw e.Then(3013, statement + " is terminating abnormally.");
            }
        }

        /// <summary>RESTORE FILELISTONLY: the files in the stream's header.</summary>
        public static Result FileList(string deviceName)
        {
            try
            {
                BackupHeader header;
                using (Device device = Device.Open(deviceName))
                {
                    header = BackupHeader.FromBlock(device.Read(), deviceName);
                }
                // Only five columns come back. SQL Server's RESTORE FILELISTONLY returns many
                // more, such as Size and MaxSize.
                var result = new Result(new[] { "LogicalName", "PhysicalName", "Type", "FileGroupName", "FileId" },
                    typeof(string), typeof(string), typeof(string), typeof(string), typeof(int));
                for (int i = 0; i < header.Files.Count; i++)
                {
                    DbFile file = header.Files[i];
                    result.Add(file.LogicalName, file.Path, file.Type == 1 ? "L" : file.Type == 2 ? "S" : "D", file.Type == 0 ? "PRIMARY" : null, i + 1);
                }
                return result;
            }
            catch (ServerError e)
            {
                throw e.Then(3013, "RESTORE FILELIST is terminating abnormally.");
            }
        }

        /// <summary>RESTORE DATABASE|LOG name FROM VIRTUAL_DEVICE='set' WITH ...; returns the pages written.</summary>
        public static int Restore(Catalog catalog, bool log, string name, string deviceName, string options)
        {
            string statement = log ? "RESTORE LOG" : "RESTORE DATABASE";
            try
            {
                var moves = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in Regex.Matches(options ?? String.Empty, @"\bmove '((?:[^']|'')*)' to '((?:[^']|'')*)'", RegexOptions.IgnoreCase))
                {
                    moves[m.Groups[1].Value.Replace("''", "'")] = m.Groups[2].Value.Replace("''", "'");
                }
                Match standby = Regex.Match(options ?? String.Empty, @"\bSTANDBY = '((?:[^']|'')*)'", RegexOptions.IgnoreCase);
                Database target = catalog.Find(name), db;
                int pages = 0;
                using (Device device = Device.Open(deviceName))
                {
                    BackupHeader header = BackupHeader.FromBlock(device.Read(), deviceName);
                    if (log != (header.Kind == 2))
                    {
                        throw new ServerError(3135, String.Format("The backup set in file '{0}' was created by {1} and cannot be used for this restore operation.", deviceName, header.KindName));
                    }
                    foreach (string logical in moves.Keys)
                    {
                        if (!header.Files.Any(f => String.Equals(f.LogicalName, logical, StringComparison.OrdinalIgnoreCase)))
                        {
                            throw new ServerError(3234, String.Format("Logical file '{0}' is not part of database '{1}'. Use RESTORE FILELISTONLY to list the logical file names.", logical, header.Database));
                        }
                    }
                    if (header.Kind == 0)
                    {
                        db = RestoreFull(catalog, target, name, header, moves, Has(options, "REPLACE"), device);
                    }
                    else
                    {
                        // Only the target's state is checked here. No sequence numbers are kept,
                        // so a differential or log backup is applied even when it is out of order,
                        // a repeat, or taken from another database with matching logical file
                        // names. SQL Server refuses a backup that does not follow the chain
                        // already restored.
                        if (target == null || !target.TakesRestores)
                        {
                            throw new ServerError(3117, "The log or differential backup cannot be restored because no files are ready to rollforward.");
                        }
                        db = target;
                        RestorePages(db, header, device);
                    }
                    if (Encoding.ASCII.GetString(device.NextBlock(), 0, 4) != "TAIL")
                    {
                        throw BackupHeader.IncorrectlyFormed(deviceName);
                    }
                    pages = header.Kind == 0 ? header.Lengths.Sum(l => (int)((l + Catalog.PageSize - 1) / Catalog.PageSize)) : header.Records;
                }
                db.Standby = standby.Success;
                db.State = Has(options, "NORECOVERY") ? "RESTORING" : "ONLINE";
                if (db.Standby)
                {
                    // the undo file: these restores leave no transactions to undo
                    File.WriteAllBytes(standby.Groups[1].Value.Replace("''", "'"), new byte[0]);
                }
                lock (catalog.Lock)
                {
                    catalog.Save(db);
                    byte[] hashes = Catalog.Hashes(db.Files.Select(f => Catalog.ReadFile(f.Path)).ToList());
                    File.WriteAllBytes(catalog.Path(db.Name + ".logbase"), hashes);
                    if (db != target)
                    {
                        File.WriteAllBytes(catalog.Path(db.Name + ".diffbase"), hashes);
                    }
                }
                return pages;
            }
            catch (ServerError e)
            {
                throw e.Then(3013, statement + " is terminating abnormally.");
            }
        }

        private static Database RestoreFull(Catalog catalog, Database target, string name, BackupHeader header, Dictionary<string, string> moves, bool replace, Device device)
        {
            if (target != null && !replace && !target.TakesRestores)
            {
                if (!String.Equals(header.Database, target.Name, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ServerError(3154, String.Format("The backup set holds a backup of a database other than the existing '{0}' database.", target.Name));
                }
                if (target.RecoveryModel != 3)
                {
                    throw new ServerError(3159, String.Format("The tail of the log for the database \"{0}\" has not been backed up. Use BACKUP LOG WITH NORECOVERY to backup the log if it contains work you do not want to lose. Use the WITH REPLACE or WITH STOPAT clause of the RESTORE statement to just overwrite the contents of the log.", target.Name));
                }
            }
            var db = new Database { Name = target != null ? target.Name : name, Id = target != null ? target.Id : catalog.NextId(), RecoveryModel = header.RecoveryModel };
            ServerError planning = null;
            foreach (DbFile file in header.Files)
            {
                string path;
                path = Path.GetFullPath(moves.TryGetValue(file.LogicalName, out path) ? path : file.Path);
                db.Files.Add(new DbFile { LogicalName = file.LogicalName, Type = file.Type, Path = path });
                Database owner = catalog.Databases().FirstOrDefault(d => d.Id != db.Id && d.Files.Any(f => f.Path == path));
                if (owner != null)
                {
                    string message = String.Format("The file '{0}' cannot be overwritten.  It is being used by database '{1}'.", path, owner.Name);
                    planning = planning == null ? new ServerError(1834, message) : planning.Then(1834, message);
                    planning.Then(3156, String.Format("File '{0}' cannot be restored to '{1}'. Use WITH MOVE to identify a valid location for the file.", file.LogicalName, path));
                }
            }
            if (planning != null)
            {
                throw planning.Then(3119, "Problems were identified while planning for the RESTORE statement. Previous messages provide details.");
            }
            // The files are written beside their places and put there at the end, so that no half
            // written .mdf shows up as a database.
            for (int i = 0; i < db.Files.Count; i++)
            {
                var content = new byte[header.Lengths[i]];
                device.Take(content, 0, content.Length);
                device.Align();
                File.WriteAllBytes(db.Files[i].Path + ".restoring", content);
            }
            lock (catalog.Lock)
            {
                if (target != null)
                {
                    foreach (DbFile old in target.Files.Where(o => !db.Files.Any(f => f.Path == o.Path)))
                    {
                        File.Delete(old.Path);
                    }
                }
                foreach (DbFile file in db.Files)
                {
                    File.Delete(file.Path);
                    File.Move(file.Path + ".restoring", file.Path);
                }
                catalog.Save(db);
            }
            return db;
        }

        /// <summary>Writes the pages of a differential or log backup into the database's files.</summary>
        private static void RestorePages(Database db, BackupHeader header, Device device)
        {
            var paths = new string[header.Files.Count];
            for (int i = 0; i < paths.Length; i++)
            {
                DbFile file = db.Files.FirstOrDefault(f => String.Equals(f.LogicalName, header.Files[i].LogicalName, StringComparison.OrdinalIgnoreCase));
                if (file == null)
                {
                    throw new ServerError(3234, String.Format("Logical file '{0}' is not part of database '{1}'. Use RESTORE FILELISTONLY to list the logical file names.", header.Files[i].LogicalName, db.Name));
                }
                paths[i] = file.Path;
                using (var stream = new FileStream(paths[i], FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    stream.SetLength(header.Lengths[i]);
                }
            }
            var record = new byte[BackupHeader.RecordSize];
            for (int r = 0; r < header.Records; r++)
            {
                device.Take(record, 0, record.Length);
                int index = BitConverter.ToInt32(record, 0);
                long at = (long)BitConverter.ToInt32(record, 4) * Catalog.PageSize;
                using (var stream = new FileStream(paths[index], FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    stream.Position = at;
                    stream.Write(record, 8, (int)Math.Min(Catalog.PageSize, header.Lengths[index] - at));
                }
            }
        }
    }
}
