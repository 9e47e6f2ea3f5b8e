/*
 * Represents a revision download as a task that round-trips through an XML Action element.
 * ParseXmlAction fills the properties from that element, and WriteTo writes them back under the
 * same attribute names. The factory methods build a pending task and store its generated XML in
 * CurrentAction. LocationType picks the storage, and LocationId is read and written only for FTP.
 * WriteState and GetCurrentPosFromState are a separate pair: they encode download progress as a
 * small State document and read it back, returning -1 when they cannot.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Workers;
using TalreRix.StorageSharedTypes;
using RevBackupType = TalreRix.StorageSharedTypes.RevBackupType;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Downloads a revision from the storage to the agent desktop (or downloads a file from FTP).
    /// </summary>
    public class DownloadTask : BaseTask
    {
        /// <summary>
        /// Written as the version attribute of each Action this class emits; ParseXmlAction does
        /// not read it back.
        /// </summary>
        private const int VERSION = 2;

        /// <summary>
        /// A public field rather than a private-set property, so unlike the other values it can be
        /// changed after construction.
        /// </summary>
        public RevRetrievingMode DownloadMode;

        #region Public properties

        public Guid AgentId { get; private set; }
        public string SqlServerName { get; private set; }
        public string DatabaseName { get; private set; }
        public Guid RevisionId { get; private set; }
        public DateTime BackupDateUtc { get; private set; }
        public RevBackupType BackupType { get; private set; }
        public int LocationId { get; private set; }
        public UploadStorageType LocationType { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new local instance of the <see cref="DownloadTask"/> class 
        /// by using values retrieved from the specified IDataReader.
        /// </summary>
        public DownloadTask(IDataReader dataReader)
            : base(dataReader)
        {
        }

        /// <summary>
        /// Initializes a new local instance of the <see cref="DownloadTask"/> class 
        /// by using values retrieved from a XML Action.
        /// </summary>
        public DownloadTask(string xmlAction)
            : base(UniversalTaskType.Download, xmlAction)
        {
        }

        /// <summary>
        /// Unknown or missing attributes fall back to defaults rather than failing: storage type to
        /// GalviRen, download mode and backup type to Default and Full, backup date to
        /// DateTime.MinValue.
        /// </summary>
        protected override void ParseXmlAction(XmlDocument doc)
        {
            TargetPath = XmlWorker.GetXmlString(doc, "Action/@targetFileName");
            LocationType = (UploadStorageType) XmlWorker.GetXmlInt(doc, "Action/@storageType",
                       ((int)UploadStorageType.GalviRen));

            // A stored integer that matches no UploadStorageType member would otherwise become an
            // undefined enum value, so it is forced back to GalviRen.
            if (!Enum.IsDefined(typeof(UploadStorageType), LocationType))
            {
                LocationType = UploadStorageType.GalviRen;
            }

            // LocationId only matters for FTP. For other storage types it keeps its default and
            // WriteTo leaves it out, so reading and writing agree.
            if (LocationType == UploadStorageType.Ftp)
            {
                LocationId = XmlWorker.GetXmlInt(doc, "Action/@locationId");
            }

            // WriteTo encodes Guid.Empty by leaving agentId out, so the empty case maps back to
            // Guid.Empty instead of reaching the Guid constructor, which throws on an empty
            // string.
            string strAgentId = XmlWorker.GetXmlString(doc, "Action/@agentId", string.Empty);
            if (!string.IsNullOrEmpty(strAgentId))
            {
                AgentId = new Guid(strAgentId);
            }
            else
            {
                AgentId = Guid.Empty;
            }

            SqlServerName = XmlWorker.GetXmlString(doc, "Action/@sqlServerName");
            DatabaseName = XmlWorker.GetXmlString(doc, "Action/@databaseName");
            RevisionId = XmlWorker.GetXmlGuid(doc, "Action/@revisionId");

            DownloadMode = (RevRetrievingMode)XmlWorker.GetXmlInt(doc, "Action/@downloadMode",
                       ((int)RevRetrievingMode.Default));
            // A stored value of Unknown is treated the same as a missing attribute.
            if (DownloadMode == RevRetrievingMode.Unknown)
            {
                DownloadMode = RevRetrievingMode.Default;
            }

            // The int is narrowed to byte before the enum cast. In the default unchecked context
            // only the low 8 bits survive, so 257 would become 1.
            BackupType = (RevBackupType)(byte)XmlWorker.GetXmlInt(doc, "Action/@backupType",
                       ((int)RevBackupType.Full));
            if (BackupType == RevBackupType.Unknown)
            {
                BackupType = RevBackupType.Full;
            }

            // Read with the invariant culture's date format, the same provider WriteTo formats
            // with, so the stored text does not depend on the machine's locale.
            BackupDateUtc = XmlWorker.GetXmlDateTime(doc, "Action/@backupDate", CultureInfo.InvariantCulture.DateTimeFormat, DateTime.MinValue);
        }

        /// <summary>
        /// Used by every factory method. It marks the task as a pending Download and stores the
        /// values as given, except that an undefined storage type falls back to GalviRen, as in
        /// ParseXmlAction.
        /// </summary>
        private DownloadTask(
            UploadStorageType storageType,
            Guid agentId,
            string sqlServer,
            string database,
            Guid revisionId,
            RevBackupType backupType,
            DateTime backupDateUtc,
            string targetPath,
            RevRetrievingMode downloadMode)
        {
            Type = UniversalTaskType.Download;
            Status = UniversalTaskStatus.Pending;

            LocationType = storageType;
            if (!Enum.IsDefined(typeof (UploadStorageType), LocationType))
            {
                LocationType = UploadStorageType.GalviRen;
            }

            DownloadMode = downloadMode;
            BackupType = backupType;
            AgentId = agentId;
            SqlServerName = sqlServer;
            DatabaseName = database;
            RevisionId = revisionId;
            BackupDateUtc = backupDateUtc;
            TargetPath = targetPath;

            // Runs after every property is assigned. CreateFtpTask calls it again after setting
            // LocationId, which this constructor does not take.
            CurrentAction = GenerateCurrentAction();
        }

        public static DownloadTask CreateGalviRenTask(RevisionInfoAD2 revisionAD, string filename,
                                                      RevRetrievingMode downloadMode)
        {
            // The revision's backup type is converted into the RevBackupType this task stores, and
            // its BackupCreationStarted becomes the backup date.
            RevBackupType revBackupType = EnumConvertor.ConvertBackupType(revisionAD.BackupType);

            DownloadTask task = CreateGalviRenTask(UploadStorageType.GalviRen, revisionAD.AgentId, revisionAD.SqlServerName, revisionAD.DatabaseName,
                revisionAD.RevisionId, revBackupType, revisionAD.BackupCreationStarted, filename, downloadMode);
            return task;
        }

        /// <summary>
        /// Accepts any storage type, not only GalviRen; an undefined one becomes GalviRen in the
        /// constructor.
        /// </summary>
        public static DownloadTask CreateGalviRenTask(UploadStorageType uploadStorageType, Guid agentId, string sqlServer,
                                                      string database, Guid revisionId, RevBackupType backupType, DateTime backupDateUtc,
                                                      string targetPath, RevRetrievingMode downloadMode)
        {
            return new DownloadTask(uploadStorageType, agentId, sqlServer, database, revisionId, backupType, backupDateUtc,
                             targetPath, downloadMode);
        }

        public static DownloadTask CreateFtpTask(int locationId, string sqlServer, string database,
                                                 Guid revisionId, RevBackupType backupType, DateTime backupDate, string targetPath, RevRetrievingMode downloadMode)
        {
            // FTP tasks carry no agent, so Guid.Empty is passed and WriteTo omits agentId.
            var task = new DownloadTask(UploadStorageType.Ftp, Guid.Empty, sqlServer, database,
                                        revisionId, backupType, backupDate, targetPath, downloadMode);
            task.LocationId = locationId;
            // Regenerated because the constructor built CurrentAction before LocationId was set
            // here.
            task.CurrentAction = task.GenerateCurrentAction();
            return task;
        }

        /// <summary>
        /// Attribute names match those ParseXmlAction reads. The type value download is what
        /// XmlTaskWorker.ReadTasks dispatches on to rebuild a DownloadTask.
        /// </summary>
        public override void WriteTo(XmlTextWriter writer, bool includeInternal)
        {
            writer.WriteStartElement("Action");
            WriteInternal(writer, includeInternal);
            // Enums are written as their integer values, which ParseXmlAction casts back.
            writer.WriteAttributeString("storageType", Convert.ToInt32(LocationType).ToString());
            if (LocationType == UploadStorageType.Ftp)
            {
                writer.WriteAttributeString("locationId", LocationId.ToString());
            }
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteAttributeString("type", "download");
            writer.WriteAttributeString("targetFileName", TargetPath);
            if (AgentId != Guid.Empty)
            {
                writer.WriteAttributeString("agentId", AgentId.ToString());
            }
            writer.WriteAttributeString("sqlServerName", SqlServerName);
            writer.WriteAttributeString("databaseName", DatabaseName);
            writer.WriteAttributeString("revisionId", RevisionId.ToString());
            writer.WriteAttributeString("backupDate", BackupDateUtc.ToString(CultureInfo.InvariantCulture.DateTimeFormat));
            writer.WriteAttributeString("downloadMode", Convert.ToInt32(DownloadMode).ToString());
            writer.WriteAttributeString("backupType", Convert.ToInt32(BackupType).ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Example: WriteState(512, 2048) yields an XML declaration followed by a State element
        /// with current 512 and total 2048. GetCurrentPosFromState turns that back into CurrentPos
        /// 512 and TotalSize 2048.
        /// </summary>
        public static string WriteState(long current, long total)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(sb)))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("State");
                xmlWriter.WriteAttributeString("current", current.ToString());
                xmlWriter.WriteAttributeString("total", total.ToString());
                // WriteEndDocument also closes the still-open State element.
                xmlWriter.WriteEndDocument();
            }
            string res = sb.ToString();
            return res;
        }

        /// <summary>
        /// CurrentPos -1 means no usable progress. It results from an empty string, XML that fails
        /// to load, or a missing current attribute. TotalSize is set only on the successful parse
        /// path, where a missing total also gives -1.
        /// </summary>
        public static DownloadTaskState GetCurrentPosFromState(string xmlState)
        {
            if (string.IsNullOrEmpty(xmlState))
            {
                return new DownloadTaskState() { CurrentPos = -1 };
            }

            XmlDocument doc;
            try
            {
                doc = new XmlDocument();
                // A null resolver stops the parser from fetching external resources that the state
                // text refers to.
                doc.XmlResolver = null;
                doc.LoadXml(xmlState);
                var state = new DownloadTaskState()
                {
                    CurrentPos = XmlWorker.GetXmlLong(doc, "State/@current", -1),
                    TotalSize = XmlWorker.GetXmlLong(doc, "State/@total", -1)
                };
                return state;
            }
            catch
            {
                return new DownloadTaskState() {CurrentPos = -1};
            }
        }
    }
}
