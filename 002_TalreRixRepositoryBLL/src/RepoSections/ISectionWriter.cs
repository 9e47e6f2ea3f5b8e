/*
 * Writer for one repository section: Initialize sets its start, and the properties report its size
 * and the next section's position.
 */
using System;

namespace TalreRix.RepositoryBLL.RepoSections
{
	public interface ISectionWriter : IDisposable
	{
		long StartPosition { get; }
		long SectionLength { get; }
		long PrecLength { get; }
		long NextSectionPosition { get; }

		void Initialize(long startPos);
	}
}
