/*
 * Wraps a CryptoWritingStream that always encrypts, and times its construction, every
 * WriteFragment and Dispose through the ChainNodeTesting base. Dispose logs the timing under the
 * label Crypting.
 */
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.Crypting
{
    public class CryptoWritingStreamTesting : ChainNodeTesting, IWritableStream
    {
        private CryptoWritingStream cryptingStream;
        
        public CryptoWritingStreamTesting(IWritableStream stream, CryptoKey key, StreamChainState state)
        {
            this.start();
            this.cryptingStream = new CryptoWritingStream(stream, key, state, CryptoOperation.Encrypt);
            // Construction is closed with firstEnd, while writes and Dispose close with end.
            this.firstEnd();
        }

        public StreamChainState State
        {
            get
            {
                return cryptingStream.State;
            }
        }

        public void Dispose()
        {
            this.start();
            this.cryptingStream.Dispose();
            this.end();
            this.log("Crypting");
        }

        public void WriteFragment(byte[] data, int count)
        {
            this.start();
            this.cryptingStream.WriteFragment(data, count);
            this.end();
        }
    }
}
