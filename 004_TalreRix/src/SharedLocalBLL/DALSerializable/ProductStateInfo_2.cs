/*
 * Serializable pair of an agent id and that agent's product state as XML text.
 */
using System;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class ProductStateInfo_2
    {
        public Guid AgentId;
        public string ProductStateInfoXML;
    }
}
