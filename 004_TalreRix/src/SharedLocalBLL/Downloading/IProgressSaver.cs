/*
 * Saves a task's current and total position by task id, and reads the current one back.
 */
namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface IProgressSaver
    {
        void SaveState(int taskId, long current, long total);
        long GetCurrentPos(int taskId);
    }
}
