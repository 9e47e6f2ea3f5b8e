using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// State shared by every link of one BaseStream chain: the section being passed through and
    /// whether the data now written or read is the last block.
    /// </summary>
    public class LogStreamChainState
    {
        public BackupSectionType CurrentSection { get; set; }

        /// <summary>
        /// Set once the last data is passed, so that links which buffer or pad (encryption) can
        /// finish their output.
        /// </summary>
        public bool FinalBlock { get; set; }
    }
}
