using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.BackupDB
{
	/// <summary>
	/// Callback functions
	/// </summary>
	/// <param name="data">Pointer to a data buffer</param>
	/// <param name="size">Size of the data buffer</param>
	/// <returns>Number of bytes transferred</returns>
	internal delegate int EventGetData(byte[] data, int size, BackupSectionType blockType );
    /// <summary>
    /// Parameterless callback with no result.
    /// </summary>
    internal delegate void VoidDel();
}
