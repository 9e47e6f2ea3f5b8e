/*
 * Appends an integrity trailer after fragment data, made of zero padding, a marker, the fragment
 * length and a hash. The padding is sized so the trailer ends exactly on a block boundary. An
 * 8-byte hash selects an 18-byte trailer with a long length; any other hash gets a 38-byte trailer
 * with an int length. The static helpers count how many blocks a fragment takes once the trailer
 * is included, and AddMarker hashes a byte array and writes its trailer to an output writer.
 */
using System.IO;

namespace TalreRix.RepositoryBLL.IO
{
    /// <summary>
    /// in 8192 bytes object we have
    /// 8154 --> fragment
    /// 00 --> padding if needed 
    /// 38 bytes --> integrity info
    /// </summary>
    public class HashMarkerWriter
    {
        public const int BlockSize = Constants.BlockSize;

        private static byte[] PadBuffer;

        public readonly BinaryWriter Writer;

        public HashMarkerWriter(BinaryWriter writer)
        {
            this.Writer = writer;
        }


        public void Write(byte[] hash, int fragmentLength)
        {
            if (hash.Length == 8)
            {
                WriteCrc64(hash, fragmentLength);
                return;
            }

            this.write(hash, fragmentLength, 38);
        }

        public void WriteCrc64(byte[] hash, long fragmentLength)
        {
            int bytesLeft = (int)(Writer.BaseStream.Position % BlockSize);
            bytesLeft = BlockSize - bytesLeft;

            int integrityDataLength = 18;

            // With 8192-byte blocks, at position 100 there are 8092 bytes left, so the padding is
            // 8074. At position 8180 only 12 bytes are left, so the padding becomes
            // 12-18+8192=8186 and the trailer fills the end of the next block. At an exact
            // boundary, a nearly full block of padding is still written.
            int padLength = bytesLeft - integrityDataLength;
            if (padLength < 0)
                padLength += BlockSize;

            WritePadZero(padLength);

            Writer.Write(Constants.IntegrityMarker);
            Writer.Write(fragmentLength);
            Writer.Write(hash, 0, hash.Length);
        }


        private void write(byte[] hash, int fragmentLength, int integrityDataLength)
        {
            int bytesLeft = (int)(Writer.BaseStream.Position % BlockSize);
            bytesLeft = BlockSize - bytesLeft;

            int padLength = bytesLeft - integrityDataLength;
            if (padLength < 0)
                padLength += BlockSize;

            WritePadZero(padLength);

            Writer.Write(Constants.IntegrityMarker);
            Writer.Write(fragmentLength);
            Writer.Write(hash, 0, hash.Length);
        }

        /// <summary>
        /// PadBuffer is one static zero buffer shared by all instances and never written to; every
        /// padding length computed above is below BlockSize, so it always fits.
        /// </summary>
        private void WritePadZero(int count)
        {
            if (PadBuffer == null)
                PadBuffer = new byte[BlockSize];

            Writer.Write(PadBuffer, 0, count);
        }


        public static int GetSizeInBlocks2(long precLength, bool considerMarker, bool isStreamRev)
        {
            if (considerMarker)
            {
                if (isStreamRev)
                    precLength += 18;
                else
                    precLength += 38;
            }

            // Shifting by 13 divides by 8192, and the remainder test rounds a partial block up.
            int blockSize = (int)(precLength >> 13);
            if (precLength % BlockSize > 0)
                blockSize++;

            return blockSize;
        }


        public static int GetSizeInBlocks(long precLength)
        {
            // Always reserves the 38-byte trailer; RevisionMetadataWriter.AddFragment uses this
            // count to advance its block IDs.
            precLength += 38;
            int blockSize = Constants.GetSizeInBlocks(precLength);

            if (precLength % BlockSize > 0)
                blockSize++;

            return blockSize;
        }


        public static int GetSizeInBlocks(long precLength, bool considerMarker)
        {
            if (considerMarker)
                precLength += 38;

            int blockSize = Constants.GetSizeInBlocks(precLength);

            if (precLength % BlockSize > 0)
                blockSize++;

            return blockSize;
        }


        public static long GetAlignedSize(long precLength)
        {
            // An exact multiple of the block size comes back unchanged, with no room for a
            // trailer, whereas GetAlignedSize2 always counts one.
            if (precLength % BlockSize == 0)
                return precLength;

            long blocks = GetSizeInBlocks(precLength);

            return blocks << 13;
        }


        public static long GetAlignedSize2(long precLength)
        {
            long blocks = GetSizeInBlocks(precLength);
            return blocks << 13;
        }

        public static void FlushAndAddMarker(MemoryStream memoryStream, BinaryWriter outputWriter)
        {
            // Padding is computed from outputWriter's position, so the trailer aligns to blocks of
            // the output stream rather than of the memory stream.
            byte[] bytes = memoryStream.ToArray();
            outputWriter.Write(bytes, 0, bytes.Length);

            AddMarker(bytes, outputWriter);
        }


        public static void AddMarker(byte[] bytes, BinaryWriter outputWriter)
        {
            HashCalculator iHashCalculator = new HashCalculator();
            // The length of this hash decides which trailer format Write picks.
            iHashCalculator.AddData(bytes, 0, bytes.Length);

            HashMarkerWriter hashMarkerWriter = new HashMarkerWriter(outputWriter);
            hashMarkerWriter.Write(iHashCalculator.GetHash(), bytes.Length);
        }
    }
}
