/*
 * Decides how far to extend a stream before a write past its end. Sizes below InitialSize jump to
 * it, larger sizes grow by a fixed byte count or a percentage, and every new size is rounded up to
 * a multiple of the block size. AdjustFileSize repeats this step until the stream covers the
 * pending write.
 */
using System;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using System.IO;

namespace TalreRix.RepositoryBLL.IO
{
  public class AutoGrowthSettings
  {
    public static AutoGrowthSettings Get1MbInstance()
    {
      return new AutoGrowthSettings(8192, 1 << 20, AutoGrowthType.ByBytes, 1 << 20);
    }

    public static AutoGrowthSettings GetBlockInstance()
    {
      return new AutoGrowthSettings(8192, 8192, AutoGrowthType.ByBytes, 8192);
    }

    public readonly long InitialSize;
    public readonly AutoGrowthType Type;
    public readonly long IncrementValue;
    private readonly long BlockSize;

    public AutoGrowthSettings(long blockSize, long initialSize, AutoGrowthType growthType, long incrementValue)
    {
      BlockSize=blockSize;
      InitialSize = initialSize;
      Type = growthType;
      IncrementValue = incrementValue;
    }

    private long GetNewSize(long currentSize)
    {
      // Any file below the initial size jumps straight to it.
      if (currentSize < InitialSize)
        return InitialSize;

      switch (Type)
      {
        case AutoGrowthType.ByPercents:
          // Integer maths: 100000 bytes at 10 percent gives 110000.
          return currentSize * (100 + IncrementValue) / 100;
        case AutoGrowthType.ByBytes:
          return currentSize + IncrementValue;
        default:
          throw new NotSupportedException(((int)Type).ToString());
      }
    }

    public void AdjustFileSize(Stream stream, long additionalSize)
    {
      long positionWithAdditional = stream.Position + additionalSize;
      // Growth happens only when position plus the write reaches or passes the length. With
      // Get1MbInstance, a 100-byte write at length 0 grows it to 1048576, and a 1000-byte write at
      // position 1048000 grows it to 2097152.
      if (positionWithAdditional < stream.Length)
        return;

      long length = stream.Length;
      do
      {
        long newLength = AlignToBlockSize(GetNewSize(length));
        // A step that no longer changes the size ends the method without calling SetLength.
        if (length == newLength)
          return;

        length = newLength;

      } while (length < positionWithAdditional);

      stream.SetLength(length);
    }

    private long AlignToBlockSize(long value)
    {
      return AlignToBlockSize(value, BlockSize);
    }

    public static long AlignToBlockSize(long value, long blockSize)
    {
      if (blockSize == 0)
        return value;
      // Rounds up: 10000 with block 8192 becomes 16384.
      long reminder = value % blockSize;
      if (reminder > 0)
        value += blockSize - reminder;
      return value;
    }
  }
}
