/*
 * Carries one fragment's data buffer with its used length, optional original data and section
 * type. Constructors without an explicit id take the next value of the static IdSequence, so the
 * first such fragment gets 1.
 */
using System;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL
{
	public class FragmentData
	{
		public static Int32 IdSequence = 1;
		public byte[] Data;
		public int Length;
		public byte[] OriginalData;
		public int OriginalDataLength;
		public BackupSectionType BlockType;

		public FragmentData(byte[] data, int length, byte[] originalData, int originalDataLength, BackupSectionType blockType)
			:this(data, length, blockType)
		{
			this.OriginalData = originalData;
			this.OriginalDataLength = originalDataLength;
		}

		public FragmentData(byte[] data, int length, BackupSectionType blockType)
			: this(IdSequence++, data, length, blockType)
		{
		}

		public FragmentData(Int32 id, byte[] data, int length, BackupSectionType blockType)
		{
			this.Id = id;
			this.BlockType = blockType;
			Data = data;
			Length = length;
		}

		public void CopyFrom(FragmentData dataSet)
		{
			// The existing buffer is reused when it is large enough. Afterwards, only bytes up to
			// Length are meaningful.
			if (dataSet.Length > Data.Length)
			{
				Data = MemoryWorker.ExpandBuffer(null, dataSet.Length, false);
			}
			Buffer.BlockCopy(dataSet.Data, 0, Data, 0, dataSet.Length);
			this.Length = dataSet.Length;
			this.BlockType = dataSet.BlockType;
			// The Id and the OriginalData array reference are taken over from the source rather
			// than given fresh values.
			this.Id = dataSet.Id;
			this.OriginalData = dataSet.OriginalData;
			this.OriginalDataLength = dataSet.OriginalDataLength;
		}

		public Int32 Id { get; private set; }
	}
}
