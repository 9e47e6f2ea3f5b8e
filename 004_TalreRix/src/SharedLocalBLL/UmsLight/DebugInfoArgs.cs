/*
 * Turns the debug parameter XML from a handshake into a typed event argument. LoadFromXml reads
 * the root element's opcode. setVariable, compared case-insensitively, yields
 * SetInternalVariablesArgs, and any other opcode yields DownloadDebugInfoArgs. The chosen subclass
 * then reads its own attributes from the same root through LoadFromXmlBody.
 */
using System;
using System.Xml;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.UmsLight {
    public abstract class DebugInfoArgs : EventArgs {
        protected abstract void LoadFromXmlBody(XmlNode node);
        public static DebugInfoArgs LoadFromXml(string xml, IErrorManager errorManager) {
            DebugInfoArgs result = null;

            if (string.IsNullOrEmpty(xml)) {
                return result;
            }

            try {
                var doc = new XmlDocument();
                // A null resolver stops the parser from fetching external resources that the XML
                // references.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                var main = doc.DocumentElement;
                var code = XmlWorker.GetAttributeString(main, "opcode");
                if (string.Compare(code, "setVariable", true) == 0) {
                    result = new SetInternalVariablesArgs();
                } else {
                    result = new DownloadDebugInfoArgs();
                }

                result.LoadFromXmlBody(main);

            } catch (Exception e) {
                if (errorManager != null) {
                    var errorText = ErrorManager.PrepareErrorText(e, string.Empty);
                    errorManager.Log(errorText);
                }
            }
            return result;
        }
    }
}
