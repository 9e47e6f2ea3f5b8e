/*
 * Static helpers for comparing, printing and checking byte arrays.
 */
using System;
using System.Text;

namespace TalreRix.RepositoryBLL.Utils
{
    public static class ByteArray
    {
        /// <summary>
        /// Orders arrays as follows: the same reference or two nulls are equal, null comes first, a
        /// shorter array comes first, and arrays of equal length compare byte by byte. So {1,2}
        /// sorts before {1,3} and also before {0,0,0}.
        /// </summary>
        public static int CompareBytes(byte[] bytes1, byte[] bytes2)
        {
            if (bytes1 == bytes2)
                return 0;
            if (bytes1 == null)
                return -1;
            if (bytes2 == null)
                return 1;
            var sizeResult = bytes1.Length.CompareTo(bytes2.Length);
            if (sizeResult != 0)
                return sizeResult;
            return CompareBytes(bytes1, bytes2, bytes1.Length);
        }

        public static int CompareBytes(byte[] bytes1, byte[] bytes2, int count)
        {
            return CompareBytes(bytes1, 0, bytes2, 0, count);
        }

        /// <summary>
        /// Returns the sign of the first differing byte pair, or 0 if none differ. Both arrays must
        /// hold count bytes past their offsets.
        /// </summary>
        public static int CompareBytes(byte[] bytes1, int offset1, byte[] bytes2, int offset2, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var result = bytes1[i + offset1].CompareTo(bytes2[i + offset2]);
                if (result != 0)
                    return result;
            }
            return 0;
        }

        public static string BytesToString(this byte[] bytes)
        {
            if (bytes == null)
                return "NULL";
            return BytesToString(bytes, bytes.Length);
        }

        /// <summary>
        /// Writes 0x followed by two upper-case hex digits per byte, using only the first count
        /// bytes. {10, 255} becomes 0x0AFF.
        /// </summary>
        public static string BytesToString(byte[] bytes, int count)
        {
            if (bytes == null)
                return "NULL";
            var sb = new StringBuilder(count*2 + 2);
            sb.Append("0x");
            if (bytes != null) 
                for (int i = 0; i < count; i++)
                    sb.Append(bytes[i].ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Null, empty and all-zero arrays all count as empty.
        /// </summary>
        public static bool IsEmpty(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) 
                return true;
            bool result = true;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != 0)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
    }
}
