/*
 * Builds a RESTORE FILELISTONLY statement over the given backup devices, runs it asynchronously on
 * the shared connection and turns each returned row into a BackupFileInfo collected in DataFiles.
 * Start begins the reader and keeps its handle in _AsyncResult, and End_body later ends that same
 * reader, so End_body only makes sense after Start. The one-letter Type code of each row picks the
 * DatabaseFileType, and each file found is written to the error manager's log.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;


namespace TalreRix.AgentBLL.BackupDB.Adapters
{
    /// <summary>
    /// Извлекает список файлов
    /// </summary>
    class RestoreFileListExecuter : BaseSqlExecuter
    {

        /// <summary>
        /// Получить список файлов.
        /// </summary>
        public List<BackupFileInfo> DataFiles{get;protected set;}


        /// <summary>
        /// Создать объект.
        /// </summary>
        public RestoreFileListExecuter(SqlConnection conn, ITransferDatabaseInfo transferInfo, IErrorManager errorManager)
            : base(conn, transferInfo, errorManager)
        {
        }

        /// <summary>
        /// Стартует выполнение. 
        /// </summary>
        public override void Start(List<string> deviceNames)
        {
            base.Start(deviceNames);
            // The reader is begun but not read here; its IAsyncResult is kept so End_body can
            // finish the same call.
            _AsyncResult = _Command.BeginExecuteReader();
        }

        /// <summary>
        /// Заканчивает действия по окончанию запроса.
        /// </summary>
        protected override void End_body()
        {
            _ErrorManager.Log("Извлечение списка файлов...");
            // A new list replaces any earlier result each time the query is finished, so DataFiles
            // holds only the latest run.
            DataFiles = new List<BackupFileInfo>();
            using (SqlDataReader  reader = _Command.EndExecuteReader(_AsyncResult))
            {
                while (reader.Read())
                {
                    string type = reader["Type"].ToString();
                    DatabaseFileType dataType;

                    // Matching is exact and case-sensitive: only D, L, F and S map to a known
                    // type, and any other value, including an empty one, gives Unknown.
                    if (type == "D")
                        dataType = DatabaseFileType.Data;
                    else if (type == "L")
                        dataType = DatabaseFileType.Log;
                    else if (type == "F")
                        dataType = DatabaseFileType.FullText;
                    else if (type == "S")
                        dataType = DatabaseFileType.FileStream;
                    else
                        dataType = DatabaseFileType.Unknown;

                    var fileInfo = new BackupFileInfo(reader["LogicalName"].ToString(),
                                                      dataType,
                                                      reader["PhysicalName"].ToString());
                    DataFiles.Add(fileInfo);
                    _ErrorManager.Log("File: {0}", fileInfo.ToString());
                }
            }
            _ErrorManager.Log("Извлечение списка файлов завершено.");
        }

        /// <summary>
        /// Возвращает команду, которую нужно выполнить.
        /// Например, sql текст (если это такая команда).
        /// </summary>
        public override string GetCommand(List<string> deviceNames)
        {
            // Device names are joined with commas as given, e.g. {"d1","d2"} gives RESTORE
            // filelistonly FROM d1,d2;.
            return string.Format("RESTORE filelistonly FROM {0};",
                                 string.Join(",", deviceNames.ToArray()));
        }
    }
}
