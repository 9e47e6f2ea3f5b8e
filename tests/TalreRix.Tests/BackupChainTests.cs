/*
 * Round-trips six 64 KiB blocks through the backup writer and the reader under several writer
 * chains and checks that the same bytes come back. Each test gets its own temporary folder: the
 * constructor makes it and Dispose deletes it with its contents. Write drives the writer in a
 * fixed order: TransmitInfo, StartProcess, ProcessData per block, EndProcess, then dispose. Read
 * pulls from the reader until ProcessData returns zero, and Concat builds the expected byte
 * stream. UploadForm re-emits a saved file's first revision through FragmentedRevStream,
 * optionally encrypting it on the way, so that form is read back as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.Uploading.Azure;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// A full backup through the agent's backup writer (compress, encrypt, save) and back through
	/// the reader the restore uses.
	/// </summary>
	public class BackupChainTests : IDisposable
	{
		private readonly string _Folder;

		public BackupChainTests()
		{
			// A fresh GUID in "N" form (no hyphens) gives each test instance its own folder,
			// because xUnit builds a new class instance for every test.
			_Folder = Path.Combine(Path.GetTempPath(), "trx-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_Folder);
		}

		public void Dispose()
		{
			// The recursive delete also removes the upload files that UploadForm puts next to the
			// backups.
			Directory.Delete(_Folder, true);
		}

		/// <summary>
		/// What SQL Server sends: a metadata block, then data pages (half of them compressible).
		/// </summary>
		private static List<byte[]> Backup()
		{
			// A fixed seed makes the random blocks identical on every run, so a failure repeats.
			var random = new Random(7);
			var blocks = new List<byte[]>();
			for (int i = 0; i < 6; i++)
			{
				var block = new byte[65536];
				// Even-index blocks (0, 2, 4) are random and barely compress. Odd ones hold runs
				// of 100 equal bytes (k / 100: bytes 0..99 are 0, 100..199 are 1, wrapping past
				// 255 through the byte cast), which compress well.
				if (i % 2 == 0)
					random.NextBytes(block);
				else
					for (int k = 0; k < block.Length; k++)
						block[k] = (byte)(k / 100);
				blocks.Add(block);
			}
			return blocks;
		}

		/// <summary>
		/// The chainNodes argument picks the writer's stages (Save alone, Compress | Save, or All).
		/// The same passphrase goes to the writer and, hashed, into the StorageInfo.
		/// </summary>
		private static void Write(string file, string passPhrase, ChainNode chainNodes, List<byte[]> blocks)
		{
			var errorManager = new ErrorManager();
			var writer = BackupDataWriterFactory.GetWriter(file, errorManager, passPhrase, chainNodes, Guid.NewGuid());
			// The storage info and the Full, all-fragments revision header are handed over before
			// StartProcess and before any data.
			writer.TransmitInfo(new StorageInfo { Instance = "SQL01", Database = "Sales", CryptoOption = CryptoOptions.GetAES_128(), PassPhraseHash = StorageInfo.GetHashOfPassphrase(passPhrase), ChainNodes = chainNodes },
				new RevHeader { RevBackupType = RevBackupType.Full, RevStorageType = RevStorageType.AllFragments });
			writer.StartProcess();
			for (int i = 0; i < blocks.Count; i++)
				writer.ProcessData(blocks[i], blocks[i].Length, BackupSectionType.Data);
			writer.EndProcess();
			((IDisposable)writer).Dispose();
			// The writer is disposed before this check, so errors it reports while closing also
			// fail the test.
			Assert.False(errorManager.HasErrors);
		}

		private static byte[] Read(string file, string passPhrase, IErrorManager errorManager)
		{
			// The default buffer equals the block size, 65536 bytes.
			return Read(file, passPhrase, errorManager, 65536);
		}

		private static byte[] Read(string file, string passPhrase, IErrorManager errorManager, int bufferSize)
		{
			var result = new MemoryStream();
			var buffer = new byte[bufferSize];
			using (var reader = BackupDataReaderFactory.GetReader(1, file, errorManager, passPhrase, false))
			{
				reader.StartProcess();
				int read;
				// A return of 0 ends the loop, and only the count actually read is copied, so a
				// short last chunk adds no padding.
				while ((read = reader.ProcessData(buffer, buffer.Length, 0)) > 0)
					result.Write(buffer, 0, read);
				reader.EndProcess();
			}
			return result.ToArray();
		}

		private static byte[] Concat(List<byte[]> blocks)
		{
			var all = new MemoryStream();
			foreach (byte[] block in blocks)
				all.Write(block, 0, block.Length);
			return all.ToArray();
		}

		[Fact]
		public void PlainCompressedAndEncryptedBackupsReadBackEqual()
		{
			List<byte[]> blocks = Backup();
			string plain = Path.Combine(_Folder, "plain.talrerix");
			string packed = Path.Combine(_Folder, "packed.talrerix");
			// The plain file uses only the Save stage with an empty passphrase; the packed one
			// runs every stage with "secret".
			Write(plain, string.Empty, ChainNode.Save, blocks);
			Write(packed, "secret", ChainNode.All, blocks);

			var errorManager = new ErrorManager();
			Assert.Equal(Concat(blocks), Read(plain, string.Empty, errorManager));
			Assert.Equal(Concat(blocks), Read(packed, "secret", errorManager));
			// a buffer that ends inside a fragment gives the same bytes
			Assert.Equal(Concat(blocks), Read(plain, string.Empty, errorManager, 40000));
			Assert.False(errorManager.HasErrors);
			// Half the blocks compress, so the fully processed file must come out smaller than the
			// saved-only one, which shows compression really ran.
			Assert.True(new FileInfo(packed).Length < new FileInfo(plain).Length);
		}

		[Fact]
		public void AnEncryptedBackupIsNotReadWithAnotherPassphrase()
		{
			List<byte[]> blocks = Backup();
			string file = Path.Combine(_Folder, "packed.talrerix");
			Write(file, "secret", ChainNode.All, blocks);
			var errorManager = new ErrorManager();
			byte[] read = Read(file, "other", errorManager);
			// A wrong passphrase is reported through the error manager, not thrown, and the bytes
			// returned differ from the original.
			Assert.True(errorManager.HasErrors);
			Assert.NotEqual(Concat(blocks), read);
		}

		/// <summary>The revision of a backup file in the form it is put to FTP and the cloud.</summary>
		private string UploadForm(string file, string passphraseForEncryptionOnFly)
		{
			string upload = file + ".upload.talrerix";
			Guid revision;
			// The first revision's GUID is taken from the file itself. A non-null passphrase both
			// supplies the key and switches on-the-fly encryption on, while null copies the
			// revision as stored.
			using (var viewer = new DbViewer(file, new ErrorManager()))
				revision = viewer.GetRevisions()[0].GUID;
			var info = new LocalRevisionInfo { FileName = file, Guid = revision, RevStorageType = RevStorageType.AllFragments };
			using (var form = new FragmentedRevStream(new ErrorManager(), info, passphraseForEncryptionOnFly, passphraseForEncryptionOnFly != null, false))
			using (var output = File.Create(upload))
				form.CopyTo(output);
			return upload;
		}

		[Fact]
		public void ARevisionPutInItsUploadFormReadsBackEqualAlsoEncryptedOnTheWay()
		{
			List<byte[]> blocks = Backup();
			string packed = Path.Combine(_Folder, "packed.talrerix");
			string plain = Path.Combine(_Folder, "plain.talrerix");
			// This packed file is compressed but not encrypted, so its upload form reads with an
			// empty passphrase. The plain one is encrypted only in its upload form, with "secret".
			Write(packed, string.Empty, ChainNode.Compress | ChainNode.Save, blocks);
			Write(plain, string.Empty, ChainNode.Save, blocks);

			var errorManager = new ErrorManager();
			Assert.Equal(Concat(blocks), Read(UploadForm(plain, "secret"), "secret", errorManager));
			Assert.False(errorManager.HasErrors);
			Assert.Equal(Concat(blocks), Read(UploadForm(packed, null), string.Empty, errorManager));
		}
	}
}
