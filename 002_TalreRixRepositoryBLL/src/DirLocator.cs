/*
 * Builds local folder paths for temporary files, upload staging and scheduled-restore logs under
 * the application's folders. TempFolder and RootFilesForUpload are fixed once in the static
 * constructor, while restore paths are rebuilt on every call and are never created on disk.
 */
using System;
using System.IO;

namespace TalreRix.RepositoryBLL
{
  public static class DirLocator
  {
    public static string TempFolder { get; private set; }

    public static string RootFilesForUpload { get; private set; }

    static DirLocator()
    {
      TempFolder = Path.Combine(Path.GetTempPath(), AppInfo.Name);
      RootFilesForUpload = Path.Combine(AppInfo.AppDataLocal, "Temp");
    }

    public static string GetScheduledRestoreRootFolder()
    {
      return Path.Combine(AppInfo.AppDataLocal, "ScheduledRestores");
    }

    public static string GetScheduledRestoreLogFolder(int taskId)
    {
      string path = GetScheduledRestoreRootFolder();
      path = Path.Combine(path, "task_" + taskId);
      path = Path.Combine(path, "Logs");
      return path;
    }

    public static string GetScheduledRestoreLogFilename(int taskId, Guid revisionId)
    {
      string path = GetScheduledRestoreLogFolder(taskId);
      // Example: task 3 gives ScheduledRestores\task_3\Logs\{revisionId}.log, with the Guid in its
      // default text form.
      return Path.Combine(path, revisionId + ".log");
    }
  }
}
