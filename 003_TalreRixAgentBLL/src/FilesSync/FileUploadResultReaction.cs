/*
 * Reactions to a file upload result; Ok is zero, so it is the default.
 */
using System.Xml.Serialization;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.Interfaces;
using UmsForAgent;

namespace TalreRix.AgentBLL.FilesSync
{
    public enum FileUploadResultReaction
    {
        Ok,
        RepeateLater,
        Deleted,
        BreakUpload,
    }
}
