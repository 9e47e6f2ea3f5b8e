/*
 * Keeps the queue of files to download in the DownloadFilesQueue table and hands them out one at a
 * time. Save only inserts new entries and writes their identity back to the object.
 * PendNextFileForDownload, in one transaction, takes the lowest-Id row whose status is Waiting or
 * InProgress and marks it InProgress. Because InProgress rows stay eligible, the same file keeps
 * being returned until MarkAs moves it to another status. HasItems uses the same selection, and
 * GetDownloadTotalInfo reports the count and total size for two fixed status codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.AgentBLL.DalFactories
{
    public class DownloadFilesQueueDbFactory : BaseDbFactory
    {
        public DownloadFilesQueueDbFactory(SyncCeEngine connection) : base(connection)
        {

        }

        protected override string TableName
        {
            get
            {
                return "DownloadFilesQueue";
            }
        }

        /// <summary>
        /// Only new files (Id zero or below) are accepted; a positive Id throws
        /// NotSupportedException with the id as the message, so existing rows change only through
        /// MarkAs.
        /// </summary>
        public void Save(DownloadTaskFile file)
        {
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                if (file.Id <= 0)
                {
                    Insert(file, transaction);
                    return;
                }
                throw new NotSupportedException(file.Id.ToString());
            });
        }

        /// <summary>
        /// Status is stored as the enum's numeric value and DateCreated as the current UTC time;
        /// the generated identity is written back to file.Id.
        /// </summary>
        private void Insert(DownloadTaskFile file, IDbTransaction transaction)
        {
            var props = new Dictionary<string, object>();

            props.Add("DateCreated", DateTime.UtcNow);
            props.Add("Status", file.Status.GetHashCode());
            props.Add("Size", file.Size);
            props.Add("LastModified", file.LastModified);
            props.Add("TargetPath", file.TargetPath);
            props.Add("StorageId", file.StorageId);
            props.Add("BlobId", file.BlobId);
            props.Add("Decompress", file.Decompress);
            props.Add("PassphraseHash", file.PassphraseHash);
            props.Add("Attributes", file.Attributes);

            file.Id = Insert(transaction, props);
        }

        /// <summary>
        /// Maps one queue row back to a DownloadTaskFile, without reading DateCreated.
        /// Convert.ToString turns a DBNull into an empty string, while the numeric, date and
        /// boolean conversions throw on it.
        /// </summary>
        protected override object FillInfo(IDataReader dataReader)
        {
            return new DownloadTaskFile
                       {
                           Id = Convert.ToInt32(dataReader["Id"]),
                           Status = (DownloadTaskFileStatus)Convert.ToInt32(dataReader["Status"]),
                           Size = Convert.ToInt64(dataReader["Size"]),
                           LastModified = Convert.ToDateTime(dataReader["LastModified"]),
                           TargetPath = Convert.ToString(dataReader["TargetPath"]),
                           StorageId = Convert.ToInt32(dataReader["StorageId"]),
                           BlobId = Convert.ToString(dataReader["BlobId"]),
                           PassphraseHash = Convert.ToString(dataReader["PassphraseHash"]),
                           Decompress = Convert.ToBoolean(dataReader["Decompress"]),
                           Attributes = Convert.ToInt32(dataReader["Attributes"])
                       };
        }

        /// <summary>
        /// Selecting the row and changing its status share one transaction, so the file returned is
        /// already InProgress in the table. Returns null when no Waiting or InProgress row exists.
        /// </summary>
        public DownloadTaskFile PendNextFileForDownload()
        {
            DownloadTaskFile oFile = null;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                oFile = GetNextTask(transaction);
                if (oFile != null)
                {
                    MarkAs(oFile.Id, DownloadTaskFileStatus.InProgress.GetHashCode(), transaction);
                }
            });
            return oFile;
        }

        public void MarkAs(int id, DownloadTaskFileStatus status)
        {
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
                                     {
                                         MarkAs(id, status.GetHashCode(), transaction);
                                     });
        }

        /// <summary>
        /// True when PendNextFileForDownload would return a file; nothing is changed.
        /// </summary>
        public bool HasItems()
        {
            bool bHasItems = false;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
                                     {
                                         var task = GetNextTask(transaction);
                                         bHasItems = task != null;
                                     });
            return bHasItems;
        }

        /// <summary>
        /// The status codes are written into the SQL text as numbers, and ORDER BY Id puts the
        /// oldest entry first. The row is mapped before both usings dispose the reader and the
        /// command.
        /// </summary>
        private DownloadTaskFile GetNextTask(IDbTransaction transaction)
        {
            string tableName = TableName;

            string query = string.Format(@"
SELECT TOP 1 *
FROM {0}
WHERE
	Status in ({1}, {2})
ORDER BY Id
",
                            tableName,
                             DownloadTaskFileStatus.Waiting.GetHashCode(),
                             DownloadTaskFileStatus.InProgress.GetHashCode());

            using (var cmd = CreateCommand(transaction, query))
            using (IDataReader reader = cmd.ExecuteReader())
                if (reader.Read())
                {
                    return (DownloadTaskFile)FillInfo(reader);
                }

            return null;		
        }

        /// <summary>
        /// The "1=1" condition with top 0 selects every row with no limit.
        /// </summary>
        public List<DownloadTaskFile> GetAll()
        {
            List<DownloadTaskFile> files = null;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                files = SelectFor<DownloadTaskFile>(0, new SqlQueryPart("1=1"), transaction);
            });
            return files;
        }   
    
        /// <summary>
        /// Counts the rows with status 1 or 2 and sums their Size. SUM over no rows is NULL, which
        /// becomes 0 here. The direct casts need the provider to return the count as int and the
        /// sum as long.
        /// </summary>
        internal void GetDownloadTotalInfo(out int fileCount, out long totalDataLength)
        {
            int iFileCount = 0;
            long lTotalDataLength = 0;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                string query = string.Format(@"SELECT count(*) as FileCount,
      sum([Size]) as TotalSize
  FROM [{0}]
WHERE [Status] in (1, 2)",
                    TableName);

                using (var cmd = CreateCommand(transaction, query))
                using (IDataReader reader = TryExecuteReader(cmd))
                    if (reader.Read())
                    {
                        iFileCount = (int)reader["FileCount"];
                        object totalSize = reader["TotalSize"];
                        lTotalDataLength = totalSize is DBNull ? 0 : (long)totalSize;
                    }
            });
            fileCount = iFileCount;
            totalDataLength = lTotalDataLength;
        }
    }
}
