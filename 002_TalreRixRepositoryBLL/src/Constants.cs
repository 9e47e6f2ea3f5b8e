namespace TalreRix.RepositoryBLL
{
	/// <summary>
	/// Layout of the storage file: data lies in blocks of 8192 bytes, each ending with an integrity
	/// marker (the marker bytes, the fragment length and its hash).
	/// </summary>
	public static class Constants
	{
		public const int BlockSize = 8192;

		public static readonly byte[] IntegrityMarker = new byte[] { 0x49, 0x4D };

		/// <summary>
		/// Whole blocks in the length; callers add one for a remainder.
		/// </summary>
		public static int GetSizeInBlocks(long length)
		{
			return (int)(length / BlockSize);
		}

		/// <summary>
		/// Blocks are numbered from 1.
		/// </summary>
		public static long GetOffsetOfBlock(int blockId)
		{
			return (long)(blockId - 1) * BlockSize;
		}

		public static long GetAbsoluteLength(int blockCount)
		{
			return (long)blockCount * BlockSize;
		}
	}
}
