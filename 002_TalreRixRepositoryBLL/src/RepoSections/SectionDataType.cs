/*
 * Byte tags for the value types stored in section fields, from Empty and SubSection through Guid.
 */
namespace TalreRix.RepositoryBLL.RepoSections
{
	public enum SectionDataType : byte
	{
		Empty = 0,
		SubSection = 1,
		DBNull = 2,
		Boolean = 3,
		Char = 4,
		SByte = 5,
		Byte = 6,
		Int16 = 7,
		UInt16 = 8,
		Int32 = 9,
		UInt32 = 10,
		Int64 = 11,
		UInt64 = 12,
		Single = 13,
		Double = 14,
		Decimal = 15,
		DateTime = 16,
		String = 18,
		Guid = 19,
		// Names the writers use for the same types.
		TinyInt = UInt32,
		Int = Int32,
		INT64 = Int64,
		Unix64time = DateTime,
		StringUnicode = String,
		Binary = Byte,
		Raw = SubSection
	}
}
