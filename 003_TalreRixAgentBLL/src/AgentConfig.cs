/*
 * Holds the agent's network and timing settings and keeps them as XML in a file under the local
 * app-data folder. The constructor seeds defaults. TryLoad or Load then reads the file, creating
 * it with defaults when it is absent, and TryLoad falls back to defaults plus a rewrite when
 * reading fails. Apply replaces only the connection settings and saves at once. UploadDelay is
 * static, so every instance shares whichever value was loaded last.
 */
using System;
using System.IO;
using System.Web.Services.Protocols;
using System.Xml;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Services;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Workers;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL
{
    public class AgentConfig : IServiceConfig
    {
        /// <summary>
        /// Written as the version attribute of the root element; LoadFromXml does not read it back.
        /// </summary>
        private const int CONFIG_CURRENT_VERSION = 2;
        private const int DEFAULT_PORT = 43515;
        private const int DEFAULT_WAIT_SECONDS = 60;
        private const int DEFAULT_VALIDATION_THREAD_WAIT_SECONDS = 300;

        public int UploadThreadWaitTime { get; private set; }
        public int ValidationThreadWaitTime { get; private set; }
        public int Port { get; private set; }
        public bool OnlyLocalConnection { get; private set; }
        public bool NeedAddExceptionToFirewall { get; private set; }
        public static int UploadDelay { get; private set; }

        private readonly string ConfigFileName = Path.Combine(AppInfo.AppDataLocal, @"sqlcba.cfg");

        public AgentConfig()
        {
            InitDefaultConfig();
        }

        /// <summary>
        /// Also serves as the recovery path in TryLoad, where it resets values that a failed
        /// LoadFromXml may have half-set before the failure. UploadDelay is not touched here and
        /// keeps its current static value.
        /// </summary>
        private void InitDefaultConfig()
        {
            Port = DEFAULT_PORT;
            OnlyLocalConnection = true;
            NeedAddExceptionToFirewall = false;
            UploadThreadWaitTime = DEFAULT_WAIT_SECONDS;
            ValidationThreadWaitTime = DEFAULT_VALIDATION_THREAD_WAIT_SECONDS;
        }

        /// <summary>
        /// Any exception from reading or parsing is reported when an error manager is given, then
        /// replaced by defaults written back, so a corrupt file gets overwritten. An exception from
        /// that Save is not caught and propagates to the caller.
        /// </summary>
        public void TryLoad(IErrorManager errorManager)
        {
            try
            {
                Load();
            }
            catch (Exception ex)
            {
                if (errorManager != null)
                    errorManager.AddError(ex);
                InitDefaultConfig();
                Save();
            }
        }

        public void Load()
        {
            if (!File.Exists(ConfigFileName))
            {
                InitDefaultConfig();
                Save();
            }
            else
            {
                string fileText;
                using (var sr = new StreamReader(new FileStream(ConfigFileName, FileMode.Open, FileAccess.Read)))
                {
                    fileText = sr.ReadToEnd();
                }

                LoadFromXml(fileText);
            }
        }

        public void LoadFromXml(string xml)
        {
            // Text before the XML declaration is dropped: for a file beginning with three stray
            // characters, idx is 3 and parsing starts at "<?xml". An idx of 0, or -1 when there is
            // no declaration, leaves the text unchanged.
            var idx = xml.IndexOf(@"<?xml");
            if (idx > 0)
                xml = xml.Substring(idx);

            var doc = new XmlDocument();
            doc.LoadXml(xml);

            // Each read passes the matching default constant as the fallback argument to
            // XmlWorker.
            Port = XmlWorker.GetXmlInt(doc, "/config/Port/text()", DEFAULT_PORT);
            var remNode = doc.SelectSingleNode(@"/config/remoteConnections");
            // Without a remoteConnections element, both flags keep their current values, which
            // after the constructor are local-only with no firewall exception.
            if (remNode != null)
            {
                // The file stores the inverse flag, so allowed="True" maps to OnlyLocalConnection
                // being false.
                OnlyLocalConnection = !XmlWorker.GetAttributeBool(remNode, "allowed", false);
                NeedAddExceptionToFirewall = XmlWorker.GetAttributeBool(remNode, "addExceptionToFirewall", false);
            }

            UploadThreadWaitTime = XmlWorker.GetXmlInt(doc, "/config/UploadThreadWaitTime/text()", DEFAULT_WAIT_SECONDS);
            ValidationThreadWaitTime = XmlWorker.GetXmlInt(doc, "/config/ValidationThreadWaitTime/text()", DEFAULT_VALIDATION_THREAD_WAIT_SECONDS);
            UploadDelay = XmlWorker.GetXmlInt(doc, "/config/UploadDelay/text()", 0);
        }

        public void Save()
        {
            // FileMode.Create truncates an existing file, so the previous contents are gone even
            // if writing stops partway.
            var fs = new FileStream(ConfigFileName, FileMode.Create, FileAccess.Write);
            try
            {
                using (var settingsWriter = XmlWriter.Create(fs))
                {
                    settingsWriter.WriteStartElement(@"config");
                    settingsWriter.WriteAttributeString("version", CONFIG_CURRENT_VERSION.ToString());

                    settingsWriter.WriteElementString("Port", Port.ToString());
                    settingsWriter.WriteStartElement("remoteConnections");
                    settingsWriter.WriteAttributeString("allowed", (!OnlyLocalConnection).ToString());
                    // The firewall flag is written only when remote connections are allowed; on
                    // the next load its absence reads back as false.
                    if (!OnlyLocalConnection)
                    {
                        settingsWriter.WriteAttributeString("addExceptionToFirewall", NeedAddExceptionToFirewall.ToString());
                    }
                    settingsWriter.WriteEndElement(); //Closing remoteConnections

                    settingsWriter.WriteElementString("UploadThreadWaitTime", UploadThreadWaitTime.ToString());
                    settingsWriter.WriteElementString("ValidationThreadWaitTime", ValidationThreadWaitTime.ToString());
                    // UploadDelay is always written as 0, whatever value the static property
                    // holds.
                    settingsWriter.WriteElementString("UploadDelay", 0.ToString());
                    settingsWriter.WriteEndElement(); //config
                }
            }
            finally
            {
                fs.Close();
            }
            
        }

        /// <summary>
        /// Only the three connection settings are copied; the wait times and UploadDelay keep their
        /// current values.
        /// </summary>
        public void Apply(AgentConfigSettings settings)
        {
            Port = settings.Port;
            OnlyLocalConnection = settings.OnlyLocalConnection;
            NeedAddExceptionToFirewall = settings.NeedAddExceptionToFirewall; 
            Save();
        }

    }
}
