/*
 * Fetches user info and makes the ConfirmSLA call through the user management client. Each call
 * runs in UmsDoIt, and the response is mapped to the shared type. The client's session header, set
 * when ServiceFactory built it, is sent with every request.
 */
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.AgentBLL;
using UmsForAgent;
using OperationResult = CloudBLL.BLL.OperationResult;

namespace TalreRix.SharedLocalBLL.UmsLight {
    internal class UmsAccountInfoRetriever : BaseUmsWrapper, IUmsAccountInfoRetriever {
        private readonly ClientUserManagementService _UMS;
        private RepoProxy2Common _RepoProxy2Common;

        public UmsAccountInfoRetriever(ClientUserManagementService ums) : base(null, 0, true) {
            _UMS = ums;
            _RepoProxy2Common = new RepoProxy2Common(null);
        }

        public OperationResult<UserInfoForAgent2> GetUserInfo() {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UmsForAgent.UserInfo2ResponseString, OperationResult<UserInfoForAgent2>>(
                        _UMS.GetUserInfoForAgent3());
                }
            );
            // A result of any other type is turned into the user info result type by
            // UmsResultFactory.
            var userInfo = result as OperationResult<UserInfoForAgent2>;
            if (userInfo != null) {
                return userInfo;
            }

            return UmsResultFactory.GetFailUserInfoResponse(result);
        }

        /// <summary>
        /// Calls ComfirmSLA on the client and returns its plain OperationResult unchanged.
        /// </summary>
        public OperationResult ConfirmSLA() {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UmsForAgent.OperationResultString, OperationResult>(
                        _UMS.ComfirmSLA());
                }
            );
            return result;
        }
    }
}
