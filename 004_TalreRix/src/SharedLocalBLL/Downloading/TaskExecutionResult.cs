/*
 * Immutable pair of a task's final status and its result message.
 */
namespace TalreRix.SharedLocalBLL.Downloading
{
  public class TaskExecutionResult
  {
    public readonly string Message;
    public readonly UniversalTaskStatus Status;

    public TaskExecutionResult(UniversalTaskStatus status, string message)
    {
      Status = status;
      Message = message;
    }
  }
}
