/*
 * Reads an optional XML settings file that holds agent upload settings, SQL Server and database
 * name mappings, and portal settings. It also serves lookups that map an original server or
 * database name to its replacement, falling back to the original name. The constructor runs
 * TryLoad once, and IsDebugActiveted records whether that load succeeded. LoadSqlServers and
 * LoadDatabases fill the two maps, and AddSqlServer and AddDatabase can extend them later. Save
 * writes the current state back to the same path, in the layout TryLoad reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.AgentBLL
{
    public class DebugConfig
    {
        /// <summary>
        /// Path that TryLoad reads and Save overwrites; it is fixed at construction.
        /// </summary>
        private readonly string ConfigFileName;
        /// <summary>
        /// Maps an original server name to its replacement, compared case-insensitively, so "Prod"
        /// and "PROD" are the same key.
        /// </summary>
        private readonly Dictionary<string, string> SqlServer;
        /// <summary>
        /// The outer key is the original server name and is compared case-insensitively. Each inner
        /// dictionary is created with the default comparer, so database names must match case
        /// exactly.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> Databases;
        /// <summary>
        /// True only when the file existed and the whole of TryLoad ran without an exception; it is
        /// set once by the constructor.
        /// </summary>
        public readonly bool IsDebugActiveted;
        
        public Guid AgentId { get; private set; }
        public string AuthServiceURL { get; private set; }
        public string Login { get; private set; }
        public string Password { get; private set; }
        public string AerServiceURL { get; private set; }
        public string CPUrl { get; private set; }
        public string CPDomain { get; private set; }

        #region ctor
        public DebugConfig()
            : this(Path.Combine(AppInfo.AppDataLocal, "debug.xml"))
        { }

        /// <summary>
        /// Both maps must exist before TryLoad runs, because LoadSqlServers adds to them.
        /// </summary>
        public DebugConfig(string fileName)
        {
            ConfigFileName = fileName;
            SqlServer = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Databases = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            IsDebugActiveted = TryLoad();
        } 
        #endregion

        /// <summary>
        /// A missing file returns false and leaves every property at its default (null strings,
        /// Guid.Empty). Any exception is swallowed and also returns false, but values already read
        /// stay set: a duplicate SqlServer "from" makes Add throw, so the upload values are kept
        /// while CPUrl and CPDomain stay null.
        /// </summary>
        private bool TryLoad()
        {
            if (!File.Exists(ConfigFileName))
                return false;
            try
            {
                var xmlDoc = new XmlDocument();
                // With no resolver the document does not fetch external DTDs or entities while
                // loading.
                xmlDoc.XmlResolver = null;
                // FileShare.Read lets other readers keep the file open at the same time; the whole
                // text is read before LoadXml parses it.
                using (var file = new FileStream(ConfigFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var streamReader = new StreamReader(file))
                    xmlDoc.LoadXml(streamReader.ReadToEnd());

                var agentIdNode = xmlDoc.SelectSingleNode("/root/upload/AgentId");
                // An absent element gives Guid.Empty; otherwise the "value" attribute is read with
                // Guid.Empty as the fallback.
                AgentId = agentIdNode != null ? XmlWorker.GetAttributeGuid(agentIdNode, "value", Guid.Empty) : Guid.Empty;

                var authUrlNode = xmlDoc.SelectSingleNode("/root/upload/AuthServiceUrl");
                AuthServiceURL = authUrlNode != null ? XmlWorker.GetAttributeString(authUrlNode, "value", string.Empty) : string.Empty;

                var loginNode = xmlDoc.SelectSingleNode("/root/upload/Login");
                Login = loginNode != null ? XmlWorker.GetAttributeString(loginNode, "value", string.Empty) : string.Empty;

                var passNode = xmlDoc.SelectSingleNode("/root/upload/Password");
                Password = passNode != null ? XmlWorker.GetAttributeString(passNode, "value", string.Empty) : string.Empty;

                var aerUrlNode = xmlDoc.SelectSingleNode("/root/upload/AerServiceUrl");
                AerServiceURL = aerUrlNode != null ? XmlWorker.GetAttributeString(aerUrlNode, "value", string.Empty) : string.Empty;

                // The server maps are loaded before the portal values, so a failure here leaves
                // CPUrl and CPDomain unset.
                LoadSqlServers(xmlDoc);

                var cpUrlNode = xmlDoc.SelectSingleNode("/root/CustomerPortal/CPUrl");
                CPUrl = cpUrlNode != null ? XmlWorker.GetAttributeString(cpUrlNode, "value", string.Empty) : string.Empty;

                var cpDomNode = xmlDoc.SelectSingleNode("/root/CustomerPortal/CPDomain");
                CPDomain = cpDomNode != null ? XmlWorker.GetAttributeString(cpDomNode, "value", string.Empty) : string.Empty;

                return true;
            }
            catch { }

            return false;
        }

        private void LoadSqlServers(XmlDocument xmlDoc)
        {
            XmlNodeList sqlServer = xmlDoc.SelectNodes("/root/upload/SqlServer");
            if (sqlServer != null && sqlServer.Count > 0)
            {
                foreach (XmlNode node in sqlServer)
                {
                    string from = XmlWorker.GetAttributeString(node, "from");
                    string to = XmlWorker.GetAttributeString(node, "to");
                    // Add throws on a second server with the same "from" in any letter case, and
                    // that ends the whole load.
                    SqlServer.Add(from, to);
                    LoadDatabases(node, from);
                }
            }
        }
    
        private void LoadDatabases(XmlNode serverNode, string serverOriginalName)
        {
            // The relative path matches only Db children of this server element, so each database
            // belongs to the server that contains it.
            var dbNodes = serverNode.SelectNodes("./Db");
            if (dbNodes != null && dbNodes.Count > 0)
            {
                foreach (XmlNode dbNode in dbNodes)
                {
                    string from = XmlWorker.GetAttributeString(dbNode, "from");
                    string to = XmlWorker.GetAttributeString(dbNode, "to");
                    // The inner map is created on the first database of a server; a repeated
                    // database "from" under the same server throws on Add.
                    if (!Databases.ContainsKey(serverOriginalName))
                        Databases.Add(serverOriginalName, new Dictionary<string, string>());
                    Databases[serverOriginalName].Add(from, to);
                }
            }
        }

        /// <summary>
        /// The object initializer runs after the constructor, so these four values replace any
        /// loaded from an existing file. Mappings, AerServiceURL and portal values from that file
        /// remain, and IsDebugActiveted still reflects the file.
        /// </summary>
        public static DebugConfig CreateDedugConfig(string filename, Guid agentId, string url, string login, string password)
        {
            return new DebugConfig(filename) { AgentId = agentId, AuthServiceURL = url, Login = login, Password = password };
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. Empty strings and Guid.Empty are left out,
        /// and TryLoad turns absent string elements back into string.Empty, so a save and reload
        /// keeps them as empty values. The upload and CustomerPortal elements are always written,
        /// even when empty.
        /// </summary>
        public void Save()
        {
            using (var writeStream = new FileStream(ConfigFileName, FileMode.Create, FileAccess.Write))
            using (var writer = XmlWriter.Create(writeStream))
            {
                writer.WriteStartElement("root");

                writer.WriteStartElement(@"upload");

                if (AgentId != Guid.Empty)
                {
                    writer.WriteStartElement(@"AgentId");
                    writer.WriteAttributeString(@"value", AgentId.ToString());
                    writer.WriteEndElement();
                }

                if (!string.IsNullOrEmpty(AuthServiceURL))
                {
                    writer.WriteStartElement(@"AuthServiceUrl");
                    writer.WriteAttributeString(@"value", AuthServiceURL);
                    writer.WriteEndElement();
                }

                if (!string.IsNullOrEmpty(Login))
                {
                    writer.WriteStartElement(@"Login");
                    writer.WriteAttributeString(@"value", Login);
                    writer.WriteEndElement();
                } 

                if (!string.IsNullOrEmpty(Password))
                {
                    writer.WriteStartElement(@"Password");
                    writer.WriteAttributeString(@"value", Password);
                    writer.WriteEndElement();
                }

                if (!string.IsNullOrEmpty(AerServiceURL))
                {
                    writer.WriteStartElement(@"AerServiceUrl");
                    writer.WriteAttributeString(@"value", AerServiceURL);
                    writer.WriteEndElement();
                }

                foreach (var serverPair in SqlServer)
                {
                    writer.WriteStartElement(@"SqlServer");
                    writer.WriteAttributeString(@"from", serverPair.Key);
                    writer.WriteAttributeString(@"to", serverPair.Value);
                    // Database mappings are written only under a server that has a SqlServer
                    // entry; ones added through AddDatabase for any other server name are not
                    // saved.
                    if (Databases.ContainsKey(serverPair.Key))
                    {
                        foreach (var dbPair in Databases[serverPair.Key])
                        {
                            writer.WriteStartElement(@"Db");
                            writer.WriteAttributeString(@"from", dbPair.Key);
                            writer.WriteAttributeString(@"to", dbPair.Value);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                // Closes upload; CustomerPortal is written as a sibling under root, matching the
                // paths TryLoad selects.
                writer.WriteEndElement();

                writer.WriteStartElement(@"CustomerPortal");
                if (!string.IsNullOrEmpty(CPUrl))
                {
                    writer.WriteStartElement(@"CPUrl");
                    writer.WriteAttributeString(@"value", CPUrl);
                    writer.WriteEndElement();
                }

                if (!string.IsNullOrEmpty(CPDomain))
                {
                    writer.WriteStartElement(@"CPDomain");
                    writer.WriteAttributeString(@"value", CPDomain);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement(); // end of element: root
            }
        }

        /// <summary>
        /// The first mapping wins: a later call for the same name in any case is ignored rather
        /// than throwing.
        /// </summary>
        public void AddSqlServer(string original, string template)
        {
            if (!SqlServer.ContainsKey(original))
                SqlServer.Add(original, template);
        }

        /// <summary>
        /// Unlike AddSqlServer, repeating a database name already mapped under the same server
        /// throws ArgumentException. The server does not need a SqlServer entry.
        /// </summary>
        public void AddDatabase(string serverName, string originalDb, string templateDb)
        {
            if (!Databases.ContainsKey(serverName))
                Databases.Add(serverName, new Dictionary<string, string>());

            Databases[serverName].Add(originalDb, templateDb);
        }

        /// <summary>
        /// Returns the replacement when one is mapped and the input unchanged otherwise; with
        /// "PROD" mapped to "TEST", "prod" gives "TEST" and "DEV" gives "DEV".
        /// </summary>
        public string TryGetSqlServerName(string originalName)
        {
            if (!SqlServer.ContainsKey(originalName))
                return originalName;
            return SqlServer[originalName];
        }

        /// <summary>
        /// The lookup key is the original server name, not its replacement. With server "PROD"
        /// mapping database "Sales" to "Sales_T", ("prod", "Sales") gives "Sales_T", while ("PROD",
        /// "sales") gives "sales" because the inner match is case-sensitive.
        /// </summary>
        public string TryGetDbName(string originalServerName, string originalDbName)
        {
            if (!Databases.ContainsKey(originalServerName))
                return originalDbName;
            if (!Databases[originalServerName].ContainsKey(originalDbName))
                return originalDbName;
            return Databases[originalServerName][originalDbName];
        }
    }
}
