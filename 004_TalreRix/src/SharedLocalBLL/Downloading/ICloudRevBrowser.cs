/*
 * Gets cloud data file details for each database of a scheduled restore task, wrapped in a query
 * result.
 */
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface ICloudRevBrowser
    {
        TalreRix.SharedLocalBLL.DAL.ServiceQueryResult<DbDataFilesInfo[]> GetDataFilesForDbs(TalreRix.SharedLocalBLL.DAL.ScheduledRestoreTask task);
    }
}
