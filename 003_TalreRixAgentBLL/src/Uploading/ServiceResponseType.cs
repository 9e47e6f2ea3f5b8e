/*
 * Possible outcomes of a service call, with Success as the default value 0.
 */
namespace TalreRix.AgentBLL.Uploading
{
    public enum ServiceResponseType
    {
        Success,
        AuthorizationFail,
        SessionExpired,
        SessionUnknown,
        NeedDownloadUpdate,
        GetDbInfoFailed,
        RegisterSqlServerFailed,
        RegisterDbFailed,
        ConnectionProblem,
        ExceptionOnServer
    }
}
