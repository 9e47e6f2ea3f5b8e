/*
 * Adds only the total revision count, read from the open viewer, to the header info the base class
 * builds.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.SharedLocalBLL
{
  public class FileInfoExtractor_ViewRevisionDetails : BaseFileInfoExtractor<RevFileInfo_ViewRevisionDetails>
  {
    protected override void GetDetails(RevFileInfo_ViewRevisionDetails result)
    {
      result.TotalRevisionCount = _DbViewer.GetRevCount();
    }
  }
}
