/*
 * Serializable service result carrying an array of event records in Events.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
    public class EventListQueryResult : ServiceQueryResult
	{
		public SerializableEventsInfo[] Events;
	}
}
