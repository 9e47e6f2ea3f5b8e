/*
 * Declares a field-only record holding a Crc32 value, an event type, text, an EventId error code
 * and an ActionType area.
 */
using System;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.DAL;


namespace TalreRix.AgentBLL.DalFactories
{
	internal class ErrorsDb
	{
		public int Crc32;
		public EventsType Type;
		public string Text;
		public EventId ErrorCode;
		public ActionType Area;
	}
}
