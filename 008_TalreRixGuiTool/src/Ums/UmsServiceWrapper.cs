/*
 * Adapts a user management service client to IUmsService. Each call runs through the inherited
 * UmsDoIt and converts the client's string-typed response into its shared type via
 * RepoProxy2Common.
 */
using CloudBLL.BLL;
using TalreRix.AgentBLL;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;

namespace TalreRix.GuiTool.Ums
{
    class UmsServiceWrapper : BaseUmsWrapper, IUmsService
    {
        readonly ClientUserManagementService _UMS;
        RepoProxy2Common _RepoProxy2Common;

        public UmsServiceWrapper(ClientUserManagementService ums) : base(null, 0, false)
        {
            _UMS = ums;
            _RepoProxy2Common = new RepoProxy2Common(null);
        }

        public UserInfoResponse GetUserInfo()
        {
            var result = UmsDoIt(() => _RepoProxy2Common.ToSharedType<UserInfoResponseString, UserInfoResponse>(_UMS.GetUserInfoForAgent()));
            // A result of any other type is a failure. It is rebuilt as a failed UserInfoResponse
            // that keeps the same FailReason and MinutesToWait.
            if (result is UserInfoResponse)
                return (UserInfoResponse)result;

            return UserInfoResponse.GetFailed(result.FailReason, result.MinutesToWait);
        }

        public OperationResult ConfirmSLA()
        {
            return UmsDoIt(() => _RepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(_UMS.ComfirmSLA()));
        }
    }
}
