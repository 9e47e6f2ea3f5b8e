/*
 * Logs the agent in through the authentication service and always returns a LoginResult. The
 * service's string-typed reply is converted to the shared LoginResult type inside UmsDoIt, which
 * the base wrapper supplies.
 */
using System;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;

namespace TalreRix.AgentBLL.Uploading
{
  public class AuthServiceWrapperForAgent : BaseAuthServiceWrapper, IAuthServiceForAgent
  {
    public AuthServiceWrapperForAgent(ClientAuthentication authService, IErrorManager errorManager)
      : base(authService, errorManager, SettingsStorage.Inst.DefaultServiceExceptionTimeout, false)
    {
    }

    public LoginResult Login(Guid guid, string version, string login, string password)
    {
      var result = UmsDoIt(() => _RepoProxy2Common.ToSharedType<LoginResultString, LoginResult>(_AuthService.Login(guid, version, login, password)));

      // When UmsDoIt yields something other than a LoginResult, UmsResultFactory builds a failed
      // LoginResult from that value instead.
      return result as LoginResult ?? UmsResultFactory.GetFailLoginResult(result);
    }
  }
}
