/*
 * Spools rows into a binary file and reads them back in write order. Each row links a new fragment
 * ID to a previous one, a block ID, a data length and a hash. AddRow numbers new IDs 1, 2, 3 and
 * so on, and rows still waiting for their block ID and length are held in a buffer so the file
 * keeps AddRow order. UpdateRow completes the oldest waiting row and writes everything up to it.
 * OpenForReading flushes the buffer and reopens the file, after which GetNextRow returns rows
 * until RecordCount is reached; each record is four ints and the raw hash bytes.
 */
using System;
using System.IO;
using System.Threading;

namespace TalreRix.RepositoryBLL.IO
{
    public struct PageDataCachRow
    {
        public int OriginalFragmentIdPrev;
        public int OriginalFragmentIdNew;
        public int BlockID;
        public int DataLength;
        public byte[] Hash;

        public override string ToString()
        {
            return string.Format("OFID={0}, OFID(prev)={1}, BlockID={2}, Len={3}",
                OriginalFragmentIdNew, OriginalFragmentIdPrev, BlockID, DataLength);
        }
    }


    public class PageDataCacher : IDisposable
    {
        private readonly object _SyncRoot;
        private readonly string FileName;
        private BinaryWriter _Writer;
        private BinaryReader _Reader;
        private int _RowsRead;
        private int _OriginalFragmentID;

        public int RecordCount { get; private set; }
        private System.Collections.Generic.List<PageDataCachRow> Buffer;

        public PageDataCacher(string filename)
        {
            _SyncRoot = new object();
            Buffer = new System.Collections.Generic.List<PageDataCachRow>();
            _OriginalFragmentID = 1;


            FileName = filename;
            var dir = Path.GetDirectoryName(FileName);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            _Writer = new BinaryWriter(new FileStream(FileName, FileMode.Create, FileAccess.Write));
        }


        public void AddRow(int originalFragmentIdPrev, byte[] hash)
        {
            // Interlocked.Increment returns the incremented value, so subtracting one hands out 1
            // first and a distinct consecutive ID on each call, even across threads.
            var row = new PageDataCachRow
            {
                OriginalFragmentIdPrev = originalFragmentIdPrev,
                OriginalFragmentIdNew = Interlocked.Increment(ref _OriginalFragmentID) - 1,
                BlockID = -1,
                DataLength = -1,
                Hash = hash
            };

            bool lockTaken = false;
            try
            {
                Monitor.Enter(_SyncRoot, ref lockTaken);
                // A row with a positive previous ID needs no block data and goes straight to the
                // file, but only when nothing is waiting, so it cannot overtake an earlier
                // buffered row.
                if (originalFragmentIdPrev > 0 && Buffer.Count == 0)
                {
                    this.Write(row);
                }
                else
                    Buffer.Add(row);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_SyncRoot);
            }
        }


        public void UpdateRow(int blockID, int length)
        {
            var needUpdate = false;

            bool lockTaken = false;
            try
            {

                Monitor.Enter(_SyncRoot, ref lockTaken);

                var count = Buffer.Count;
                for (var i = 0; i < count; i++)
                {
                    var rec = Buffer[i];
                    // Only rows whose previous ID is exactly -1 count as waiting; the struct copy
                    // is changed rather than the buffered entry, which is removed below anyway.
                    if (rec.OriginalFragmentIdPrev == -1 && rec.BlockID == -1 && rec.DataLength == -1)
                    {
                        needUpdate = true;
                        rec.BlockID = blockID;
                        rec.DataLength = length;
                    }
                    _Writer.Write(rec.OriginalFragmentIdPrev);
                    _Writer.Write(rec.OriginalFragmentIdNew);
                    _Writer.Write(rec.BlockID);
                    _Writer.Write(rec.DataLength);
                    _Writer.Write(rec.Hash);
                    RecordCount += 1;

                    if (needUpdate)
                    {
                        // Removes the rows just written, up to and including the filled one. For
                        // example, a buffer of [waiting, prev 5, waiting] becomes [prev 5,
                        // waiting], and the next UpdateRow writes prev 5 and fills the second
                        // waiting row. UpdateRow calls therefore have to come in the order the
                        // waiting rows were added.
                        Buffer.RemoveRange(0, i + 1 );
                        return;
                    }
                }
                // With no waiting row, every buffered row has been written, and the exception is
                // thrown after the lock is released.
                Buffer.Clear();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_SyncRoot);
            }

            if (!needUpdate)
                throw new Exception("UpdateRow not found.");
        }


        /// <summary>
        /// Runs without the lock; rows still waiting are written with -1 as block ID and length.
        /// </summary>
        private void FlushBuffer()
        {
            foreach (var rec in Buffer)
                this.Write(rec);
            Buffer.Clear();
        }


        private void Write(PageDataCachRow row)
        {
            _Writer.Write(row.OriginalFragmentIdPrev);
            _Writer.Write(row.OriginalFragmentIdNew);
            _Writer.Write(row.BlockID);
            _Writer.Write(row.DataLength);
            _Writer.Write(row.Hash);
            RecordCount += 1;
        }



        /// <summary>
        /// Writes at once, outside the lock and the buffer, with a caller-supplied ID, so it
        /// neither advances the ID counter nor waits for buffered rows.
        /// </summary>
        public void AddRow(int originalFragmentIdPrev, int OFID, int blockID, int length, byte[] hash)
        {
            _Writer.Write(originalFragmentIdPrev);
            _Writer.Write(OFID);
            _Writer.Write(blockID);
            _Writer.Write(length);
            _Writer.Write(hash);

            RecordCount += 1;
        }


        public void Dispose()
        {
            if (_Writer != null)
            {
                _Writer.Close();
                _Writer = null;
            }
            if (_Reader != null)
            {
                _Reader.Close();
                _Reader = null;
            }
        }

        public void DeleteFile()
        {
            this.Dispose();
            File.Delete(FileName);
        }

        public void OpenForReading()
        {
            // Flushing before closing keeps buffered rows in the file, and the writer is closed so
            // the file can be reopened for reading.
            FlushBuffer();
            this.Dispose();
            _Reader = new BinaryReader(new FileStream(FileName, FileMode.Open, FileAccess.Read));

            _RowsRead = 0;
        }


        public PageDataCachRow GetNextRow()
        {
            var result = new PageDataCachRow();
            // Past the last written record, every field is -3 and Hash stays null, which signals
            // the end.
            if (_RowsRead >= RecordCount)
            {
                result.OriginalFragmentIdPrev = -3;
                result.OriginalFragmentIdNew = -3;
                result.BlockID = -3;
                result.DataLength = -3;
            }
            else
            {
                result.OriginalFragmentIdPrev = _Reader.ReadInt32();
                result.OriginalFragmentIdNew = _Reader.ReadInt32();
                result.BlockID = _Reader.ReadInt32();
                result.DataLength = _Reader.ReadInt32();
                // Reading assumes 32-byte hashes; a hash of any other length written by AddRow
                // would misalign every following record.
                result.Hash = _Reader.ReadBytes(32);
                _RowsRead++;
            }

            return result;
        }
    }
}
