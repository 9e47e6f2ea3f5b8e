/*
 * Serializable pair of a message text and its event type.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class TypedMessage
	{
		public TypedMessage()
		{
		}

		public string Message;
		public EventsType Type;
	}
}
