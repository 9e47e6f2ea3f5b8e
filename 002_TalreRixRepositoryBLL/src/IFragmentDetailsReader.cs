/*
 * Cursor over fragment records: Read moves on, and the properties describe the current one.
 */
using System;

namespace TalreRix.RepositoryBLL
{
	public interface IFragmentDetailsReader : IDisposable
	{
		int ID { get; }
		int PrecLength { get; }
		int BlockID { get; }
		int SectionID { get; }

		bool Read();
	}
}
