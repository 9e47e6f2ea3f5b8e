using System;
using CloudBLL.BLL;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.GuiTool
{
    /// <summary>
    /// Whether the agent is activated, read from its settings the way the agent decides it: an
    /// agent id is set, and the account state neither holds the agent as pending nor marks it
    /// deleted (uninstalled). Until Refresh has read them, and whenever they can't be read, the
    /// tool counts as not activated.
    /// </summary>
    public static class AppActivationInfo
    {
        private static bool _WasActivated;
        private static Guid _AgentID = Guid.Empty;

        public static bool WasActivated
        {
            get { return _WasActivated; }
        }

        public static Guid AgentID
        {
            get { return _AgentID; }
        }

        public static void Refresh(IServiceManager service)
        {
            bool wasActivated = false;
            Guid agentId = Guid.Empty;
            try
            {
                SdfCommunicator sdfCommunicator = new SdfCommunicator(service);
                agentId = sdfCommunicator.GetOption<Guid>((int)SdfCommunicator.Options.AgentId);
                if (agentId != Guid.Empty)
                {
                    string xml = (string)sdfCommunicator.GetOption((int)SdfCommunicator.Options.ProductInfo);
                    if (!String.IsNullOrEmpty(xml))
                    {
                        EntityStatus status = AccountStateInfo.CreateFromXML(xml).AgentStatus;
                        wasActivated = status != EntityStatus.Pending && status != EntityStatus.Deleted;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                wasActivated = false;
            }
            catch (System.Xml.XmlException)
            {
                wasActivated = false;
            }
            catch (FormatException)
            {
                wasActivated = false;
            }

            _AgentID = agentId;
            _WasActivated = wasActivated;
        }
    }
}
