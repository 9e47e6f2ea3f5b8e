/*
 * Fills the details of a view-content file: its total revision count from the database viewer, and
 * whether the settings record revisions of this file that are not yet uploaded.
 */
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.AgentBLL.DAL;

namespace TalreRix.AgentBLL
{
    public class FileInfoExtractor_ViewContent:BaseFileInfoExtractor<RevFileInfo_ViewContent>
    {
        readonly SettingsStorage _Settings;

        public FileInfoExtractor_ViewContent(SettingsStorage settings)
        {
            _Settings = settings;
        }

        protected override void GetDetails(RevFileInfo_ViewContent result)
        {
            result.TotalRevisionCount = _DbViewer.GetRevCount();
            result.HasNotUploadedRevisions = _Settings.Revisions.HasNotUploadedRevisionInFile(FileName);
        }
    }
}
