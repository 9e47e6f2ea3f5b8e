using System;
using System.Xml;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Notifications
{
    /// <summary>
    /// The SMTP server that email notifications are sent through, as kept in the SmtpSettings text
    /// of the email settings:
    /// &lt;root&gt;&lt;Host/&gt;&lt;Port/&gt;&lt;UseSsl/&gt;&lt;AuthenticationRequired/&gt;&lt;Login/&gt;&lt;Password/&gt;&lt;FromEmail/&gt;&lt;DisplayName/&gt;&lt;/root&gt;.
    /// Missing elements take their defaults (port 25, no SSL, no authentication).
    /// </summary>
    [Serializable]
    public class SmtpServerSettings
    {
        public const int DefaultPort = 25;

        public string Host = string.Empty;
        public int Port = DefaultPort;
        public bool UseSsl;
        /// <summary>
        /// When false the process's own network credentials are used and Login/Password are not.
        /// </summary>
        public bool AuthenticationRequired;
        public string Login = string.Empty;
        public string Password = string.Empty;
        public string FromEmail = string.Empty;
        public string DisplayName = string.Empty;

        /// <summary>
        /// An empty text gives the default settings.
        /// </summary>
        public static SmtpServerSettings LoadFromXml(string xml)
        {
            var settings = new SmtpServerSettings();
            if (string.IsNullOrEmpty(xml))
            {
                return settings;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            settings.Host = XmlWorker.GetXmlString(doc, "/root/Host/text()", string.Empty);
            settings.Port = XmlWorker.GetXmlInt(doc, "/root/Port/text()", DefaultPort);
            settings.UseSsl = XmlWorker.GetXmlBool(doc, "/root/UseSsl/text()", false);
            settings.AuthenticationRequired = XmlWorker.GetXmlBool(doc, "/root/AuthenticationRequired/text()", false);
            settings.Login = XmlWorker.GetXmlString(doc, "/root/Login/text()", string.Empty);
            settings.Password = XmlWorker.GetXmlString(doc, "/root/Password/text()", string.Empty);
            settings.FromEmail = XmlWorker.GetXmlString(doc, "/root/FromEmail/text()", string.Empty);
            settings.DisplayName = XmlWorker.GetXmlString(doc, "/root/DisplayName/text()", string.Empty);
            return settings;
        }
    }
}
