/*
 * Serializable holder of a port number and two boolean flags, with no logic of its own.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class AgentConfigSettings
	{
		public int Port { get; set; }

		public bool OnlyLocalConnection { get; set; }

		public bool NeedAddExceptionToFirewall { get; set; }
	}
}
