/*
 * Builds the reader and writer for each part of a repository file: fragments, storage info, hash
 * list, fragments map, chains, revision headers, revision list and transaction log. Writers are
 * built over a BinaryWriter and AutoGrowthSettings, and readers over a BinaryReader. One fragment
 * writer overload and the revision list writer also take a BinaryReader. The storage info writer
 * also takes an IErrorManager. The transaction log has a writer only.
 */
using System.IO;

using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.RepositoryBLL.RepoSections
{
	public interface IStorageFormatFactory
	{
		IFragmentWriter CreateFragmentWriter(BinaryWriter writer, AutoGrowthSettings growthSettings, bool needValidate);
		IFragmentWriter CreateFragmentWriter(BinaryWriter writer, AutoGrowthSettings growthSettings);
		IFragmentWriter CreateFragmentWriter(BinaryReader reader, BinaryWriter writer, AutoGrowthSettings growthSettings);
		IFragmentsReader CreateFragmentReader(BinaryReader reader);

		IStorageInfoWriter CreateStorageInfoWriter(BinaryWriter writer, AutoGrowthSettings growthSettings, IErrorManager errorManager);
		IStorageInfoReader CreateStorageInfoReader(BinaryReader reader);

		IHashListWriter CreateHashListWriter(BinaryWriter writer, AutoGrowthSettings growthSettings);
		IHashListReader CreateHashListReader(BinaryReader reader);

		IFragmentsMapWriter CreateFragmentsMapWriter(BinaryWriter writer, AutoGrowthSettings growthSettings);
		IFragmentsMapReader CreateFragmentsMapReader(BinaryReader reader);

		IChainWriter CreateChainWriter(BinaryWriter writer, AutoGrowthSettings growthSettings);
		/// <summary>
		/// The chain reader comes back as IAdvancedChainReader, so callers can also read a whole
		/// chain table within SectionBounds in one call.
		/// </summary>
		IAdvancedChainReader CreateChainReader(BinaryReader reader);

		IRevHeaderWriter CreateRevHeaderWriter(BinaryWriter writer, AutoGrowthSettings growthSettings);
		IRevHeaderReader CreateRevHeaderReader(BinaryReader reader);

		IRevListWriter CreateRevListWriter(BinaryReader reader, BinaryWriter writer, AutoGrowthSettings growthSettings);
		IRevListReader CreateRevListReader(BinaryReader reader);
		IInternalRevListReader CreateInternalRevListReader(BinaryReader reader);

		#region Transaction Log storage
		ITransLogWriter CreateTransLogWriter(BinaryWriter writer, AutoGrowthSettings growthSettings);
		#endregion
	}
}
