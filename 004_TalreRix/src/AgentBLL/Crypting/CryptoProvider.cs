/*
 * Represents one CryptoAPI provider by name and type, and fills Algorithms on construction by
 * asking the provider for every algorithm it supports. GetCryptoAlgorithms and GetHashAlgorithms
 * filter that list. The single-ID lookups search only the filtered lists, so they miss an ID that
 * the provider reports but the filter drops. Construction uses a verify-only context, so no key
 * container is needed.
 */
using System;
using System.Collections.Generic;

namespace TalreRix.AgentBLL.Crypting {
	public class CryptoProvider {
		public readonly string Name;
		public readonly UInt32 Type;
		public readonly List<AlgorithmInfo> Algorithms;

		public CryptoProvider(string name, UInt32 type) {
			this.Name = name;
			this.Type = type;
			this.Algorithms = new List<AlgorithmInfo>();
			this.GetProvParams();
		}

		private void GetProvParams() {
			// One fixed 1000-byte buffer receives each PROV_ENUMALGS_EX record in turn.
			UInt32 dataLen = 1000;
			IntPtr hProv = IntPtr.Zero;
			try {
				if(!CryptoAPI.CryptAcquireContext(
					 ref hProv,
					 null,
					 this.Name,
					 this.Type,
					 CryptStyle.CRYPT_VERIFY_CONTEXT)) {
					CryptoAPI.Failed("CryptAcquireContext");
				}

				uint bufferLength = dataLen;
				byte[] buffer = new byte[dataLen];
				for(int flags = 0; ; flags++) {
					// The first call passes the PP_ENUMALGS flag to start at the first algorithm,
					// and later calls pass 0 to get the next one.
					uint dwFlags = (uint)(flags == 0 ? CryptStyle.PP_ENUMALGS : 0);
					if(!CryptoAPI.CryptGetProvParam(hProv, PP.ENUMALGS_EX, buffer, ref bufferLength, dwFlags)) {
						// NO_MORE_ITEMS ends the enumeration normally, and any other failure goes
						// to CryptoAPI.Failed.
						if(CryptoAPI.GetLastError() == Error.NO_MORE_ITEMS)
							break;
						else
							CryptoAPI.Failed("CryptGetProvParam");
					}

					CryptoAPI.PROV_ENUMALGS_EX algStruct = CryptoAPI.BytesToStruct_PROV_ENUMALGS_EX(buffer);
					AlgorithmInfo info = new AlgorithmInfo(algStruct.aiAlgid,
						algStruct.szName,
						algStruct.szLongName,
						(int) algStruct.dwDefaultLen,
						(int) algStruct.dwMinLen,
						(int) algStruct.dwMaxLen,
						(int) algStruct.dwProtocols);
					this.Algorithms.Add(info);
				}

			} finally {
				// This release runs even when acquiring the context failed, in which case hProv is
				// still zero.
				CryptoAPI.CryptReleaseContext(hProv, 0);
			}
		}

		public override string ToString() {
			return this.Name;
		}
		public List<AlgorithmInfo> GetCryptoAlgorithms() {
            List<AlgorithmInfo> retVal = new List<AlgorithmInfo>();
			foreach(AlgorithmInfo a in Algorithms) {
                // Keeps only symmetric block ciphers, so stream ciphers are dropped.
                if(a.IsCryptoSymetricAlgorithm && a.IsBlockAlgorithm) {
                    retVal.Add(a);
				}
			}
			return retVal;
		}

		public AlgorithmInfo GetCryptoAlgorithm(UInt32 algID) {
			var algs = this.GetCryptoAlgorithms();
			foreach(AlgorithmInfo a in algs) {
				if(a.AlgID == algID)
					return a;
			}
			return null;
		}
		public List<AlgorithmInfo> GetHashAlgorithms() {
            List<AlgorithmInfo> retVal = new List<AlgorithmInfo>();
			foreach(AlgorithmInfo a in Algorithms) {
                if(a.IsHashAlgorithm) {
                    retVal.Add(a);
				}
			}
			// убираем малонужные алгроритмы
			for(int i = retVal.Count - 1; i >= 0; i--) {
                // Drops hash algorithms whose low four ID bits are 9, 5 or 8. The loop runs
                // backwards so that RemoveAt does not shift entries that have not been checked
                // yet.
                uint algType = retVal[i].AlgID & 0xF;
                if(algType == 9 || algType == 5 || algType == 8) {
					retVal.RemoveAt(i);
				}
			}
			return retVal;
		}

		public AlgorithmInfo GetHashAlgorithm(UInt32 algID) {
			var algs = this.GetHashAlgorithms();
			foreach(AlgorithmInfo a in algs) {
				if(a.AlgID == algID)
					return a;
			}
			return null;
		}
	}
}
