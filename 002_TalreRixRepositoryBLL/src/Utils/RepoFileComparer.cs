/*
 * Compares one revision from each of two repository files and throws an Exception describing the
 * first difference found. For each file it opens a read stream, finds the revision by ID through
 * DbViewer, and reads that revision's header. It then places a fragment reader on the header's
 * fragment table. Public flags choose which checks run: Guids, backup timestamps and the header
 * comparison. Fragment contents, read through FileStorageReader, are compared on request.
 * CompareRevHeaders is a separate check that returns the name of the first header field that
 * differs.
 */
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using System;
using System.IO;

namespace TalreRix.RepositoryBLL.Utils
{
	public class RepoFileComparer
	{
		/// <summary>
		/// By default Guids are compared, while timestamps and the header comparison are skipped.
		/// </summary>
		public bool IgnoreTimeStamps = true;
		public bool IgnoreGuids;
		public bool IgnoreRevHeaders = true;

		#region CompareRevisions(...)
		/// <summary>
		/// Throws on the first mismatch, so later checks do not run once one fails; streams and
		/// fragment readers are released in finally either way.
		/// </summary>
		public void CompareRevisions(string file1, int revisionId1, string file2, int revisionId2,
			bool MayComprareFragments, IErrorManager errorManager)
		{
			var factory = StorageFormatFactoryCreator.CreateFactory(errorManager);
			var paths = new[] { file1, file2 };
			var ids = new[] { revisionId1, revisionId2 };
			var sreams = new FileStream[paths.Length];
			var readers = new BinaryReader[paths.Length];
			var viewers = new DbViewer[paths.Length];
			var revisions = new Revision[paths.Length];
			var fReaders = new IFragmentsReader[paths.Length];
			var sReaders = new FileStorageReader[paths.Length];
			var revHeaders = new RevHeader[paths.Length];
			try
			{
				// Index 0 holds everything for file1 and index 1 everything for file2; every later
				// step compares the two by index.
				for (var i = 0; i < paths.Length; i++)
				{
					sreams[i] = StreamCreator.GetReadStream(paths[i]);
					readers[i] = new BinaryReader(sreams[i]);
					viewers[i] = new DbViewer(readers[i], errorManager);
					revisions[i] = viewers[i].GetRevision(ids[i]);

					var srtream = new BinaryReader(StreamCreator.GetReadStream(paths[i]));
					fReaders[i] = factory.CreateFragmentReader(srtream);
					revHeaders[i] = viewers[i].GetRevisionInfo(revisions[i].GUID);
					// The header's FragmentTableBounds confine the fragment reader to this
					// revision's fragment table.
					fReaders[i].Initialize(revHeaders[i].FragmentTableBounds);
					// The storage reader works through readers[i], the same reader the viewer
					// uses; fragment bytes are read from it later by block ID.
					sReaders[i] = new FileStorageReader(readers[i], false);

				}
				// Guids are compared as text, as Assert_AreEquals does for every value.
				if (!IgnoreGuids)
					Assert_AreEquals(revisions[0].GUID, revisions[1].GUID);
				if (!IgnoreTimeStamps)
				{
					Assert_AreEquals(
						revHeaders[0].StartBackupTime,
						revHeaders[1].StartBackupTime);
					Assert_AreEquals(
						revHeaders[0].EndBackupTime,
						revHeaders[1].EndBackupTime);
				}
				// RevHeader.Compare returns a message; any non-empty message becomes the exception
				// text.
				if (!IgnoreRevHeaders)
				{
					string msg = RevHeader.Compare(revHeaders[0], revHeaders[1]);
					if (!string.IsNullOrEmpty(msg))
					{
						throw new Exception(msg);
					}
				}
				if (MayComprareFragments)
				{
					CompareData(sReaders, fReaders);
				}
			}
			finally
			{
				// Entries still null because a step of the opening loop failed are skipped.
				for (var i = 0; i < paths.Length; i++)
				{
					if (sreams[i] != null)
						sreams[i].Close();
					if (fReaders[i] != null)
						fReaders[i].Dispose();
				}
			}
		}
		/// <summary>
		/// Walks both fragment tables in step, reading each fragment into a 128 KB buffer per side,
		/// and stops when both run out. Different byte counts throw with the fragment number;
		/// "&gt;" marks a side that returned data and "=" a side that had ended. E.g. if only file1
		/// has a third fragment, the message reads "Storage1 have &gt;3 fragments, Storage2 have =3
		/// fragments."; two sides with data of different lengths both show "&gt;".
		/// </summary>
		void CompareData(FileStorageReader[] storageReaders, IFragmentsReader[] fragmentReaders)
		{
			byte[][] buffers = new byte[][] { new byte[128 * 1024], new byte[128 * 1024] };
			int fragmentNumber = 1;
			while (true)
			{
				var r1 = ReadFragment(fragmentReaders[0], storageReaders[0], buffers[0]);
				var r2 = ReadFragment(fragmentReaders[1], storageReaders[1], buffers[1]);
				if (r1 != r2)
				{
					throw new Exception(string.Format(
						"Storage1 have {0}{2} fragments, Storage2 have {1}{2} fragments.",
						r1 > 0 ? ">" : "=",
						r2 > 0 ? ">" : "=",
						fragmentNumber));
				}
				// Zero from both sides means both fragment tables are exhausted.
				if (r1 <= 0)
				{
					break;
				}
				// A non-zero result from ByteArray.CompareBytes over the first r1 bytes counts as
				// a content difference.
				var shift = ByteArray.CompareBytes(buffers[0], buffers[1], r1);
				if (shift != 0)
				{
					throw new Exception(string.Format("Fragments {0} has different contents.[msg]",
						fragmentNumber));
				}
				fragmentNumber++;
			}
		}

		/// <summary>
		/// Returns 0 when the fragment table has no more rows; otherwise it points the storage
		/// reader at the fragment's block and length and returns whatever Read gives back for
		/// PrecLength bytes.
		/// </summary>
		int ReadFragment(IFragmentsReader fragmentReader, FileStorageReader storageReader, byte[] buffer)
		{
			if (!fragmentReader.Read()) return 0;

			storageReader.SetFragment(fragmentReader.BlockID, fragmentReader.PrecLength);

			return storageReader.Read(buffer, 0, fragmentReader.PrecLength);
		}

		/// <summary>
		/// Values are compared by their ToString text, and the message drops the first 10
		/// characters of each text; e.g. for a Guid the text starts partway into its second group.
		/// </summary>
		private void Assert_AreEquals(object obj1, object obj2)
		{
			var s1 = obj1.ToString();
			var s2 = obj2.ToString();
			if (s1 != s2)
			{
				throw new Exception(string.Format("{0}-{1}", s1.Substring(10), s2.Substring(10)));
			}
		}
		#endregion

		/// <summary>
		/// Checks backup size, the original backup checksum, and the chain and fragment table
		/// lengths in that order. It returns the name of the first that differs, or an empty string
		/// when all match. For the tables only the lengths are compared, not the positions.
		/// </summary>
		public string CompareRevHeaders(RevHeader header1, RevHeader header2)
		{
			if (header1.BackupSize != header2.BackupSize)
				return "backup size";
			if (ByteArray.CompareBytes(header1.OriginalBackupCheckSum, header2.OriginalBackupCheckSum) != 0)
				return "original SQL Server backup checksum";
			if (header1.ChainTableBounds.Length != header2.ChainTableBounds.Length)
				return "chain table length";
			if (header1.FragmentTableBounds.Length != header2.FragmentTableBounds.Length)
				return "fragment table length";
			return String.Empty;
		}
	}
}
