/*
 * Holds the recipients of an e-mail notification step and converts them to and from an Action
 * element of type emailNotify, the type XmlTaskWorker.ReadTasks maps to this class.
 */
using System.Data;
using System.Xml;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class EmailNotifyTask : BaseTask
    {
        private const int VERSION = 1;


        public string AllEmails { get; private set; }
        public bool ToConfiguredEmails { get; private set; }
        public string SpecifiedEmails { get; private set; }

        /// <summary>
        /// Returning true keeps this task in the chain chosen by XmlTaskWorker.GetFirstOnFailTask,
        /// so it still runs after an earlier step fails.
        /// </summary>
        public override bool ExecuteAnyway
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Initializes a new local instance of the <see cref="EmailNotifyTask"/> class 
        /// by using values retrieved from a XML Action.
        /// </summary>
        public EmailNotifyTask(string xmlAction)
            : base(UniversalTaskType.SendEmailNotification, xmlAction)
        {
        }

        /// <summary>
        /// Only stores the three recipient values; Type, Status and CurrentAction are not assigned
        /// here.
        /// </summary>
        public EmailNotifyTask(string ToEmails, bool toConfiguredEmails, string specifiedEmails)
        {
            AllEmails = ToEmails;
            ToConfiguredEmails = toConfiguredEmails;
            SpecifiedEmails = specifiedEmails;
        }

        /// <summary>
        /// Initializes a new local instance of the <see cref="EmailNotifyTask"/> class 
        /// by using values retrieved from the specified IDataReader.
        /// </summary>
        public EmailNotifyTask(IDataReader dataReader)
            : base(dataReader)
        {
        }

        protected override void ParseXmlAction(XmlDocument doc)
        {
            AllEmails = XmlWorker.GetXmlString(doc, "Action/@allEmails");
            // A missing toConfiguredEmails attribute counts as true.
            ToConfiguredEmails = XmlWorker.GetXmlBool(doc, "Action/@toConfiguredEmails", true);
            SpecifiedEmails = XmlWorker.GetXmlString(doc, "Action/@specifiedEmails");
        }

        public override void WriteTo(XmlTextWriter writer, bool includeInternal)
        {
            writer.WriteStartElement("Action");
            WriteInternal(writer, includeInternal);
            writer.WriteAttributeString("version", VERSION.ToString());
            writer.WriteAttributeString("type", "emailNotify");
            writer.WriteAttributeString("allEmails", AllEmails);
            writer.WriteAttributeString("specifiedEmails", SpecifiedEmails);
            // Written as 1 or 0 rather than true or false, and read back through
            // XmlWorker.GetXmlBool in ParseXmlAction.
            writer.WriteAttributeString("toConfiguredEmails", ToConfiguredEmails ? "1" : "0");
            writer.WriteEndElement();
        }
    }
}
