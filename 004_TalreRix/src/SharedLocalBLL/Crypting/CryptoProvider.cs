/*
 * Describes one CryptoAPI provider by name and type, and at construction enumerates every
 * algorithm it supports into Algorithms. The lookup methods filter that list on each call. Cipher
 * lookups keep only symmetric block algorithms, and hash lookups drop IDs whose low four bits are
 * 9, 5 or 8. CryptoParamsLoader.Load uses GetCryptoAlgorithm and GetHashAlgorithm to check the IDs
 * read from its file.
 */
using System;
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Crypting
{
    public class CryptoProvider
    {
        #region Data

        public readonly string Name;
        public readonly uint Type;
        public readonly List<AlgorithmInfo> Algorithms;

        #endregion

        #region ctor

        public CryptoProvider(string name, uint type)
        {
            this.Name = name;
            this.Type = type;
            this.Algorithms = new List<AlgorithmInfo>();
            GetProvParams();
        }

        /// <summary>
        /// Opens a verify-only context and requests algorithm entries one at a time, passing
        /// CRYPT_FIRST on the first call and 0 afterwards. It stops when GetLastError reports
        /// ERROR_NO_MORE_ITEMS. Each entry is read from a 1000-byte buffer into a PROV_ENUMALGS_EX
        /// struct. The finally block releases the context even when enumeration stops partway.
        /// </summary>
        private void GetProvParams()
        {
            uint pcbData = 1000;
            IntPtr hProv = IntPtr.Zero;
            try
            {
                if (!CryptoAPI.CryptAcquireContext(ref hProv, null, this.Name, this.Type, CryptoAPI.CRYPT_VERIFYCONTEXT))
                    CryptoAPI.Failed("CryptAcquireContext");

                uint pcbDataSize = pcbData;
                byte[] pbData = new byte[pcbData];
                int index = 0;
                while (true) 
                {
                    uint flag = (index == 0) ? CryptoAPI.CRYPT_FIRST : (uint)0;
                    if (!CryptoAPI.CryptGetProvParam(hProv, CryptoAPI.ProvenumParam.PP_ENUMALGS_EX, pbData, ref pcbDataSize, flag)) 
                    {
                        if (CryptoAPI.GetLastError() == CryptoAPI.ERROR_NO_MORE_ITEMS)
                            break;
                        else
                            CryptoAPI.Failed("CryptGetProvParam");
                    }

                    CryptoAPI.PROV_ENUMALGS_EX result = CryptoAPI.BytesToStruct_PROV_ENUMALGS_EX(pbData);

                    AlgorithmInfo info = new AlgorithmInfo(result.aiAlgid, result.szName, result.szLongName,
                        result.dwDefaultLen, result.dwMinLen, result.dwMaxLen, result.dwProtocols);

                    this.Algorithms.Add(info);
                    index ++;
                }
            }
            finally
            {
                CryptoAPI.CryptReleaseContext(hProv, 0);
            }
        }

        #endregion

        #region public methods

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Builds a new list on every call, so callers may change it without affecting Algorithms.
        /// </summary>
        public List<AlgorithmInfo> GetCryptoAlgorithms()
        {
            List<AlgorithmInfo> cryptoAlgos = new List<AlgorithmInfo>();
            foreach (AlgorithmInfo info in this.Algorithms)
            {
                if (info.IsCryptoSymetricAlgorithm && info.IsBlockAlgorithm)
                    cryptoAlgos.Add(info);
            }
            return cryptoAlgos;
        }

        /// <summary>
        /// Returns null when algID is not one of this provider's symmetric block ciphers, which
        /// includes the case where it is a hash ID.
        /// </summary>
        public AlgorithmInfo GetCryptoAlgorithm(uint algID)
        {
            List<AlgorithmInfo> cryptoAlgorithms = this.GetCryptoAlgorithms();
            foreach (AlgorithmInfo info in cryptoAlgorithms)
                if (info.AlgID == algID)
                    return info;
            return null;
        }

        public List<AlgorithmInfo> GetHashAlgorithms()
        {
            List<AlgorithmInfo> hashAlgos = new List<AlgorithmInfo>();
            foreach (AlgorithmInfo info in this.Algorithms)
            {
                if (info.IsHashAlgorithm)
                    hashAlgos.Add(info);
            }

            // Walks backwards so that RemoveAt never shifts an index not yet visited. Example: for
            // IDs ending in 4, 9 and 3, the loop checks index 2, removes index 1, then checks
            // index 0.
            for (int i = hashAlgos.Count - 1; i >= 0; i--)
            {
                uint subId = hashAlgos[i].AlgID & 0xF;

                if (subId == 0x9 || subId == 0x5 || subId == 0x8)
                    hashAlgos.RemoveAt(i);
            }

            return hashAlgos;
        }

        /// <summary>
        /// Returns null when algID is absent or was filtered out by GetHashAlgorithms.
        /// </summary>
        public AlgorithmInfo GetHashAlgorithm(uint algID)
        {
            List<AlgorithmInfo> hashAlgorithms = this.GetHashAlgorithms();
            foreach (AlgorithmInfo info in hashAlgorithms)
                if (info.AlgID == algID)
                    return info;
            return null;
        }
        #endregion
    }
}
