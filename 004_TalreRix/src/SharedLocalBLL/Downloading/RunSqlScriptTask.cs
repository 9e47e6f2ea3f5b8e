/*
 * Defines a task step that runs one of two generated SQL commands, DBCC CHECKDB or DROP DATABASE,
 * for a named database. The settings constructor keeps the target name in DatabaseName and stores
 * a copy of the connection settings pointed at master. SqlScript builds the command text from
 * ScriptType and DatabaseName, quoting the name. WriteTo stores that text as CDATA together with
 * the connection settings, and ParseXmlAction recovers ScriptType and the database name by parsing
 * the text again.
 */
using System;
using System.Data;
using System.Xml;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Шаг-задача: выполнить sql-скрипт
    /// </summary>
    public class RunSqlScriptTask: BaseTask
    {
        private const int VERSION = 1;
        /// <summary>
        /// These are the descriptions returned by GetAdditionalDesc; CHECK_DBCC_DESC is also the
        /// search text GetSqlScriptTaskType uses to detect a DBCC script.
        /// </summary>
        private const string DELETE_DB_DESC = "Drop database";
        private const string CHECK_DBCC_DESC = "DBCC CHECKDB";

        /// <summary>
        /// Имя бд-цели.
        /// </summary>
        public string DatabaseName;

        public ConnectionSettings ConnectionSettings { get; private set; }

        public SqlScriptTaskType ScriptType { get; private set; }

        /// <summary>
        /// The name is escaped for its context and a null name becomes empty: "a'b" gives DBCC
        /// CHECKDB('a''b'), with the quote doubled inside the string literal, and "x]y" gives DROP
        /// DATABASE [x]]y], with ']' doubled inside the bracketed identifier.
        /// </summary>
        public string SqlScript
        {
            get
            {
                switch (ScriptType)
                {
                    case SqlScriptTaskType.DbccCheckDb:
                        string quoted = (DatabaseName ?? string.Empty).Replace("'", "''");
                        return string.Format("DBCC CHECKDB('{0}')", quoted);
                    case SqlScriptTaskType.DropDb:
                        string escaped = (DatabaseName ?? string.Empty).Replace("]", "]]");
                        return string.Format("DROP DATABASE [{0}]", escaped);
                    default:
                        // Unknown or any other value throws, and WriteTo reads this property, so a
                        // task of unsupported type cannot be written.
                        throw new NotSupportedException(ScriptType.ToString());
                }
            }
        }

        public override string GetAdditionalDesc()
        {
            switch (ScriptType)
            {
                case SqlScriptTaskType.DbccCheckDb:
                    return CHECK_DBCC_DESC;
                case SqlScriptTaskType.DropDb:
                    return DELETE_DB_DESC;
                default:
                    throw new NotSupportedException(SqlScript);
            }
        }

        /// <summary>
        /// Detection is a case-sensitive substring test with DROP checked first; text matching
        /// neither pattern yields Unknown.
        /// </summary>
        private static SqlScriptTaskType GetSqlScriptTaskType(string sqlScript)
        {
            if (sqlScript.Contains("DROP DATABASE"))
            {
                return SqlScriptTaskType.DropDb;
            }

            if (sqlScript.Contains(CHECK_DBCC_DESC))
            {
                return SqlScriptTaskType.DbccCheckDb;
            }

            return SqlScriptTaskType.Unknown;
        }

        /// <summary>
        /// Recovers the target database name from the script text produced by SqlScript.
        /// Returns null when the name cannot be found.
        /// </summary>
        private static string GetDatabaseName(string sqlScript, SqlScriptTaskType scriptType)
        {
            // Taking the first opening and the last closing delimiter keeps an escaped name whole:
            // in "DROP DATABASE [x]]y]" the substring is "x]]y", which unescapes to "x]y"; Unknown
            // falls through to null.
            int start;
            int end;
            switch (scriptType)
            {
                case SqlScriptTaskType.DropDb:
                    start = sqlScript.IndexOf('[');
                    end = sqlScript.LastIndexOf(']');
                    if (start >= 0 && end > start)
                    {
                        return sqlScript.Substring(start + 1, end - start - 1).Replace("]]", "]");
                    }
                    break;
                case SqlScriptTaskType.DbccCheckDb:
                    start = sqlScript.IndexOf('\'');
                    end = sqlScript.LastIndexOf('\'');
                    if (start >= 0 && end > start)
                    {
                        return sqlScript.Substring(start + 1, end - start - 1).Replace("''", "'");
                    }
                    break;
            }

            return null;
        }

        public RunSqlScriptTask(ConnectionSettings connectionSettings, SqlScriptTaskType scriptType)
        {
            Type = UniversalTaskType.RunSqlScript;
            ScriptType = scriptType;

            // The target name survives only in DatabaseName, since the stored connection copy is
            // switched to master.
            DatabaseName = connectionSettings.Database;
            ConnectionSettings = new ConnectionSettings(connectionSettings)
            {
                Database = "master"
            };
        }

        /// <summary>
        /// Создает задачу по ее xml-описанию, хранимом в бд.
        /// </summary>
        public RunSqlScriptTask(string xmlAction) : base(UniversalTaskType.RunSqlScript, xmlAction)
        {
        }

        public RunSqlScriptTask(IDataReader dataReader) : base(dataReader)
        {
        }

        public override void WriteTo(XmlTextWriter writer, bool includeInternal)
        {
            writer.WriteStartElement("Action");
            WriteInternal(writer, includeInternal);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteAttributeString("type", "runSqlScript");
            // The attribute is read back as the fallback name when the script text yields none.
            writer.WriteAttributeString("databaseName", DatabaseName);

            string connectionData = XmlSerializationWorker.ObjectToXml(ConnectionSettings);
            writer.WriteStartElement("ConnectionSettings");
            writer.WriteCData(connectionData);
            writer.WriteEndElement();

            writer.WriteStartElement("SqlScript");
            writer.WriteCData(SqlScript);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        protected override void ParseXmlAction(XmlDocument doc)
        {
            var worker = new XmlSerializationWorker(new ErrorManager());

            var connectStr = XmlWorker.GetXmlString(doc, "Action/ConnectionSettings");
            ServiceQueryResult<ConnectionSettings> connectResult = worker.GetServiceQueryResultFromXml<ConnectionSettings>(connectStr);
            ConnectionSettings = connectResult.Value;
            // If the databaseName attribute is missing, the Database value from the deserialized
            // connection settings is used instead.
            DatabaseName = XmlWorker.GetXmlString(doc, "Action/@databaseName", ConnectionSettings.Database);

            var script = XmlWorker.GetXmlString(doc, "/Action/SqlScript");
            // The script text decides the type, and a name parsed from it overrides the attribute
            // value; for Unknown, GetDatabaseName returns null, so the earlier value stays.
            ScriptType = GetSqlScriptTaskType(script);
            DatabaseName = GetDatabaseName(script, ScriptType) ?? DatabaseName;
        }
    }
}
