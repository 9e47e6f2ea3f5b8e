using System;
using TalreRix.RepositoryBLL.DAL;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
    public class EventListQueryResult : ServiceQueryResult
	{
		public SerializableEventsInfo[] Events;
	}
}
