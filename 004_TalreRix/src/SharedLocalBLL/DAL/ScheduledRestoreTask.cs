/*
 * Holds the settings of one scheduled restore task and converts them to and from flat XML. ToXml
 * writes a root element whose attributes carry the scalar settings, plus a CDATA child holding the
 * serialized target connection settings. LoadFromXml reads the same names back and supplies
 * defaults for absent attributes. Several attributes are written and read only under matching
 * conditions (scenario, file naming, decryption, source type), so the two methods must change
 * together. Scenario-based helpers drive CheckParameters and the XML conditions, and the remaining
 * classes are serializable records for task details, restored revisions, restore logs and
 * summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.Workers;
using System.IO;
using System.Xml;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class ScheduledRestoreTask
    {
        /// <summary>
        /// Written as the root's version attribute on each ToXml call.
        /// </summary>
        private const int I_VERSION = 1;

        public int Id;
        public CommonStatus Status;
        public int SqlServerId;
        public ScenarioType Scenario;
        public bool RunCheckDb;
        public bool DropDbAfterRestore;
        public RevSourceType SourceType;

        //in format: "empty: copy all, Name1, Name2": empty - first element is empty and indicates that we have to copy all dbnames
        //          "Name1, Name2": copy only these dbs
        public string CloudDatabaseNames;
        public string SourceLocalFolder;
        public bool IncludeSubfolders;
        public string[] FtpFolders;
        /// <summary>
        /// Null is treated as "no ids" by IsSubscribedTo, GetAllCloudDatabaseIds and ToXml. An
        /// empty array is written as an empty cloudDbs attribute, which LoadFromXml skips, so it
        /// loads back as null.
        /// </summary>
        public int[] CurrentAgentCloudDatabaseIds;
        /// <summary>
        /// Same null and empty handling as CurrentAgentCloudDatabaseIds, stored under the
        /// cloudDbsExt attribute.
        /// </summary>
        public int[] AnotherAgentsCloudDatabaseIds;
        public string DownloadTargetFolder;
        public RevBackupTypeFlags BackupTypes;
        public ConnectionSettings TargetConnectionSettings;
        public string TargetDbNameTemplate;
        public string DataFilesFolder;
        public string LogFilesFolder;
        public RestoredDataFileNaming DataFileNaming;
        public string DataFilesTemplate;
        public string LogFilesTemplate;
        public bool NeedDecrypt;
        /// <summary>
        /// Stored in the XML only when NeedDecrypt is set, and read back only then.
        /// </summary>
        public string Passphrase;
        public bool RestoreAsNoRecovery;
        public bool RestoreWithSpecifiedName;

        /// <summary>
        /// The task's settings as XML, as they are stored with the task.
        /// </summary>
        public string Parameters
        {
            // Rebuilt by ToXml on every read, so it reflects the field values at that moment.
            get { return ToXml(); }
        }

        /// <summary>
        /// Returns false only for ColdStandby with RestoreAsNoRecovery set. For example,
        /// KeepLiveCopy gives true whatever the flag, and so does ColdStandby without NoRecovery.
        /// </summary>
        public bool ResultIsLiveDb()
        {
            return Scenario != ScenarioType.ColdStandby || !RestoreAsNoRecovery;
        }

        /// <summary>
        /// True only for the ColdStandby scenario.
        /// </summary>
        public bool RestoreSingleRevision()
        {
            return Scenario == ScenarioType.ColdStandby;
        }

        /// <summary>
        /// True for every scenario except AutoValidate, so ColdStandby and KeepLiveCopy both get
        /// true.
        /// </summary>
        public bool RestoreOnlyLast()
        {
            return Scenario != ScenarioType.AutoValidate;
        }

        /// <summary>
        /// True only for AutoValidate. ToXml also uses this to decide whether the dropDb attribute
        /// is written.
        /// </summary>
        public bool CanDropDb()
        {
            return Scenario == ScenarioType.AutoValidate;
        }

        /// <summary>
        /// Every non-ColdStandby scenario needs the specified name. ColdStandby follows
        /// RestoreWithSpecifiedName, which LoadFromXml reads only for that scenario.
        /// </summary>
        public bool IsNeedRestoreWithSpecifiedName()
        {
            if(Scenario != ScenarioType.ColdStandby)
                return true;
            return RestoreWithSpecifiedName;
        }

        /// <summary>
        /// Checks this agent's list first, then the other agents' list. A null list counts as not
        /// containing the id.
        /// </summary>
        public bool IsSubscribedTo(int cloudDatabaseId)
        {
            if (CurrentAgentCloudDatabaseIds != null && Array.IndexOf(CurrentAgentCloudDatabaseIds, cloudDatabaseId) >= 0)
                return true;

            if (AnotherAgentsCloudDatabaseIds != null && Array.IndexOf(AnotherAgentsCloudDatabaseIds, cloudDatabaseId) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Lazy iterator that yields this agent's ids and then the other agents' ids, without
        /// removing duplicates. For example, {1,2} and {2,5} yield 1, 2, 2, 5.
        /// </summary>
        public IEnumerable<int> GetAllCloudDatabaseIds()
        {
            if (CurrentAgentCloudDatabaseIds != null)
            {
                foreach (int id in CurrentAgentCloudDatabaseIds)
                {
                    yield return id;
                }
            }

            if (AnotherAgentsCloudDatabaseIds != null)
            {
                foreach (int id in AnotherAgentsCloudDatabaseIds)
                {
                    yield return id;
                }
            }
        }

        /// <summary>
        /// Every attribute must be written before the TargetConnectionSettings child element is
        /// started, because XmlTextWriter cannot add attributes to root once a child element has
        /// begun.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();

            // Disposing the writers flushes the buffered XML into sb before it is returned.
            using (StringWriter sw = new StringWriter(sb))
            using (XmlTextWriter xtw = new XmlTextWriter(sw))
            {
                xtw.WriteStartElement("root");
                xtw.WriteAttributeString("version", I_VERSION.ToString());
                // Enums are written as their integer values, so renumbering an enum changes how
                // existing stored tasks load.
                xtw.WriteAttributeString("scenario", ((int)Scenario).ToString());
                xtw.WriteAttributeString("sourceLocalFolder", SourceLocalFolder);
                // Booleans are written as "1" or "0" and read back with GetXmlBool.
                xtw.WriteAttributeString("includeSubfolders", IncludeSubfolders ? "1" : "0");
                xtw.WriteAttributeString("sourceType", ((int)SourceType).ToString());
                // Null and empty arrays both leave the attribute out. LoadFromXml splits on the
                // same ';' and drops empty entries.
                if (FtpFolders != null && FtpFolders.Length > 0)
                {
                    xtw.WriteAttributeString("ftpFolders", String.Join(";", FtpFolders));
                }

                if (CurrentAgentCloudDatabaseIds != null)
                {
                    // Ids become a comma-separated list; for example, {3,7,12} gives "3,7,12",
                    // which StringToIntArray parses back.
                    string s = String.Join(",", (from x in CurrentAgentCloudDatabaseIds select x.ToString()).ToArray());
                    xtw.WriteAttributeString("cloudDbs", s);
                }

                if (AnotherAgentsCloudDatabaseIds != null)
                {
                    string s = String.Join(",", (from x in AnotherAgentsCloudDatabaseIds select x.ToString()).ToArray());
                    xtw.WriteAttributeString("cloudDbsExt", s);
                }

                if (!String.IsNullOrEmpty(CloudDatabaseNames))
                {
                    xtw.WriteAttributeString("cloudDbNames", CloudDatabaseNames);
                }

                xtw.WriteAttributeString("backupTypes", ((int)BackupTypes).ToString());
                xtw.WriteAttributeString("restoredDbTemplate", TargetDbNameTemplate);
                xtw.WriteAttributeString("dataFilesFolder", DataFilesFolder);
                xtw.WriteAttributeString("logFilesFolder", LogFilesFolder);
                xtw.WriteAttributeString("dataFileNaming", ((int)DataFileNaming).ToString());
                // Templates are stored only with UseTemplate naming. LoadFromXml reads them only
                // then, passing the default templates as fallbacks.
                if (DataFileNaming == RestoredDataFileNaming.UseTemplate)
                {
                    xtw.WriteAttributeString("dataFilesTemplate", DataFilesTemplate);
                    xtw.WriteAttributeString("logFilesTemplate", LogFilesTemplate);
                }
                // noRecovery and withSpecName are written only for ColdStandby and only when true.
                // LoadFromXml reads them only for ColdStandby and leaves both fields untouched for
                // other scenarios.
                if (Scenario == ScenarioType.ColdStandby && RestoreAsNoRecovery)
                {
                    xtw.WriteAttributeString("noRecovery", "1");
                }
                if (Scenario == ScenarioType.ColdStandby && RestoreWithSpecifiedName)
                {
                    xtw.WriteAttributeString("withSpecName", "1");
                }
                xtw.WriteAttributeString("needDecrypt", NeedDecrypt ? "1" : "0");
                if (NeedDecrypt)
                {
                    xtw.WriteAttributeString("passphrase", Passphrase);
                }
                xtw.WriteAttributeString("runCheckDb", RunCheckDb ? "1" : "0");

                // dropDb is written only for AutoValidate, while LoadFromXml reads it in every
                // scenario with false as the default.
                if (CanDropDb())
                {
                    xtw.WriteAttributeString("dropDb", DropDbAfterRestore ? "1" : "0");
                }
                // The download folder is kept only for non-local sources, and only when it is
                // non-empty.
                if (SourceType != RevSourceType.LocalDisk)
                {
                    if (!String.IsNullOrEmpty(DownloadTargetFolder))
                    {
                        xtw.WriteAttributeString("downloadTargetFolder", DownloadTargetFolder);
                    }
                }

                // The connection settings are serialized by XmlSerializationWorker as a separate
                // XML text and wrapped in CDATA, so their markup stays text rather than nested
                // elements.
                string s1 = XmlSerializationWorker.ObjectToXml(TargetConnectionSettings);
                xtw.WriteStartElement("TargetConnectionSettings");
                xtw.WriteCData(s1);
                xtw.WriteEndElement();

                xtw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// LoadXml throws on malformed input before any field is assigned. Fields read under a
        /// condition (templates, passphrase, download folder, NoRecovery, specified name, id lists,
        /// FTP folders) keep their previous values when the condition is false or the attribute is
        /// empty.
        /// </summary>
        public void LoadFromXml(string xml, IErrorManager errorManager)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlSerializationWorker worker = new XmlSerializationWorker(errorManager);

            string xmlSettings = XmlWorker.GetXmlString(doc, "root/TargetConnectionSettings");
            // The errorManager goes to the worker; only the Value of the query result is assigned
            // to TargetConnectionSettings.
            ServiceQueryResult<ConnectionSettings> settingsResult = worker.GetServiceQueryResultFromXml<ConnectionSettings>(xmlSettings);
            TargetConnectionSettings = settingsResult.Value;
            // Absent scenario and source type attributes load as ColdStandby and LocalDisk.
            Scenario = (ScenarioType)XmlWorker.GetXmlInt(doc, "root/@scenario", (int)ScenarioType.ColdStandby);
            SourceType = (RevSourceType)XmlWorker.GetXmlInt(doc, "root/@sourceType", (int)RevSourceType.LocalDisk);
            CloudDatabaseNames = XmlWorker.GetXmlString(doc, "root/@cloudDbNames", String.Empty);
            SourceLocalFolder = XmlWorker.GetXmlString(doc, "root/@sourceLocalFolder");
            IncludeSubfolders = XmlWorker.GetXmlBool(doc, "root/@includeSubfolders", false);
            string ftpFoldersString = XmlWorker.GetXmlString(doc, "root/@ftpFolders", String.Empty);
            // Without the attribute, FtpFolders keeps its prior value, which is null on a new
            // task.
            if (!String.IsNullOrEmpty(ftpFoldersString))
            {
                FtpFolders = ftpFoldersString.Split(new []{';'}, StringSplitOptions.RemoveEmptyEntries);
            }
            
            BackupTypes = (RevBackupTypeFlags)XmlWorker.GetXmlInt(doc, "root/@backupTypes", (int)RevBackupTypeFlags.Full);
            TargetDbNameTemplate = XmlWorker.GetXmlString(doc, "root/@restoredDbTemplate");
            DataFilesFolder = XmlWorker.GetXmlString(doc, "root/@dataFilesFolder", String.Empty);
            if (String.IsNullOrEmpty(DataFilesFolder))
            {
                //backward compatibility
                DataFilesFolder = XmlWorker.GetXmlString(doc, "root/@rootDataFolder");
            }
            // Passing DataFilesFolder as the default means task XML without logFilesFolder puts
            // log files in the data files folder.
            LogFilesFolder = XmlWorker.GetXmlString(doc, "root/@logFilesFolder", DataFilesFolder); //backward compatibility
            DataFileNaming = (RestoredDataFileNaming)XmlWorker.GetXmlInt(doc, "root/@dataFileNaming",
                                                                         (int) RestoredDataFileNaming.UseOriginal);
            if (DataFileNaming == RestoredDataFileNaming.UseTemplate)
            {
                // The default templates give "%db.%ext" and "%db_log.%ext".
                DataFilesTemplate = XmlWorker.GetXmlString(doc, "root/@dataFilesTemplate", GetDefaultDataFilesTemplate());
                LogFilesTemplate = XmlWorker.GetXmlString(doc, "root/@logFilesTemplate", GetDefaultLogFilesTemplate());
            }
            NeedDecrypt = XmlWorker.GetXmlBool(doc, "root/@needDecrypt", false);
            if (NeedDecrypt)
            {
                Passphrase = XmlWorker.GetXmlString(doc, "root/@passphrase");
            }
            RunCheckDb = XmlWorker.GetXmlBool(doc, "root/@runCheckDb", false);
            DropDbAfterRestore = XmlWorker.GetXmlBool(doc, "root/@dropDb", false);

            string dbIds = XmlWorker.GetXmlString(doc, "root/@cloudDbs", String.Empty);
            if (!String.IsNullOrEmpty(dbIds))
            {
                // For example, "3, 7,x,12" loads as {3,7,12}, because parts that fail to parse are
                // dropped.
                List<int> ids = StringToIntArray(dbIds);
                CurrentAgentCloudDatabaseIds = ids.ToArray();
            }

            string anotherAgentsDbIds = XmlWorker.GetXmlString(doc, "root/@cloudDbsExt", String.Empty);
            if (!String.IsNullOrEmpty(anotherAgentsDbIds))
            {
                List<int> ids = StringToIntArray(anotherAgentsDbIds);
                AnotherAgentsCloudDatabaseIds = ids.ToArray();
            }

            if (SourceType != RevSourceType.LocalDisk)
            {
                DownloadTargetFolder = XmlWorker.GetXmlString(doc, "root/@downloadTargetFolder", String.Empty);
            }

            if (Scenario == ScenarioType.ColdStandby)
            {
                RestoreAsNoRecovery = XmlWorker.GetXmlBool(doc, "root/@noRecovery", false);
            }
            if (Scenario == ScenarioType.ColdStandby)
            {
                RestoreWithSpecifiedName = XmlWorker.GetXmlBool(doc, "root/@withSpecName", false);
            }
        }

        /// <summary>
        /// Splits on commas and spaces with empty parts removed, and keeps, in order, only the
        /// parts Int32.TryParse accepts. Non-numeric or overflowing parts vanish without error; for
        /// example, "4, ,99999999999,8" gives [4, 8].
        /// </summary>
        static List<int> StringToIntArray(string idsString)
        {
            string[] parts = idsString.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<int> ids = new List<int>(parts.Length);
            for (int i = 0; i < parts.Length; i++)
            {
                int id;
                if (Int32.TryParse(parts[i], out id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        public static string GetDefaultDataFilesTemplate()
        {
            // Produces "%db.%ext"; the %-tokens stay as literal text here.
            return String.Format("{0}.{1}", "%db", "%ext");
        }
        public static string GetDefaultLogFilesTemplate()
        {
            // Produces "%db_log.%ext", which is the data template with a _log suffix before the
            // extension.
            return String.Format("{0}_log.{1}", "%db", "%ext");
        }
        
        /// <summary>
        /// Display text for a scenario. Any value outside the three named cases gives an empty
        /// string.
        /// </summary>
        public static string GetScenario(ScenarioType scenario)
        {
            switch (scenario)
            {
                case ScenarioType.AutoValidate:
                    return "Auto validate";
                case ScenarioType.ColdStandby:
                    return "Cold standby";
                case ScenarioType.KeepLiveCopy:
                    return "Keep live copy";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Adjusts settings in place without throwing. RunCheckDb is cleared whenever
        /// ResultIsLiveDb is false (ColdStandby with NoRecovery), and every non-local source forces
        /// IncludeSubfolders on.
        /// </summary>
        public void CheckParameters()
        {
            if (RunCheckDb && !ResultIsLiveDb())
            {
                RunCheckDb = false;
            }
            if (SourceType != RevSourceType.LocalDisk)
            {
                IncludeSubfolders = true;
            }
        }

        /// <summary>
        /// Only GalviRen sources read from the Downloads folder under GetAppFolder; any other
        /// source type uses SourceLocalFolder unchanged. For example, DownloadTargetFolder "D:\R"
        /// and Id 5 give "D:\R\task_5\Downloads".
        /// </summary>
        public string GetLocalRevFolder()
        {
            string result;
            if (SourceType == RevSourceType.GalviRen)
            {
                result = this.GetAppFolder();
                result = Path.Combine(result, "Downloads");
            }
            else
            {
                result = SourceLocalFolder;
            }
            return result;
        }

        /// <summary>
        /// Uses DownloadTargetFolder when it is set, otherwise the root from DirLocator. It then
        /// appends "task_{Id}" so tasks sharing a root get separate folders; Id 0 gives task_0.
        /// </summary>
        public string GetAppFolder()
        {
            string result = DownloadTargetFolder;
            if (String.IsNullOrEmpty(result))
            {
                result = DirLocator.GetScheduledRestoreRootFolder();
            }
            result = Path.Combine(result, String.Format("task_{0}", Id));
            return result;
        }
    }

    /// <summary>
    /// Combines the task object with values from its stored row, the time of the last restore and
    /// the number of target databases.
    /// </summary>
    [Serializable]
    public class ScheduledRestoreTaskWithDetails
    {
        public ScheduledRestoreTask Task;
        public DateTime? LastRestoreUtc;

        public int Id;
        public int SqlServerId;
        public CommonStatus Status;
        /// <summary>
        /// The task's settings as XML (ScheduledRestoreTask.ToXml).
        /// </summary>
        public string Parameters;
        public int TargetDatabaseCount;
    }

    /// <summary>
    /// Tracks one revision within a task, with separate statuses for download and restore, and
    /// SizeToDownload held beside the full RevisionSize.
    /// </summary>
    [Serializable]
    public class RestoredRevision
    {
        /// <summary>
        /// Id of the revision's row in the scheduled restore storage.
        /// </summary>
        public int Id;
        public int TaskId;
        public int DatabaseId;
        public Guid Guid;
        public string Filename;
        public RevBackupType BackupType;
        public RevStorageType StorageType;
        public DateTime BackupStartedUtc;
        public DateTime? RestoreStartedUtc;
        public RestoredRevisionDownloadStatus DownloadStatus;
        public RestoredRevisionStatus RestoreStatus;
        public long RevisionSize;
        public long SizeToDownload;
        public string TargetDbName;
    }

    /// <summary>
    /// A restore log entry for a task, a Completed flag, and the revision records it refers to.
    /// </summary>
    [Serializable]
    public class RestoringLogInfo
    {
        public int TaskId;
        public string Log;
        public bool Completed;
        /// <summary>
        /// The restored revision and its restore onto the target database.
        /// </summary>
        public RestoredRevision revision;
        public RestoredRevision Rev2targetdb;
    }

    /// <summary>
    /// Content of the summary section: the tasks with their details and a list of per-database
    /// restore counts.
    /// </summary>
    [Serializable]
    public class RestoreSummarySectionContent
    {
        public ScheduledRestoreTaskWithDetails[] Tasks;
        public List<ScheduledRestoreSummaryItem> Databases;
    }

    /// <summary>
    /// Aggregated restore counts, plus the per-database items grouped under a server name key.
    /// </summary>
    [Serializable]
    public class ScheduledRestoreSummary
    {
        //sql server 2 DBs mapping
        public Dictionary<string, List<ScheduledRestoreSummaryItem>> SqlServer2Stats;

        public int ActiveRestoringDbsCount;
        public int CompletelyRestoredCount;
        public int InProgressRestoreCount;
        public int SuccessRestoreCount;
        public int FailedRestoreCount;
        /// <summary>
        /// Downloaded revisions restored in the period, by backup type.
        /// </summary>
        public int FullBackups;
        public int DiffBackups;
        public int TlogBackups;
    }

    [Serializable]
    public class ScheduledRestoreSummaryItem
    {
        public string DatabaseName;
        public int AllCount;
        public int SuccessfulCount;
        public DateTime? LastRestore;

        /// <summary>
        /// Per target database of a period: the source server, the target's parameters and its
        /// restore counts by status.
        /// </summary>
        public string SourceSqlServerName;
        public string TargetName;
        public int CompletelyRestoredCount;
        public int SuccessRestoreCount;
        public int FailedRestoreCount;

        /// <summary>
        /// For example, AllCount 5 and SuccessfulCount 3 give "(all=5, success=3)"; no other fields
        /// are included.
        /// </summary>
        public override string ToString()
        {
            return String.Format("(all={0}, success={1})", AllCount, SuccessfulCount);
        }
    }
}
