using System;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.GuiTool.ServiceObjects
{
    /// <summary>
    /// Reads the plan limits from the account state the agent keeps in its settings (the
    /// ProductInfo item), the same way the agent's FeaturesManager reads them.
    /// </summary>
    public class StateExtractor
    {
        private readonly IServiceManager _Service;

        public StateExtractor(IServiceManager service)
        {
            _Service = service;
        }

        /// <summary>
        /// Returns null when the agent can't be asked or keeps no account state; callers then skip
        /// the quota checks.
        /// </summary>
        public AppState GetAppState()
        {
            try
            {
                SdfCommunicator sdfCommunicator = new SdfCommunicator(_Service);
                string xml = (string)sdfCommunicator.GetOption((int)SdfCommunicator.Options.ProductInfo);
                if (String.IsNullOrEmpty(xml))
                    return null;

                Guid agentId = sdfCommunicator.GetOption<Guid>((int)SdfCommunicator.Options.AgentId);
                FeaturesManager features = new FeaturesManager(agentId, AccountStateInfo.CreateFromXML(xml));

                return new AppState
                {
                    MaxSqlServerCount = features.GetQuotaValue(QuotaLimit.SQLServersUsage),
                    MaxDbCount = features.GetQuotaValue(QuotaLimit.DatabasesUsage),
                    MaxRevFrequency = (int)features.GetQuotaValue(QuotaLimit.FullBackupUploadFrequency),
                    FrequencyMeasure = features.FrequencyMeasure
                };
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
