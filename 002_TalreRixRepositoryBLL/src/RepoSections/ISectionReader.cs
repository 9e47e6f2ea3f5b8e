using System;

namespace TalreRix.RepositoryBLL.RepoSections
{
	public interface ISectionReader : IDisposable
	{
		long StartPosition { get; set; }
		long SectionLength { get; set; }
		long EndPosition { get; }

		/// <summary>
		/// Use this when the start and length are already known. The other overloads handle
		/// sections sized during reading.
		/// </summary>
		void Initialize(long startPos, long sectionLength);

		//used in sections where section size can not be readed before section reading
		void Initialize(SectionBounds bounds);

		//used in sections where section size can not be readed before section reading
		void ReadMarker();
	}
}
