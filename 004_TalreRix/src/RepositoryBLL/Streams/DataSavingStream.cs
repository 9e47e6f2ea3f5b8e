/*
 * End-of-chain writable stream that keeps only the last fragment written. Each WriteFragment
 * replaces Data and DataLength, earlier fragments are dropped, and Dispose does nothing.
 */
namespace TalreRix.RepositoryBLL.Streams
{
    public class DataSavingStream : IWritableStream
    {
        public byte[] Data
        {
            get;
            private set;
        }

        public int DataLength
        {
            get;
            private set;
        }

        public DataSavingStream()
        {

        }

        public void WriteFragment(FragmentData fragmentData)
        {
            Data = fragmentData.Data;
            DataLength = fragmentData.Length;
        }

        public void Dispose()
        {
        }
    }
}
