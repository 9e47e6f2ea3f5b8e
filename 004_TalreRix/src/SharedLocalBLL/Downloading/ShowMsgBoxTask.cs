using System.Data;
using System.Xml;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class ShowMsgBoxTask : BaseTask
    {
        private const int VERSION = 1;


        /// <summary>
        /// Always true, so the message box is kept and shown even when an earlier step failed.
        /// </summary>
        public override bool ExecuteAnyway
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Initializes a new local instance of the <see cref="ShowMsgBoxTask"/> class 
        /// by using values retrieved from a XML Action.
        /// </summary>
        public ShowMsgBoxTask(string xmlAction)
            : base(UniversalTaskType.MsgBox, xmlAction)
        {
        }

        /// <summary>
        /// Initializes a new local instance of the <see cref="ShowMsgBoxTask"/> class 
        /// by using values retrieved from the specified IDataReader.
        /// </summary>
        public ShowMsgBoxTask(IDataReader dataReader)
            : base(dataReader)
        {
        }

        public ShowMsgBoxTask()
        {
        }

        public override void WriteTo(XmlTextWriter writer, bool includeInternal)
        {
            writer.WriteStartElement("Action");
            WriteInternal(writer, includeInternal);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteAttributeString("type", "showMsgBox");
            writer.WriteEndElement();
        }

        /// <summary>
        /// The action has no attributes of its own to read.
        /// </summary>
        protected override void ParseXmlAction(XmlDocument doc)
        {
        }
    }
}
