/*
 * Byte-sized codes 1 to 3 for inserting, updating or deleting a fragment.
 */
namespace TalreRix.RepositoryBLL
{
	/// <summary>Operation with fragment.</summary>
	public enum DeltaOperation : byte
	{
		Insert = 1,
		Update = 2,
		Delete = 3
	}
}
