/*
 * Runs a buffer through a chain of processing nodes built from a chain description and a pass
 * phrase, and collects the chain's final output in an in-memory pseudo stream. Transform wraps the
 * input as a metadata fragment, writes it to the processor and returns the stream's buffer.
 * ResultLength reports how much of that buffer is valid.
 */
using TalreRix.AgentBLL.BackupDB.BackupDataWriters;
using TalreRix.AgentBLL.BackupDB.Streams;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    public class DataTransformer : IDataTransformer
    {
        #region Fields

        private SyncProcessor _Processor;
        private PsevdoStream _LastStream;
        #endregion // Fields


        public DataTransformer(ChainNode chainNodes, string passPhrase, IErrorManager errorManager)
        {
            _Processor = new SyncProcessor(errorManager);

            // The pseudo stream is created before the nodes and given to CreateNodes as the
            // chain's end, which is where Transform and ResultLength read the output.
            _LastStream = new PsevdoStream();

            _Processor.CreateNodes(passPhrase, chainNodes, _LastStream);
        }

        #region IDataTransformer members

        /// <summary>
        /// Transformated data length
        /// </summary>
        public int ResultLength
        {
            get
            {
                return _LastStream.DataLength;
            }
        }


        /// <summary>
        /// Transform buffer using backup database object.
        /// </summary>
        /// <param name="data">Source data</param>
        /// <param name="length">Length of data</param>
        /// <returns>Transformed data</returns>
        public byte[] Transform(byte[] data, int length)
        {
            var oFragment = new FragmentData(data, length, BackupSectionType.Metadata);

            _Processor.WriteFragment(oFragment);

            return _LastStream.Data;
        }

        #endregion // IDataTransformer members
    }
}
