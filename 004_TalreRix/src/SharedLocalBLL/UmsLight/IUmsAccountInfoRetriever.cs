using CloudBLL.BLL;

namespace TalreRix.SharedLocalBLL.UmsLight
{
    /// <summary>
    /// Account requests to the user management service within a logged-in session.
    /// </summary>
    public interface IUmsAccountInfoRetriever
    {
        OperationResult<UserInfoForAgent2> GetUserInfo();

        OperationResult ConfirmSLA();
    }
}
