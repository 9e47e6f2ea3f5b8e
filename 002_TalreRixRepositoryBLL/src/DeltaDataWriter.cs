/*
 * Writes pairs of byte blocks for one revision into two growing data files, and for each pair adds
 * a summary line to a third file. Each summary line holds the hash, starting offset and length of
 * both blocks. The constructor builds the three file names from the folder and revision GUID and
 * deletes any existing copies, so each writer starts from empty files.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL
{
	public class DeltaDataWriter
	{
		protected readonly HashCalculator _HashCalculator;
		private string Data1Filename;
		private string Data2Filename;
		private string SummaryFilename;

		#region Constructors (1)

		public DeltaDataWriter(string folder, Guid revisionId)
		{
			this._HashCalculator = new HashCalculator();

			Data1Filename = Path.Combine(folder, string.Format("{0}-reverseData.log", revisionId));
			Data2Filename = Path.Combine(folder, string.Format("{0}-originalData.log", revisionId));
			SummaryFilename = Path.Combine(folder, string.Format("{0}-summary.log", revisionId));

			if (File.Exists(Data1Filename))
			{
				File.Delete(Data1Filename);
			}
			if (File.Exists(Data2Filename))
			{
				File.Delete(Data2Filename);
			}
			if (File.Exists(SummaryFilename))
			{
				File.Delete(SummaryFilename);
			}
		}

		#endregion Constructors

		#region Methods (2)

		// Public Methods (1) 

		public void WriteData(byte[] data1, Int32 len1, byte[] data2, Int32 len2)
		{
			byte[] hash1 = this._HashCalculator.ComputeHash(data1, 0, len1);
			byte[] hash2 = this._HashCalculator.ComputeHash(data2, 0, len2);

			// Sizes are read before appending, so each offset is where the block will start. For
			// example, after a first call with len1 = 100, the second call records offset1 =
			// 000000100, because D9 pads to nine digits.
			long offset1 = this.GetFileSize(this.Data1Filename);
			long offset2 = this.GetFileSize(this.Data2Filename);
			string summaryLine = String.Format("hash1={0}, offset1={1:D9}, len={2:D9}, hash2={3}, offset2={4:D9}, len2={5:D9}\r\n",
				ByteArray.BytesToString(hash1), offset1, len1, ByteArray.BytesToString(hash2), offset2, len2);
			File.AppendAllText(SummaryFilename, summaryLine);

			using (BinaryWriter w = StreamCreator.GetAppendingWriter(this.Data1Filename))
			{
				// The writer moves to the end explicitly, so each block lands after the previous
				// one whatever position the writer opens at.
				w.BaseStream.Position = w.BaseStream.Length;
				w.Write(data1, 0, len1);
			}

			using (BinaryWriter w = StreamCreator.GetAppendingWriter(this.Data2Filename))
			{
				w.BaseStream.Position = w.BaseStream.Length;
				w.Write(data2, 0, len2);
			}
		}

		// Private Methods (1) 

		private long GetFileSize(string filename)
		{
			// A missing file counts as size 0, which gives offset 0 for the first block.
			if (File.Exists(filename))
			{
				FileInfo fi = new FileInfo(filename);
				return fi.Length;
			}
			return 0;
		}

		#endregion Methods
	}
}
