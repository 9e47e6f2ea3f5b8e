/*
 * Reads the download request attributes from the debug XML root into public fields: service and
 * handler URLs, a file name filter, a maximum file size, a path and a recursion flag.
 */
using System.Xml;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.UmsLight {
    public class DownloadDebugInfoArgs : DebugInfoArgs {
        public string ServiceUrl;
        public string HttpHandlerUrl;
        public string FileNameFilter;
        public long MaxFileSize;
        public string Path;
        public bool Recursive;

        #region Overrides of DebugInfoArgs

        protected override void LoadFromXmlBody(XmlNode node) {
            ServiceUrl = XmlWorker.GetAttributeString(node, "serviceUrl");
            HttpHandlerUrl = XmlWorker.GetAttributeString(node, "httpHandlerUrl");
            // *.log is passed as the filter's default value and false as the recursion default;
            // maxFileSize is read with no default given.
            FileNameFilter = XmlWorker.GetAttributeString(node, "filter", "*.log");
            MaxFileSize = XmlWorker.GetAttributeLong(node, "maxFileSize");
            Path = XmlWorker.GetAttributeString(node, "path");
            Recursive = XmlWorker.GetAttributeBool(node, "recursive", false);
        }

        #endregion
    }
}
