/*
 * A WebClient whose requests all use the Timeout property, which is set from the registry's
 * SendPacketTimeout when the client is created and can be changed afterwards.
 */
using System;
using System.Net;
using TalreRix.SharedLocalBLL;

namespace TalreRix.AgentBLL.Uploading
{
    public class ExtendedWebClient : WebClient
    {
        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest result = base.GetWebRequest(address);
            if (result != null)
            {
                // Applied per request, in milliseconds as WebRequest.Timeout expects.
                result.Timeout = Timeout;
            }

            return result;
        }

        public ExtendedWebClient()
        {
            Timeout = RegistryWorker.Instance.InternalVariables.SendPacketTimeout;
        }
    }
}
