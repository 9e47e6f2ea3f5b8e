/*
 * Encrypts or decrypts each written fragment as a complete final unit and passes the result to the
 * next writable stream in the chain. Every fragment goes through with the final flag, so each one
 * is padded on its own, and decryption needs the same fragment boundaries that encryption
 * produced. Disposing this stream disposes the wrapped stream.
 */
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.Crypting
{
    /// <summary>
    /// Класс, реализующий поток записи, щифрующий данные и пишуший их в другой поток
    /// </summary>
    public class CryptoWritingStream : IWritableStream
    {
        private readonly StreamChainState _State;
        private readonly IBaseStream _BaseStream;
        /// <summary>
        /// The same object as _BaseStream, kept under its writable interface for WriteFragment.
        /// </summary>
        private readonly IWritableStream _BaseWritableStream;

        private readonly CryptoManager _Cryptor;
        private readonly CryptoOperation _Operation;

        public CryptoWritingStream(IWritableStream stream, CryptoKey key, StreamChainState state, CryptoOperation operation)
        {
            this._State = state;
            this._BaseStream = stream;
            this._BaseWritableStream = stream;

            this._Cryptor = new CryptoManager(key);
            this._Operation = operation;
        }

        public StreamChainState State
        {
            get
            {
                return this._State;
            }
        }

        public void Dispose()
        {
            if (this._BaseStream != null)
                this._BaseStream.Dispose();
        }

        public void WriteFragment(byte[] data, int count)
        {
            if (count == 0)
            {
                // A zero-length write is forwarded without running the cipher, so an empty
                // fragment never produces a padding block.
                this._BaseWritableStream.WriteFragment(data, count);
                return;
            }

            if (this._Operation == CryptoOperation.Encrypt)
                this._Cryptor.Encrypt(data, 0, count, true);
            else
                this._Cryptor.Decrypt(data, 0, count, true);

            // This passes the manager's own buffer, which the next call reuses, so the receiving
            // stream must not keep a reference to it.
            this._BaseWritableStream.WriteFragment(this._Cryptor.ProcessedData, (int)this._Cryptor.ProcessedCount);
        }
    }
}
