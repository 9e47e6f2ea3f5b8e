/*
 * Serializable display name and agent id of a file server, built from UmsForAgent FileServerInfo
 * records. ToString returns the display name.
 */
using System;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class TransFileServerInfo
    {
        public string DisplayName;
        public Guid AgentId;

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Keeps array order and length. A null array or a null element throws.
        /// </summary>
        public static TransFileServerInfo[] CreateFromUmsTypeArray(FileServerInfo[] list)
        {
            var items = new TransFileServerInfo[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                items[i] = CreateFromUmsType(list[i]);
            }
            return items;
        }

        private static TransFileServerInfo CreateFromUmsType(FileServerInfo fileServerInfo)
        {
            return new TransFileServerInfo
            {
                AgentId = fileServerInfo.AgentId,
                DisplayName = fileServerInfo.DisplayName
            };
        }
    }
}
