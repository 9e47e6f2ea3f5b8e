namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Root of a chain that has no file link: it takes what is written and keeps nothing.
    /// </summary>
    public class LogPsevdoStream : BaseStream
    {
        public LogPsevdoStream()
            : base(new LogStreamChainState())
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return 0;
        }
    }
}
