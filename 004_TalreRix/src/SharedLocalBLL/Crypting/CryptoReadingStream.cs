/*
 * Decrypts an IReadableStream fragment by fragment with a CryptoManager built from the given key.
 * Each fragment is decrypted on its own as a final block, and the result keeps the source
 * fragment's Id and BlockType. A null or empty source fragment ends reading, and null is returned.
 */
using System;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.Crypting
{
    public class CryptoReadingStream : IReadableStream
    {
        #region Data

        private readonly IBaseStream _BaseStream;
        /// <summary>
        /// The same object as _BaseStream, held through the reading interface; Dispose goes through
        /// _BaseStream.
        /// </summary>
        private readonly IReadableStream _BaseReadableStream;
        private readonly CryptoManager _Cryptor;

        #endregion

        #region ctor

        public CryptoReadingStream(IReadableStream stream, CryptoKey key)
        {
            this._BaseStream = stream;
            this._BaseReadableStream = stream;
            this._Cryptor = new CryptoManager(key);
        }

        #endregion

        #region public methods

        public FragmentData ReadFragment()
        {
            if (this._BaseStream == null)
                throw new Exception("Не задан базовый поток для encrypt.");

            FragmentData encrptedData = _BaseReadableStream.ReadFragment();
            if (encrptedData == null || encrptedData.Length <= 0)
                return null;

            _Cryptor.Decrypt(encrptedData.Data, 0, encrptedData.Length, true);
            // Only ProcessedCount bytes of ProcessedData belong to the fragment; Convert.ToInt32
            // throws if the count exceeds the int range.
            int size = Convert.ToInt32(_Cryptor.ProcessedCount);
            return new FragmentData(encrptedData.Id, _Cryptor.ProcessedData, size, encrptedData.BlockType);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (this._BaseStream != null)
                this._BaseStream.Dispose();
        }

        #endregion

        #region IReadableStream


        /// <summary>
        /// Returns the decryptor's ProcessedData, which holds the output of the latest decryption.
        /// </summary>
        public byte[] GetBuffer()
        {
            return this._Cryptor.ProcessedData;
        }

        #endregion
    }


}
