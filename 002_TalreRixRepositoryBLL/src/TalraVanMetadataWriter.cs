/*
 * Records chains linking original and stored fragments per revision, and adds fragments, returning
 * an int for each.
 */
namespace TalreRix.RepositoryBLL
{
	public interface TalraVanMetadataWriter
	{
		void AddChain(int sectionID, int revisionID, DeltaOperation operation,
			int originalFragmentID, int storedFragmentID, int length);
		int AddFragment(int sectionId, int blockId, int dataLength, int originalFragmentId);
	}
}
