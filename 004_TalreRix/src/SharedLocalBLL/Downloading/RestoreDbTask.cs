/*
 * Defines a task step that restores a database from a backup file, and stores its parameters in an
 * "Action" XML element. WriteTo writes the file name, pass phrase, backup date, revision id and a
 * version as attributes, and the restoring and connection settings as serialized XML inside CDATA
 * child elements. ParseXmlAction reads those same paths back, falling back to DateTime.MinValue
 * for a missing date and Guid.Empty for a missing revision. GetConvertedDbName and the static
 * converters fill the backup date into templated database and data-file names through
 * StorageFileNameGenerator, converting the date to local time first.
 */
using System;
using System.Data;
using System.Globalization;
using System.Xml;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.BackupDB;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Шаг-задача: восстановить бд из резервной копии.
    /// </summary>
    public class RestoreDbTask: BaseTask
    {
        /// <summary>
        /// The version number is written to the "version" attribute, but ParseXmlAction does not
        /// read it back.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// Дата и время резервной копии, UTC.
        /// </summary>
        public DateTime BackupDateUtc;

        /// <summary>
        /// Пароль для декодирования файла резервной копии (если зашифрован).
        /// </summary>
        public string PassPhrase { get; private set; }

        /// <summary>
        /// Идентификатор ревизии.
        /// </summary>
        public Guid RevisionId { get; private set; }

        /// <summary>
        /// Настройки восстановления.
        /// </summary>
        public RestoringSettings RestoringSettings;

        /// <summary>
        /// Настройки подключения к серверу БД.
        /// </summary>
        public ConnectionSettings ConnectionSettings;

        public RestoreDbTask(IDataReader dataReader) : base(dataReader)
        {
        }

        /// <summary>
        /// Создает задачу по ее xml-описанию, хранимом в бд.
        /// </summary>
        public RestoreDbTask(string xmlAction) : base(UniversalTaskType.RestoreDb, xmlAction)
        {
        }

        /// <summary>
        /// Builds the task directly from its parameters; filename goes to TargetPath, which WriteTo
        /// emits as the "fileName" attribute.
        /// </summary>
        public RestoreDbTask(string filename, string passphrase, Guid revisionId, DateTime backupDate, ConnectionSettings connectionSettings, RestoringSettings restoringSettings)
        {
            Type = UniversalTaskType.RestoreDb;
            TargetPath = filename;
            PassPhrase = passphrase;
            RevisionId = revisionId;
            BackupDateUtc = backupDate;
            ConnectionSettings = connectionSettings;
            RestoringSettings = restoringSettings;
        }

        /// <summary>
        /// All attributes are written before the first child element, because an XmlTextWriter
        /// cannot add attributes to Action once RestoringSettings has been opened.
        /// </summary>
        public override void WriteTo(XmlTextWriter writer, bool includeInternal)
        {
            writer.WriteStartElement("Action");
            WriteInternal(writer, includeInternal);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteAttributeString("type", "restoreDb");
            writer.WriteAttributeString("fileName", TargetPath);
            writer.WriteAttributeString("passPhrase", PassPhrase);
            var ci = CultureInfo.InvariantCulture;
            // Invariant culture keeps the date text independent of the machine locale, so
            // ParseXmlAction, which uses the same culture, can read it back.
            writer.WriteAttributeString("backupDate", BackupDateUtc.ToString(ci));
            writer.WriteAttributeString("revisionId", RevisionId.ToString());

            // The nested XML is wrapped in CDATA so that it stays a single text value, which
            // ParseXmlAction fetches with GetXmlString and deserializes.
            string resoringData = XmlSerializationWorker.ObjectToXml(RestoringSettings);
            writer.WriteStartElement("RestoringSettings");
            writer.WriteCData(resoringData);
            writer.WriteEndElement();

            string connectionData = XmlSerializationWorker.ObjectToXml(ConnectionSettings);
            writer.WriteStartElement("ConnectionSettings");
            writer.WriteCData(connectionData);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        protected override void ParseXmlAction(XmlDocument doc)
        {
            var worker = new XmlSerializationWorker(new ErrorManager());

            var ci = CultureInfo.InvariantCulture;
            // DateTime.MinValue is the default for a missing attribute; GetConvertedDbName treats
            // MinValue as "no backup date" and skips substitution.
            BackupDateUtc = XmlWorker.GetXmlDateTime(doc, "Action/@backupDate", ci, DateTime.MinValue);

            var revIdStr = XmlWorker.GetXmlString(doc, "Action/@revisionId", string.Empty);
            // An empty or absent revisionId yields Guid.Empty instead of calling new Guid(""),
            // which would throw FormatException; a non-empty malformed value still throws.
            if (!string.IsNullOrEmpty(revIdStr))
            {
                RevisionId = new Guid(revIdStr);
            }
            else
            {
                RevisionId = Guid.Empty;
            }
            
            var restoreStr = XmlWorker.GetXmlString(doc, "Action/RestoringSettings");
            // Only Value is kept from the query result.
            ServiceQueryResult<RestoringSettings> restoreResult = worker.GetServiceQueryResultFromXml<RestoringSettings>(restoreStr);
            RestoringSettings = restoreResult.Value;

            var connectStr = XmlWorker.GetXmlString(doc, "Action/ConnectionSettings");
            ServiceQueryResult<ConnectionSettings> connectResult = worker.GetServiceQueryResultFromXml<ConnectionSettings>(connectStr);
            ConnectionSettings = connectResult.Value;

            TargetPath = XmlWorker.GetXmlString(doc, "Action/@fileName");
            PassPhrase = XmlWorker.GetXmlString(doc, "Action/@passPhrase");
        }

        /// <summary>
        /// Возвращает имя бд с подставленной датой резервной копии.
        /// </summary>
        public string GetConvertedDbName()
        {
            // Both checks throw NullReferenceException, with the missing member's name as the
            // message, before any substitution is tried.
            if (ConnectionSettings == null)
            {
                throw new NullReferenceException("ConnectionSettings");
            }
            if (string.IsNullOrEmpty(ConnectionSettings.Database))
            {
                throw new NullReferenceException("ConnectionSettings.Database");
            }

            // The template is applied only when a backup date is known and the name contains '%';
            // otherwise the stored name is returned unchanged, e.g. a plain "Sales" with any date
            // comes back as "Sales".
            if (BackupDateUtc != DateTime.MinValue)
            {
                if (ConnectionSettings.Database.Contains("%"))
                {
                    var newName = StorageFileNameGenerator.GetFileNameWithTemplate(string.Empty, string.Empty, string.Empty, 
                        ConnectionSettings.Database, BackupDateUtc.ToLocalTime(), false);
                    return newName;
                }
            }
            return ConnectionSettings.Database;
        }

        /// <summary>
        /// Shared by both static converters; unlike GetConvertedDbName, it applies the template
        /// unconditionally, with no '%' or MinValue check.
        /// </summary>
        private static string ApplySubstitution(string fileName, DateTime backupDate)
        {
            var newName = StorageFileNameGenerator.GetFileNameWithTemplate(string.Empty, string.Empty, string.Empty,
                fileName, backupDate.ToLocalTime(), false);
            return newName;
        }

        /// <summary>
        /// Возвращает нормальные настройки подключения
        /// </summary>
        public static ConnectionSettings GetConvertedConnectionSettings(ConnectionSettings settings, DateTime backupDateLocal)
        {
            // Copies the settings through the copy constructor and replaces only Database with the
            // substituted name.
            return new ConnectionSettings(settings)
            {
                Database = ApplySubstitution(settings.Database, backupDateLocal)
            };
        }

        /// <summary>
        /// Возвращает нормальные настройки
        /// </summary>
        public static RestoringSettings GetConvertedRestoringSettings(RestoringSettings settings, DateTime backupDate)
        {
            // Throws before copying when the source has no DataFiles list.
            if (settings.DataFiles == null)
            {
                throw new NullReferenceException("settings.DataFiles");
            }

            // Each data file's RestoreAs becomes its GetNewFileName result with the backup date
            // filled into the template.
            var result = new RestoringSettings(settings);
            foreach (var file in result.DataFiles)
            {
                file.RestoreAs = ApplySubstitution(file.GetNewFileName(), backupDate);
            }

            return result;
        }
    }
}
