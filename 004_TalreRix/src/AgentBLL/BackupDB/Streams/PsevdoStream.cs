/*
 * Implements IWritableStream by keeping only the latest fragment's array and length, overwriting
 * both on every write; StartProccess and Dispose do nothing.
 */
using TalreRix.RepositoryBLL;
namespace TalreRix.AgentBLL.BackupDB.Streams
{
    public class PsevdoStream : IWritableStream
    {
        public byte[] Data;
        public int DataLength;

        #region IWritableStream Members

        public void WriteFragment(FragmentData dataSet)
        {
            Data = dataSet.Data;
            DataLength = dataSet.Length;
        }

        #endregion 
        
        public void StartProccess()
        {

        }

        public void Dispose()
        {

        }
    }
}
