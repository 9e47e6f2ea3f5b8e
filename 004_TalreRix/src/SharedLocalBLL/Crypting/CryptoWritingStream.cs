/*
 * Encrypts or decrypts each fragment, according to the operation fixed at construction, before
 * passing it to the wrapped IWritableStream. Every fragment is processed independently as a final
 * block, so the output length can differ from the input length. Id, BlockType, OriginalData and
 * OriginalDataLength are carried over unchanged.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.SharedLocalBLL.Crypting
{
    public class CryptoWritingStream : IWritableStream
    {
        #region Data
        
        private readonly IErrorManager _ErrorManager;
        private readonly IBaseStream _BaseStream;
        private readonly IWritableStream _BaseWritableStream;
        private readonly CryptoManager _Cryptor;
        private readonly CryptoOperation _Operation;

        #endregion

        #region ctor

        public CryptoWritingStream(IWritableStream stream, CryptoKey key, CryptoOperation operation, IErrorManager errorManager)
        {
            this._ErrorManager = errorManager;
            this._BaseStream = stream;
            this._BaseWritableStream = stream;
            this._Cryptor = new CryptoManager(key);
            this._Operation = operation;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes only the wrapped stream; the CryptoManager is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this._BaseStream != null)
                this._BaseStream.Dispose();
        }

        #endregion


        /// <summary>
        /// Null or zero-length fragments are forwarded as they are, without going through the
        /// cryptor.
        /// </summary>
        public void WriteFragment(FragmentData dataSet)
        {
            if (dataSet == null || dataSet.Length == 0)
            {
                _BaseWritableStream.WriteFragment(dataSet);
                return;
            }

            // Any operation value other than CryptoOperation.Encrypt decrypts.
            if(_Operation == CryptoOperation.Encrypt)
                _Cryptor.Encrypt(dataSet.Data, 0, dataSet.Length, true);
            else
                _Cryptor.Decrypt(dataSet.Data, 0, dataSet.Length, true);

            FragmentData crypted_ds = new FragmentData(dataSet.Id, _Cryptor.ProcessedData, (int)_Cryptor.ProcessedCount, dataSet.BlockType)
                                    {
                                        OriginalData = dataSet.OriginalData,
                                        OriginalDataLength = dataSet.OriginalDataLength
                                    };

            _BaseWritableStream.WriteFragment(crypted_ds);
        }
    }
}
