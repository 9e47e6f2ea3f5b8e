/*
 * Wraps a native QuickLZ library behind BaseQuickLZ, with the factory choosing the 32-bit or
 * 64-bit DLL according to process pointer size. Both wrappers compress into a fixed 0x30000-byte
 * scratch buffer that is zeroed on every call, then copy out only as many bytes as the native call
 * reports. Decompression first asks the library for the decompressed size and sizes the
 * destination to match. The 64-bit wrapper can reuse one 65536-byte output array when it is
 * created for single-threaded use.
 */
using System;
using System.Runtime.InteropServices;

namespace TalreRix.SharedLocalBLL.Compressing
{
    /// <summary>
    /// QuickLZFactory
    /// </summary>
    public static class QuickLZFactory 
    {
        /// <summary>
        /// Method Create
        /// </summary>
        /// <param name="multiThreading"></param>
        /// <returns></returns>
        public static BaseQuickLZ Create(bool multiThreading)
        {
            // IntPtr.Size is 4 in a 32-bit process; in that case the multiThreading argument is
            // ignored.
            if (IntPtr.Size == 4)
                return new QuickLZ_32();
            else
                return new QuickLZ_64(multiThreading);
        }
    }

    public abstract class BaseQuickLZ 
    {
        /// <summary>
        /// Method Compress
        /// </summary>
        /// <param name="data"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public abstract byte[] Compress(byte[] data, int len);
        /// <summary>
        /// Method Decompress
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public abstract byte[] Decompress(byte[] data);
    }

    /// <summary>
    /// QuickLZ_32
    /// </summary>
    public class QuickLZ_32:BaseQuickLZ 
    {
        private const string S_DLL_NAME = "TalreRix.QuickLZ.dll";

        [DllImport(S_DLL_NAME)]
        private static extern void decompress(byte[] source, byte[] destination);

        [DllImport(S_DLL_NAME)]
        private static extern IntPtr size_decompressed(byte[] source);

        [DllImport(S_DLL_NAME)]
        private static extern IntPtr compress(byte[] source, byte[] destination, uint size);

        /// <summary>
        /// Scratch output reused by every Compress call on this instance.
        /// </summary>
        private byte[] buffer;

        public QuickLZ_32()
        {
            buffer = new byte[0x30000];
        }

        public override  byte[] Compress(byte[] data, int len)
        {
            // Clears all 196608 bytes of the scratch buffer before each compression.
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = 0;
          
            IntPtr size = compress(data, buffer, (uint)len);

            // The returned array is exactly as long as the native size result, not the scratch
            // buffer's length.
            byte[] dest = new byte[size.ToInt32()];

            Buffer.BlockCopy(buffer, 0, dest, 0, size.ToInt32());
            return dest;
        }

        public override  byte[] Decompress(byte[] data)
        {
            IntPtr retsize = size_decompressed(data);
            byte[] dest = new byte[retsize.ToInt32()];
            decompress(data, dest);
            return dest;
        }
    }

    /// <summary>
    /// QuickLZ_64
    /// </summary>
    public class QuickLZ_64 : BaseQuickLZ
    {
        private const string S_DLL_NAME = "TalreRix.QuickLZ_x64.dll";

        [DllImport(S_DLL_NAME)]
        private static extern void decompress(byte[] source, byte[] destination);

        [DllImport(S_DLL_NAME)]
        private static extern IntPtr size_decompressed(byte[] source);

        [DllImport(S_DLL_NAME)]
        private static extern IntPtr compress(byte[] source, byte[] destination, uint size);

        private byte[] buffer;

        /// <summary>
        /// Allocated only when multiThreading is false; otherwise it stays null and every
        /// decompression allocates a new array.
        /// </summary>
        private byte[] SingleThreadBuffer;


        public QuickLZ_64(bool multiThreading)
        {
            buffer = new byte[0x30000];
            if (multiThreading == false)
                SingleThreadBuffer = new byte[65536];
        }

        public override byte[] Compress(byte[] data, int len)
        {
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = 0;

            IntPtr size = compress(data, buffer, (uint)len);

            byte[] dest = new byte[size.ToInt32()];

            Buffer.BlockCopy(buffer, 0, dest, 0, size.ToInt32());
            return dest;
        }

        public override  byte[] Decompress(byte[] data)
        {
            int size = ((IntPtr)size_decompressed(data)).ToInt32();


            byte[] dest;

            // Reused only when the decompressed size is exactly 65536, so such results share one
            // array whose contents are replaced by the next matching call.
            if (SingleThreadBuffer != null && SingleThreadBuffer.Length == size)
                dest = SingleThreadBuffer;
            else
                dest = new byte[size];
            decompress(data, dest);
            return dest;
        }
    }
}
