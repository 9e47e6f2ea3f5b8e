/*
 * Encrypts or decrypts whole byte ranges with a CryptoAPI key through one internal work buffer,
 * and enumerates the cryptographic providers installed on the system. Each Encrypt or Decrypt call
 * copies the input into ProcessedData, transforms it in place and leaves the output length in
 * ProcessedCount. Callers must therefore copy the result out before the next call overwrites it.
 * The buffer starts at 128 KB rounded down to a multiple of the key's block size, and MemoryWorker
 * expands it when a larger input arrives.
 */
using System;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.Crypting;
using System.Collections.Generic;
using System.Text;

namespace TalreRix.SharedLocalBLL.Crypting
{
	public class CryptoManager
	{
		public const int BUFFER_BASESIZE = 131072;	// 128 * 1024 = 128 kb

		private byte[] _ProcessedData;
		public byte[] ProcessedData { get { return this._ProcessedData; } }
		private UInt32 _ProcessedCount;
		public uint ProcessedCount { get { return this._ProcessedCount; } }

        /// <summary>
        /// Key.BlockLen is given in bits: a 128-bit block gives 16 bytes, and a key that reports 0
        /// gives 0.
        /// </summary>
        public int BlockSize { get { return (int)this.Key.BlockLen / 8; } }
        /// <summary>
        /// Reserves one block below the buffer size for growth from padding; with a 16-byte block,
        /// 131072 - 16 = 131056 input bytes fit.
        /// </summary>
        public int MaxSizeProcessedData { get { return this._BufferSize - this.BlockSize; } }
		private int _BufferSize;
		private readonly CryptoKey Key;

		public CryptoManager(CryptoKey key) {
			this.Key = key;
			// A zero block size skips the modulo and so avoids dividing by zero. 131072 is already
			// a multiple of 16 and stays unchanged, while a 24-byte block gives 131072 - 8 =
			// 131064.
			this._BufferSize = this.BlockSize > 0 ? BUFFER_BASESIZE - (BUFFER_BASESIZE % this.BlockSize) : BUFFER_BASESIZE; // <= 128 Kb (кратно 16 [у AES block length = 128 bits = 16 bytes])
			this._ProcessedData = new byte[this._BufferSize];
			this._ProcessedCount = 0;
		}

		public static List<CryptoProvider> GetProviders() {
			List<CryptoProvider> providers = new List<CryptoProvider>();
			UInt32 bufferLength,
				dwType;
			UInt32 dwIndex = 0;
			dwType = PROV.RSA_FULL;
			bufferLength = 0;
			// This first call passes no name buffer and only learns the length the name needs. The
			// loop ends as soon as CryptEnumProviders reports failure for the current index.
			while(CryptoAPI.CryptEnumProviders(dwIndex, IntPtr.Zero, 0, ref dwType, null, ref bufferLength)) {
				StringBuilder sb = new StringBuilder((Int32)bufferLength);
				// dwIndex advances only when this call successfully reads the name.
				if(CryptoAPI.CryptEnumProviders(dwIndex++, IntPtr.Zero, 0, ref dwType, sb, ref bufferLength)) {
					CryptoProvider provider = new CryptoProvider(sb.ToString(), dwType);
					if(CryptoManager.IsSupportedProvider(provider))
						providers.Add(provider);
				}
			}
			return providers;
		}
		/// <summary>
		/// Rejects one provider by its name and three provider types by their PROV constants.
		/// </summary>
		private static bool IsSupportedProvider(CryptoProvider provider) {
			if(provider.Name == "Microsoft Base Smart Card Crypto Provider" ||
				provider.Type == PROV.RSA_SIG ||
				provider.Type == PROV.RSA_SCHANNEL ||
                provider.Type == PROV.DH_SCHANNEL)
				return false;
			return true;
		}

		public void Encrypt(byte[] data, int offset, int count, bool finalBlock) {
			// The buffer is grown to hold at least count bytes, and the copy then overwrites it
			// from the start.
			this._ProcessedData = MemoryWorker.ExpandBuffer(this._ProcessedData, count, false);
			Buffer.BlockCopy(data, offset, this.ProcessedData, 0, count);
			this._ProcessedCount = (UInt32)count;

			UInt32 dataLen = (UInt32) this.ProcessedData.Length;
			// CryptEncrypt works in place: ProcessedCount goes in as the plaintext length and
			// comes back as the ciphertext length, which padding may enlarge up to dataLen, the
			// full buffer length.
			if(!CryptoAPI.CryptEncrypt(this.Key.hKey, IntPtr.Zero, finalBlock, 0, this.ProcessedData, ref this._ProcessedCount, dataLen))
				CryptoAPI.Failed("Encrypt");
		}
		public void Decrypt(byte[] data, int offset, int count, bool finalBlock) {
			this._ProcessedData = MemoryWorker.ExpandBuffer(this._ProcessedData, count, false);
			Buffer.BlockCopy(data, offset, this.ProcessedData, 0, count);
			this._ProcessedCount = (UInt32)count;

			// CryptDecrypt takes no capacity argument because its output is never longer than its
			// input; ProcessedCount comes back as the plaintext length.
			if(!CryptoAPI.CryptDecrypt(this.Key.hKey, IntPtr.Zero, finalBlock, 0, this.ProcessedData, ref this._ProcessedCount))
				CryptoAPI.Failed("Decrypt");
		}
	}
}
