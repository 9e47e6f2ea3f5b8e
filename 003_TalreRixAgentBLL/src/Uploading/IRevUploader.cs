/*
 * Declares an uploader for one revision that can be told to break and skip, and that drops its
 * temporary files.
 */
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Uploading
{
    public interface IRevUploader
    {
        UploadStatusAndReason UploadRevision(LocalRevisionInfo revision);
        void BreakAndSkip();
        bool ShouldBeSkipped { get; }
        LocalRevisionInfo RevisionInfo { get; }
        void DropTempFiles();
    }
}
