/*
 * Revisions built from seeded random fragments are written through RepoWritingStream in the order
 * the backup path uses, then read back through DbViewer and RepoReadingStream2. Other tests check
 * that a second passphrase is refused, that IntegrityChecker finds a changed byte, and how
 * FragmentMapCreator, HashSetKeeper and HashCalculator behave on their own. Equal seeds give equal
 * bytes, so a repeated seed is a duplicate page with a matching hash, and each expected list is
 * rebuilt by calling Fragment again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// The backup file format: a revision is written as BackupDataWriter does it (hash row per
	/// fragment, duplicates of the previous revision only referenced) and read back by revision.
	/// </summary>
	public class RepositoryFormatTests : IDisposable
	{
		/// <summary>
		/// Every fragment has this length, and EndProcess is given the total as this size times the
		/// fragment count.
		/// </summary>
		private const int FragmentSize = 8154;
		private readonly string _Folder;

		public RepositoryFormatTests()
		{
			_Folder = Path.Combine(Path.GetTempPath(), "trx-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_Folder);
		}

		public void Dispose()
		{
			Directory.Delete(_Folder, true);
		}

		/// <summary>
		/// A seeded Random yields the same sequence each time in a run, so equal seeds give equal
		/// fragments.
		/// </summary>
		private static byte[] Fragment(int seed)
		{
			var data = new byte[FragmentSize];
			new Random(seed).NextBytes(data);
			return data;
		}

		/// <summary>
		/// Only the passphrase varies; its hash goes into the file's info, and a later write with
		/// another passphrase is refused.
		/// </summary>
		private static StorageInfo NewStorageInfo(string passPhrase)
		{
			return new StorageInfo
			{
				Instance = "SQL01",
				Database = "Sales",
				ComputerName = "host",
				PassPhraseHash = StorageInfo.GetHashOfPassphrase(passPhrase),
				ChainNodes = ChainNode.Save,
				CryptoOption = CryptoOptions.GetAES_128()
			};
		}

		/// <summary>
		/// Writes one full revision: a metadata fragment, then the data fragments.
		/// </summary>
		private void WriteRevision(string file, StorageInfo info, Guid revisionId, IList<byte[]> data, IErrorManager errorManager)
		{
			// The checksum covers the metadata fragment and every data fragment, including those
			// only referenced.
			var checkSum = CheckSumCalculatorFactory.GetCalculator();
			var hashCalculator = new HashCalculator();
			// as BackupSqlExecuter: a full backup into an existing file stores only what changed
			RevStorageType storageType = File.Exists(file) ? RevStorageType.ChangedFragments : RevStorageType.AllFragments;
			using (var stream = new RepoWritingStream(file, "vd", RevBackupType.Full, errorManager))
			{
				stream.TransmitInfo(info, new RevHeader { RevBackupType = RevBackupType.Full, RevStorageType = storageType, RevisionId = revisionId });
				stream.StartProccess(revisionId);

				byte[] header = Fragment(100);
				// The metadata row gets id -1, so it is never matched against an earlier revision,
				// and its fragment is always written.
				stream.GetCacher(BackupSectionType.Metadata).AddRow(-1, hashCalculator.ComputeHash(header, 0, header.Length));
				stream.WriteFragment(new FragmentData(header, header.Length, BackupSectionType.Metadata));
				checkSum.AddData(header, 0, header.Length);

				// The data section's index as the agent's writers compute it, so the hash lookup
				// uses the same section as a real backup.
				int index = BaseRepoWriterIndex(BackupSectionType.Data);
				foreach (byte[] fragment in data)
				{
					checkSum.AddData(fragment, 0, fragment.Length);
					byte[] hash = hashCalculator.ComputeHash(fragment, 0, fragment.Length);
					// With no hash list the id is -1. A positive id names a fragment already in
					// the file, so only its row is added and the data is not written again.
					int fragmentId = stream.HashListKeeper == null ? -1 : stream.HashListKeeper.GetFragmentID2(index, hash);
					stream.GetCacher(BackupSectionType.Data).AddRow(fragmentId, hash);
					if (fragmentId <= 0)
						stream.WriteFragment(new FragmentData(fragment, fragment.Length, BackupSectionType.Data));
				}
				// The metadata fragment counts too: four data fragments give five times
				// FragmentSize.
				stream.EndProcess((data.Count + 1) * FragmentSize, checkSum.GetResult());
			}
		}

		private static int BaseRepoWriterIndex(BackupSectionType section)
		{
			return TalreRix.AgentBLL.RepoWriters.BaseRepoWriter.GetIndexByType(section);
		}

		/// <summary>
		/// Reads until the reader returns null or an empty fragment and copies just Length bytes of
		/// each into an array of its own, so entries compare byte for byte with Fragment's output.
		/// </summary>
		private static List<byte[]> ReadRevision(string file, int revisionId, IErrorManager errorManager)
		{
			var result = new List<byte[]>();
			using (var reader = new RepoReadingStream2(errorManager, file, revisionId, true))
			{
				while (true)
				{
					FragmentData fragment = reader.ReadFragment();
					if (fragment == null || fragment.Length == 0)
						break;
					var copy = new byte[fragment.Length];
					Buffer.BlockCopy(fragment.Data, 0, copy, 0, fragment.Length);
					result.Add(copy);
				}
			}
			return result;
		}

		[Fact]
		public void RevisionsWrittenByTheBackupPathReadBackEqual()
		{
			string file = Path.Combine(_Folder, "Sales.talrerix");
			var errorManager = new ErrorManager();
			var first = new List<byte[]> { Fragment(1), Fragment(2), Fragment(3), Fragment(4) };
			// the second backup changes one page, drops one and adds one
			var second = new List<byte[]> { Fragment(1), Fragment(5), Fragment(3), Fragment(6), Fragment(7) };

			// The first write finds no file and stores all fragments; the second finds it and
			// stores changed fragments.
			WriteRevision(file, NewStorageInfo("secret"), Guid.NewGuid(), first, errorManager);
			WriteRevision(file, NewStorageInfo("secret"), Guid.NewGuid(), second, errorManager);
			Assert.False(errorManager.HasErrors);

			List<Revision> revisions;
			using (var viewer = new DbViewer(file, errorManager))
				revisions = viewer.GetRevisions();
			Assert.Equal(2, revisions.Count);

			var expectedFirst = new List<byte[]> { Fragment(100) };
			expectedFirst.AddRange(first);
			var expectedSecond = new List<byte[]> { Fragment(100) };
			expectedSecond.AddRange(second);
			// Each revision reads back whole, metadata first, although the second one was written
			// as changed fragments.
			Assert.Equal(expectedFirst, ReadRevision(file, revisions[0].ID, errorManager));
			Assert.Equal(expectedSecond, ReadRevision(file, revisions[1].ID, errorManager));

			// a revision that ends before its start is refused and leaves the list as it was, so the next backup goes in
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
			{
				// The revision list is opened directly on the file to start a revision and end it
				// one byte before its start offset.
				IRevListWriter list = StorageFormatFactoryCreator.CreateFactory(errorManager).CreateRevListWriter(new BinaryReader(stream), new BinaryWriter(stream), AutoGrowthSettings.Get1MbInstance());
				list.Initialize(Constants.BlockSize);
				long start = list.StartRevision(Guid.NewGuid());
				Assert.ThrowsAny<Exception>(() => list.EndRevision(start - 1));
			}
			WriteRevision(file, NewStorageInfo("secret"), Guid.NewGuid(), first, errorManager);

			// The ids run 1, 2, 3, so the refused revision took none.
			using (var viewer = new DbViewer(file, errorManager))
				Assert.Equal(new[] { 1, 2, 3 }, viewer.GetRevisions().Select(r => r.ID));
		}

		[Fact]
		public void ABackupWithAnotherPassphraseIsRefusedAndTheFileStaysReadable()
		{
			string file = Path.Combine(_Folder, "Sales.talrerix");
			var errorManager = new ErrorManager();
			var first = new List<byte[]> { Fragment(1), Fragment(2) };
			WriteRevision(file, NewStorageInfo("secret"), Guid.NewGuid(), first, errorManager);

			// The file keeps the first passphrase's hash, so writing with another one throws
			// KnownException.
			Assert.Throws<KnownException>(() => WriteRevision(file, NewStorageInfo("other"), Guid.NewGuid(), first, errorManager));

			var expected = new List<byte[]> { Fragment(100) };
			expected.AddRange(first);
			Assert.Equal(expected, ReadRevision(file, 1, errorManager));
		}

		[Fact]
		public void ADamagedFragmentIsFoundByTheIntegrityCheck()
		{
			string file = Path.Combine(_Folder, "Sales.talrerix");
			var errorManager = new ErrorManager();
			WriteRevision(file, NewStorageInfo("secret"), Guid.NewGuid(), new List<byte[]> { Fragment(1), Fragment(2), Fragment(3) }, errorManager);
			using (var checker = new IntegrityChecker(file, errorManager))
				Assert.True(checker.CheckRevision(1));

			// one byte inside the second data fragment changes on disk
			byte[] content = File.ReadAllBytes(file);
			byte[] fragment = Fragment(2);
			// The search relies on the fragment's bytes lying in the file as written; at must be
			// past the file's start.
			int at = IndexOf(content, fragment);
			Assert.True(at > 0);
			// Offset 100 lies inside the fragment, so only that fragment is damaged.
			content[at + 100] ^= 0xFF;
			File.WriteAllBytes(file, content);

			using (var checker = new IntegrityChecker(file, errorManager))
			{
				Assert.False(checker.CheckRevision(1));
				// One damaged fragment out of four: the metadata fragment and three data
				// fragments.
				Assert.Equal(1, checker.ErrorCountFragments);
				Assert.Equal(4, checker.TotalCountFragments);
			}
		}

		[Fact]
		public void AnOlderRevisionsMapLeavesOutLaterChainsAndDuplicatesAreFoundInTheirOwnSection()
		{
			// the replay for revision 1 stops at revision 2's chain without applying it
			var mapCreator = new FragmentMapCreator();
			// Revision 1 inserts two fragments into section 2 and revision 2 inserts one more;
			// asked for revision 1, MapSizes[1] is 2, without revision 2's fragment.
			mapCreator.GetFragmentIds(new List<Chain>
			{
				new Chain { SectionID = 2, RevisionID = 1, Operation = DeltaOperation.Insert, OFID = 1, SFID = 1, Length = 2 },
				new Chain { SectionID = 2, RevisionID = 2, Operation = DeltaOperation.Insert, OFID = 3, SFID = 3, Length = 1 }
			}, 1);
			Assert.Equal(2, mapCreator.MapSizes[1]);

			// the same page in two sections is found in the section asked for, also in section 0
			byte[] hash = new HashCalculator().ComputeHash(Fragment(1));
			// One hash goes under several sections and ids, and SortHashes runs before the
			// lookups. Section 0 gives its id 1, and section 2, which holds ids 5 and 6, gives 5.
			var keeper = new HashSetKeeper();
			keeper.AddHash(0, 1, hash);
			keeper.AddHash(1, 1, hash);
			keeper.AddHash(1, 2, hash);
			keeper.AddHash(2, 5, hash);
			keeper.AddHash(2, 6, hash);
			keeper.SortHashes();
			Assert.Equal(1, keeper.GetFragmentID2(0, hash));
			Assert.Equal(5, keeper.GetFragmentID2(2, hash));

			// a block's hash taken out of a total leaves the hash of the others
			byte[] other = new HashCalculator().ComputeHash(Fragment(2));
			var total = new HashCalculator();
			// XOR of the two hashes, with the second then taken out again, gives back the first.
			total.SetHash(total.XORHashes((byte[])hash.Clone(), other));
			total.SubtractHash(other);
			Assert.Equal(hash, total.GetHash());
		}

		/// <summary>
		/// Compares only the first 32 bytes of part at each offset and returns the first offset
		/// that matches, or -1.
		/// </summary>
		private static int IndexOf(byte[] content, byte[] part)
		{
			for (int i = 0; i + part.Length <= content.Length; i++)
			{
				int k = 0;
				while (k < 32 && content[i + k] == part[k])
					k++;
				if (k == 32)
					return i;
			}
			return -1;
		}
	}
}
