/*
 * Holds one backup file entry; the logical name and type are fixed at construction, while the
 * physical name stays writable.
 */
using System;


namespace TalreRix.AgentBLL.BackupDB.Adapters
{
	public class BackupFileInfo
	{
		public readonly string LogicalName;
		public readonly string Type;
		public string PhysicalName;
		
		public BackupFileInfo(string logicalName, string type, string physicalName)
		{
			LogicalName = logicalName;
			Type = type;
			PhysicalName = physicalName;
		}
	}
}
