/*
 * Keeps one shared state object per backup section type in a static dictionary, which the static
 * constructor fills and Clear refills. GetState returns the stored instance for most sections. The
 * data-section state is built lazily on first request, because it needs the block size held by the
 * metadata state, so the metadata section must be processed before the data section is requested.
 * Every caller shares these instances, and Clear is the only way to start again with fresh states.
 */
using System.Collections.Generic;

namespace TalreRix.AgentBLL.BackupDB
{
	public class StateRegistry
	{
		private static Dictionary<TalreRix.RepositoryBLL.BackupSectionType, BaseState> BackupStates;

		private static void Initialize()
		{
			StateRegistry.BackupStates.Add(TalreRix.RepositoryBLL.BackupSectionType.MetadataSection, new StateBackupMetadata());
			// Left null on purpose; GetState creates it on the first data-section request.
			StateRegistry.BackupStates.Add(TalreRix.RepositoryBLL.BackupSectionType.DataSection, null);
			StateRegistry.BackupStates.Add(TalreRix.RepositoryBLL.BackupSectionType.FilestreamMetadataSection, new StateFilestreamMetadata());
			StateRegistry.BackupStates.Add(TalreRix.RepositoryBLL.BackupSectionType.FilestreamSection, new StateFilestream());
			StateRegistry.BackupStates.Add(TalreRix.RepositoryBLL.BackupSectionType.ClosingBlockSection, new StateClosingBackup());
		}

		static StateRegistry()
		{
			StateRegistry.BackupStates = new Dictionary<TalreRix.RepositoryBLL.BackupSectionType, BaseState>();
			StateRegistry.Initialize();
		}

		/// <summary>
		/// Drops every state, including a data state that was built lazily, and recreates the eager
		/// ones. The next data-section request then builds a new data state from the metadata
		/// state's current block size.
		/// </summary>
		public static void Clear()
		{
			StateRegistry.BackupStates.Clear();
			StateRegistry.Initialize();
		}

		public static BaseState GetState(TalreRix.RepositoryBLL.BackupSectionType blockType)
		{
            switch (blockType)
            {
                case TalreRix.RepositoryBLL.BackupSectionType.MetadataSection:
                case TalreRix.RepositoryBLL.BackupSectionType.FilestreamMetadataSection:
                case TalreRix.RepositoryBLL.BackupSectionType.FilestreamSection:
                case TalreRix.RepositoryBLL.BackupSectionType.ClosingBlockSection:
                    return BackupStates[blockType];
                case TalreRix.RepositoryBLL.BackupSectionType.DataSection:
                    // The data state is created only once, so a later change to the metadata block
                    // size does not affect it until Clear runs.
                    if (StateRegistry.BackupStates[blockType] == null)
                    {
                        var state = StateRegistry.BackupStates[TalreRix.RepositoryBLL.BackupSectionType.MetadataSection] as StateBackupMetadata;
                        StateRegistry.BackupStates[blockType] = new StateBackupData(state.DataBlockSize);
                    }
                    return StateRegistry.BackupStates[blockType];
                // Any other section value returns null rather than throwing.
                default:
                    return null;
            }
		}
	}
}
