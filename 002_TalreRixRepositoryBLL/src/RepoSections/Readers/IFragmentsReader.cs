/*
 * Declares a reader for the fragment section that returns the last fragment id, the stored
 * fragments within given bounds, the current fragment and the section's table info.
 */
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Domain;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TalreRix.RepositoryBLL.RepoSections.Readers {
	public interface IFragmentsReader : IFragmentDetailsReader, ISectionReader {
		#region Methods

		int ReadLastFragmentId();
		List<StoredFragment> ReadAll(SectionBounds bounds);
		StoredFragment GetCurrentFragment();
		FragmentTableInfo ReadSectionInfo(SectionBounds bounds);

		#endregion Methods


	}

}
