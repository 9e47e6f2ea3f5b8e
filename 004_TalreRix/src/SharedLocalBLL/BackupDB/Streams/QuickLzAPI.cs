using System;
using TalreRix.SharedLocalBLL.Compressing;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Buffer-to-buffer QuickLZ calls for the compressing stream links, over the native
    /// QuickLZ wrapper of QuickLZFactory. Compressed data is a sequence of frames; each frame
    /// starts with a header that gives the frame length and the length of the data it holds.
    /// </summary>
    public class QuickLzAPI
    {
        /// <summary>
        /// A frame header is 3 bytes (one-byte lengths) or 9 bytes (four-byte lengths); bit 2 of
        /// the first byte tells which.
        /// </summary>
        public const int SHORT_HEADER_SIZE = 3;
        public const int LONG_HEADER_SIZE = 9;

        private readonly BaseQuickLZ _QuickLZ;

        public QuickLzAPI()
        {
            // One instance serves one stream link, so the single-threaded buffers can be reused.
            _QuickLZ = QuickLZFactory.Create(false);
        }

        /// <summary>
        /// Compresses the first length bytes of source into one frame at the start of
        /// destination, which must hold length + 400 bytes. Returns the frame length.
        /// </summary>
        public int Compress(byte[] source, int length, byte[] destination)
        {
            byte[] compressed = _QuickLZ.Compress(source, length);
            Buffer.BlockCopy(compressed, 0, destination, 0, compressed.Length);
            return compressed.Length;
        }

        /// <summary>
        /// Decompresses the frame at the start of source into destination, which must hold
        /// GetDecompressedDataLength(source) bytes. Returns the decompressed length.
        /// </summary>
        public int Decompress(byte[] source, byte[] destination)
        {
            byte[] decompressed = _QuickLZ.Decompress(source);
            Buffer.BlockCopy(decompressed, 0, destination, 0, decompressed.Length);
            return decompressed.Length;
        }

        /// <summary>
        /// Length of the whole frame (header included) that starts at header[0].
        /// </summary>
        public int GetCompressedDataLength(byte[] header)
        {
            return ReadHeaderValue(header, 1);
        }

        /// <summary>
        /// Length of the data held by the frame that starts at header[0].
        /// </summary>
        public int GetDecompressedDataLength(byte[] header)
        {
            return ReadHeaderValue(header, 1 + GetValueSize(header));
        }

        public static int GetHeaderSize(byte[] header)
        {
            return GetValueSize(header) == 4 ? LONG_HEADER_SIZE : SHORT_HEADER_SIZE;
        }

        private static int GetValueSize(byte[] header)
        {
            return (header[0] & 2) == 2 ? 4 : 1;
        }

        /// <summary>
        /// Lengths are stored little-endian.
        /// </summary>
        private static int ReadHeaderValue(byte[] header, int offset)
        {
            int size = GetValueSize(header);
            int value = 0;
            for (int i = size - 1; i >= 0; i--)
            {
                value = (value << 8) | header[offset + i];
            }
            return value;
        }
    }
}
