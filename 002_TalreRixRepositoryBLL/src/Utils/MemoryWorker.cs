using System;

namespace TalreRix.RepositoryBLL.Utils
{
	/// <summary>
	/// Class useful to manipulate with memory
	/// </summary>
	public static class MemoryWorker
	{
		/// <summary>
		/// Provides a method to expand of a buffered array of bytes
		/// </summary>
		/// <param name="buffer">If the buffer is null or
		/// has a size less than the specified value will be creating new buffer</param>
		/// <param name="minSize">Minimum buffer size</param>
		/// <param name="copyContent">If he's going to copy the content</param>
		/// <returns>A new array or the value of the buffer</returns>
		public static byte[] ExpandBuffer(byte[] buffer, int minSize, bool copyContent)
		{
			if (buffer != null && buffer.Length >= minSize)
			{
				return buffer;
			}
			// Rounds up to the next 64 KB step above minSize, e.g. 70000 becomes 131072 and 65536
			// also becomes 131072.
			int newSize = (minSize / (64 * 1024) + 1) * (64 * 1024);
			byte[] newBuffer = new byte[newSize];
			if (copyContent && buffer != null)
			{
				// The old content fills the start of the new buffer; the rest stays zero.
				Buffer.BlockCopy(buffer, 0, newBuffer, 0, buffer.Length);
			}
			return newBuffer;
		}


        /// <summary>
        /// Provides a method to dispose and set null referenceness
        /// </summary>
        /// <typeparam name="T">Reference type</typeparam>
        /// <param name="val">Value</param>
        public static void Dispose<T>(ref T val) where T: IDisposable
        {
            if (val != null)
            {
                val.Dispose();
                // Clears the caller's reference so a repeated call does nothing.
                val = default(T);
            }
        }
	}
}
