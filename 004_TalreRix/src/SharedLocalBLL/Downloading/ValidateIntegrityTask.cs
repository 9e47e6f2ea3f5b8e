/*
 * Represents an integrity check of a file as a task. The file name and pass phrase round-trip
 * through an Action element of type validate, which XmlTaskWorker.ReadTasks maps back to this
 * class.
 */
using System.Data;
using System.Xml;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class ValidateIntegrityTask : BaseTask
    {
        private const int VERSION = 1;


        public string PassPhrase { get; private set; }

        /// <summary>
        /// Initializes a new local instance of the <see cref="ValidateIntegrityTask"/> class 
        /// by using values retrieved from a XML Action.
        /// </summary>
        /// <param name="xmlAction"></param>
        public ValidateIntegrityTask(string xmlAction)
            : base(UniversalTaskType.ValidateIntegrity, xmlAction)
        {
        }

        public ValidateIntegrityTask(IDataReader dataReader)
            : base(dataReader)
        {
        }

        /// <summary>
        /// Builds a pending ValidateIntegrity task. Both values are set before CurrentAction is
        /// generated, so the generated action sees them.
        /// </summary>
        public ValidateIntegrityTask(string filename, string passPhrase)
        {
            Type = UniversalTaskType.ValidateIntegrity;
            Status = UniversalTaskStatus.Pending;

            TargetPath = filename;
            PassPhrase = passPhrase;

            CurrentAction = GenerateCurrentAction();
        }

        protected override void ParseXmlAction(XmlDocument doc)
        {
            // The file name goes into TargetPath and is written back under the fileName attribute,
            // not the targetFileName attribute DownloadTask uses.
            TargetPath = XmlWorker.GetXmlString(doc, "Action/@fileName");
            PassPhrase = XmlWorker.GetXmlString(doc, "Action/@passPhrase");
        }

        public override void WriteTo(XmlTextWriter writer, bool includeInternal)
        {
            writer.WriteStartElement("Action");
            WriteInternal(writer, includeInternal);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteAttributeString("type", "validate");
            writer.WriteAttributeString("fileName", TargetPath);
            writer.WriteAttributeString("passPhrase", PassPhrase);
            writer.WriteEndElement();
        }
    }
}
