// Stands in for the exception of the product's wrapper over the Windows CryptoAPI (advapi32),
// which Linux lacks: thrown by CryptoAPI.Failed with the code that CryptoAPI.GetLastError gave,
// e.g. 0x80090005 (NTE_BAD_DATA) when the final block decrypted with a wrong passphrase.
using System;

namespace TalreRix.RepositoryBLL.Crypting
{
    public class CryptoAPIException : Exception
    {
        /// <summary>
        /// Код ошибки Win32 / CryptoAPI
        /// </summary>
        public readonly uint ErrorCode;

        public CryptoAPIException(string function, uint errorCode)
            : base(String.Format("{0} failed: {1} (0x{2:X8})", function, CryptoAPI.GetErrorText(errorCode), errorCode))
        {
            ErrorCode = errorCode;
        }
    }
}
