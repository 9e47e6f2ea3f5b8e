/*
 * Serves as the base for adapters that call the user management service. It logs in, keeps the
 * resulting service client, and runs calls through a loop that recovers from an invalid session
 * and from dropped connections. LoginAndHandshake must succeed first, because UmsDoIt throws while
 * no client exists. UmsDoIt turns every outcome into an OperationResult, sleeping through the
 * error manager when waiting is enabled.
 */
using System;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.Interfaces;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using TalreRix.SharedLocalBLL.UmsLight;
using System.Net.Sockets;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.Ums
{
 public class BaseUmsAdapter
 {
  private readonly IAuthCredentials _Credentials;
  protected readonly IErrorManager _ErrorManager;
  protected readonly bool _WaitHere;
  private EventHandler<DebugInfoArgs> _DebugInfoRequestHandler;

  public BaseUmsAdapter(IAuthCredentials credentials, IErrorManager errorManager, EventHandler<DebugInfoArgs> debugInfoRequestHandler, int defaultServiceExceptionTimeout, bool waitHere)
  {
   this._WaitHere = waitHere;

   this._Credentials = credentials;
   if (errorManager == null)
   {
    // A null error manager is replaced by one with no listeners, so later Log, Sleep and AddError
    // calls need no null checks.
    errorManager = new ErrorManager(new IErrorListener[0]) as IErrorManager;
   }
   this._ErrorManager = errorManager;
   this._ConnectionBreakTimeoutInMinutes = defaultServiceExceptionTimeout;
   this._DebugInfoRequestHandler = debugInfoRequestHandler;
  }

  /// <summary>
  /// Set only by a successful login; a failed relogin leaves the previous client in place.
  /// </summary>
  protected UmsForAgent.ClientUserManagementService _Service { get; private set; }

  private AgentConnectionReason _ConnectionReason = AgentConnectionReason.Other;
  /// <summary>
  /// The reason is remembered so that relogins started from UmsDoIt reuse the one given at the last
  /// explicit login.
  /// </summary>
  public OperationResult LoginAndHandshake(AgentConnectionReason connectionReason)
  {
   if(connectionReason != _ConnectionReason)
   {
    _ConnectionReason = connectionReason;
   }
   ServiceFactory factory = new ServiceFactory() { DebugInfoRequest = _DebugInfoRequestHandler };
   var auth = factory.CreateAuthServiceAdapter(_ErrorManager, this._Credentials, _ConnectionBreakTimeoutInMinutes);
   // Only a Successful result replaces the service client, which is built from the new session key
   // and URL.
   var result = auth.TryLoginAndHandshake(false, _ConnectionReason);
   if (result.Type == ResultType.Successful)
   {
    _Service = factory.GetNativeUms(auth.SessionKey, auth.UmsUrl);
   }

   return result;
  }

  protected int _ConnectionBreakTimeoutInMinutes = 1;

  public OperationResult UmsDoIt(Func<OperationResult> func)
  {
   // Both waiting flags come from the single waitHere constructor setting.
   return UmsDoIt(this._WaitHere, this._WaitHere, func);
  }

  public OperationResult UmsDoIt(bool waitOnError, bool waitOnConnectionBreak, Func<OperationResult> func)
  {
   if (_Service == null)
    throw new Exception("Not logged on");

   int reloginCount = 0;
   while (true)
   {
    try
    {
     var result = func();
     if (result.Type == ResultType.Fail)
     {
      this._ErrorManager.Log("type-{0}, reason-{1}", result.Type, result.FailReason);
      if (result.FailReason == UmsFailReason.InvalidSessionKey)
      {// try relogin          
       // The counter is checked before it is incremented, so up to three relogins are tried and
       // the fourth InvalidSessionKey failure is returned. The relogin result is only logged, and
       // the call is retried either way.
       if (reloginCount++ >= 3)
        return result;
       var resultLogin = this.LoginAndHandshake(this._ConnectionReason);
       this._ErrorManager.Log("Relogin result: type-{0}, reason-{1}", resultLogin.Type, resultLogin.FailReason);
       continue;
      }
      // Any other failure is returned after an optional sleep for the minutes the result asks for;
      // it is not retried.
      if (waitOnError)
      {
       _ErrorManager.Sleep(TimeSpan.FromMinutes(result.MinutesToWait));
      }
     }
     return result;
    } 
    catch(System.Net.WebException webEx)
    {
     _ErrorManager.Log(webEx.Message);

     // With waiting enabled and a positive timeout, a WebException is retried after each sleep
     // with no limit on attempts; otherwise it becomes a NoConnectionToUms failure.
     if (waitOnConnectionBreak && this._ConnectionBreakTimeoutInMinutes > 0)
     {
      _ErrorManager.Sleep(TimeSpan.FromMinutes(this._ConnectionBreakTimeoutInMinutes));
     } else
     {
      return UmsResultFactory.GetFail(UmsFailReason.NoConnectionToUms, this._ConnectionBreakTimeoutInMinutes);
     }

     continue;
    }
    catch (Exception ex)
    {
     // A ThreadAbortException is not recorded through AddError.
     if (!(ex is System.Threading.ThreadAbortException))
      _ErrorManager.AddError(ex);

     SocketException socketException = null;
     // A SocketException is looked for only on the exception itself and one level down in
     // InnerException.
     if (ex is SocketException)
      socketException = (ex as SocketException);
     else if (ex.InnerException != null && ex.InnerException is SocketException)
      socketException = (ex.InnerException as SocketException);

     if (socketException != null)
     {
      _ErrorManager.Log(ErrorManager.PrepareErrorText(ex, string.Empty));
      // Socket error code 10053 gets the same wait-and-retry handling as a WebException, while any
      // other exception ends the loop with a ThrownException failure.
      if (socketException.ErrorCode == 10053)
      {
       if (waitOnConnectionBreak && this._ConnectionBreakTimeoutInMinutes > 0)
       {
        _ErrorManager.Sleep(TimeSpan.FromMinutes(this._ConnectionBreakTimeoutInMinutes));
        continue;
       } else
       {
        return UmsResultFactory.GetFail(UmsFailReason.NoConnectionToUms, this._ConnectionBreakTimeoutInMinutes);
       }
      }
     }

     return UmsResultFactory.GetFail(UmsFailReason.ThrownException, this._ConnectionBreakTimeoutInMinutes);
    }
   }
  }
 }
}
