/*
 * Reads a variable name, type and value from the debug XML root; all three stay strings, and
 * nothing here converts the value according to its type.
 */
using System.Xml;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.UmsLight {
    public class SetInternalVariablesArgs : DebugInfoArgs {
        public string VariableName;
        public string VariableType;
        public string VariableValue;

        #region Overrides of DebugInfoArgs

        protected override void LoadFromXmlBody(XmlNode node) {
            VariableName = XmlWorker.GetAttributeString(node, "variableName");
            VariableType = XmlWorker.GetAttributeString(node, "variableType");
            VariableValue = XmlWorker.GetAttributeString(node, "variableValue");
        }

        #endregion
    }
}
