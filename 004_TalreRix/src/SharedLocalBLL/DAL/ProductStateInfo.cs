/*
 * Holds an agent's plan, account status and SLA state and stores them as a small XML document.
 * ToXml writes a versioned root element containing the plan and both enums as integers.
 * LoadFromXml reads them back, passing Inactive and Decline to XmlWorker as fallbacks. AgentID is
 * not part of the XML, so CreateFromXML takes it separately, and EqualsTo ignores it.
 */
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.Workers;
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class ProductStateInfo
    {
        private const int I_VERSION = 1;

        public Guid AgentID;
        public PlanInfo Plan;
        public AccountStatus Status;
        public SLA_State SLAState;

        public string ToXml()
        {
            var sb = new StringBuilder();
            // Both writers are disposed, which flushes into sb, before sb is read. No XML
            // declaration is written, only the root element.
            using (var xml = new StringWriter(sb))
            using (var xmlSettings = new XmlTextWriter(xml))
            {
                xmlSettings.WriteStartElement("root");
                xmlSettings.WriteAttributeString("version", I_VERSION.ToString());
               
                Plan.WriteToXml(xmlSettings);
                // Enums are written through GetHashCode and read back by casting an int, so the
                // round trip relies on that hash equalling the numeric value.
                xmlSettings.WriteElementString("AccountStatus", Status.GetHashCode().ToString());
                xmlSettings.WriteElementString("SLAState", SLAState.GetHashCode().ToString());

                xmlSettings.WriteEndElement();
            }

            return sb.ToString();
        }

        public void LoadFromXml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var planXml = doc.SelectSingleNode("/root/Plan");
            Plan = new PlanInfo(planXml);

            // The fallback here is Inactive, while CreateDefault uses Standart, so XML without an
            // AccountStatus element does not load as the default state.
            Status = (AccountStatus)XmlWorker.GetXmlInt(doc, "/root/AccountStatus", (int)AccountStatus.Inactive);
            SLAState = (SLA_State)XmlWorker.GetXmlInt(doc, "/root/SLAState", (int)SLA_State.Decline);
        }

        public bool EqualsTo(ProductStateInfo obj)
        {
            if (!Plan.EqualsTo(obj.Plan))
            {
                return false;
            }

            if ((Status != obj.Status) || (SLAState != obj.SLAState))
            {
                return false;
            }

            return true;
        }

        public static ProductStateInfo CreateDefault()
        {
            return new ProductStateInfo
            {
                Plan = new PlanInfo(),
                SLAState = SLA_State.Decline,
                Status = AccountStatus.Standart
            };
        }

        public static ProductStateInfo CreateFromXML(Guid agentId, string xml)
        {
            var obj = new ProductStateInfo {AgentID = agentId};
            obj.LoadFromXml(xml);

            return obj;
        }
    }
}
