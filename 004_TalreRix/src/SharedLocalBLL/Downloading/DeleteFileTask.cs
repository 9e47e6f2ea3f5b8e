using System.Data;
using System.Xml;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Step-task: delete a downloaded file together with the revision files it refers to.
    /// </summary>
    public class DeleteFileTask : BaseTask
    {
        private const int VERSION = 1;

        /// <summary>
        /// Initializes a new local instance of the <see cref="DeleteFileTask"/> class 
        /// by using values retrieved from a XML Action.
        /// </summary>
        public DeleteFileTask(string xmlAction)
            : base(UniversalTaskType.DeleteFile, xmlAction)
        {
        }

        public DeleteFileTask(IDataReader dataReader)
            : base(dataReader)
        {
        }

        protected override void ParseXmlAction(XmlDocument doc)
        {
            TargetPath = XmlWorker.GetXmlString(doc, "Action/@fileName");
        }

        public override void WriteTo(XmlTextWriter writer, bool includeInternal)
        {
            writer.WriteStartElement("Action");
            WriteInternal(writer, includeInternal);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteAttributeString("type", "deleteFile");
            writer.WriteAttributeString("fileName", TargetPath);
            writer.WriteEndElement();
        }
    }
}
