/*
 * Turns FTP upload task settings into a single root element with attributes and reads them back.
 * The passphrase is stored encrypted through StringEncrypter, and only when on-the-fly encryption
 * is on. The summary and ToString are the URL of an FTP storage built from StorageInfo.
 */
using System.IO;
using System.Xml;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class FtpUploadTaskInfo : BaseUploadTaskInfo
    {
        public string PathTemplate;

        /// <summary>
        /// Counts and periods of zero or below are omitted, and reading falls back to 0 for them,
        /// so they round-trip. With EncryptOnFly off, the passphrase is not written at all.
        /// </summary>
        public override string ToXml()
        {
            var buf = new System.Text.StringBuilder();
            using (var xmlText = new XmlTextWriter(new StringWriter(buf)))
            {
                xmlText.WriteStartElement("root");
                xmlText.WriteAttributeString("path", PathTemplate);
                if (StoredBackupsetCount > 0)
                    xmlText.WriteAttributeString("storedBackupsetCount", StoredBackupsetCount.ToString());
                if (ExpirationPeriod > 0)
                    xmlText.WriteAttributeString("expirationPeriod", ExpirationPeriod.ToString());
                if (EncryptOnFly)
                {
                    xmlText.WriteAttributeString("encryptOnFly", "1");
                    // The passphrase is always written as "passphrase2", which CreateFromXml reads
                    // first.
                    var encPass = StringEncrypter.EncryptValue(Passphrase);
                    xmlText.WriteAttributeString("passphrase2", encPass);
                }
                xmlText.WriteEndElement();
            }

            return buf.ToString();
        }

        /// <summary>
        /// Never returns null. Empty input, or any parse or decrypt failure, gives an info whose
        /// fields hold their defaults or whatever was read before the failure; the passphrase is
        /// read last, so one that can no longer be decrypted stays unset.
        /// </summary>
        public static FtpUploadTaskInfo CreateFromXml(string xml)
        {
            var info = new FtpUploadTaskInfo();
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(xml);
                    // ToXml writes no XML declaration, so the first child is the root element
                    // holding the attributes.
                    var node = doc.FirstChild;
                    info.PathTemplate = XmlWorker.GetAttributeString(node, "path", string.Empty);
                    info.StoredBackupsetCount = XmlWorker.GetAttributeInt(node, "storedBackupsetCount", 0);
                    info.ExpirationPeriod = XmlWorker.GetAttributeInt(node, "expirationPeriod", 0);
                    info.EncryptOnFly = XmlWorker.GetAttributeBool(node, "encryptOnFly", false);
                    var encPass = XmlWorker.GetAttributeString(node, "passphrase2", string.Empty);
                    // The "passphrase" attribute is read only when "passphrase2" is absent or
                    // empty.
                    if (string.IsNullOrEmpty(encPass))
                    {
                        encPass = XmlWorker.GetAttributeString(node, "passphrase", string.Empty);
                    }
                    
                    info.Passphrase = StringEncrypter.DecryptValue(encPass);
                }
                catch
                {
                }
            }

            return info;
        }

        public override string GetSummary()
        {
            // The cast requires CreateFrom to return an FtpUploadStorage for this StorageInfo; any
            // other type throws InvalidCastException.
            var storage = (FtpUploadStorage) BaseUploadStorage.CreateFrom(StorageInfo);
            string url = storage.GetUrl();
            return url;
        }

        public override string ToString()
        {
            return GetSummary();
        }
    }
    
}
