/*
 * Exposes the error message text of an operation result.
 */
namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface IMsgOperationResult
    {
        string ErrorMessage { get; }
    }
}
