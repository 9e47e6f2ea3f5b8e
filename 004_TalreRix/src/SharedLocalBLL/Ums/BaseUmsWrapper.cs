/*
 * Runs user management service calls and turns their failures into OperationResult values instead
 * of exceptions. UmsDoIt wraps a call that is already bound to a service and may retry it after
 * sleeping. The static DoAfterLogin overloads first log in, then hand a native service to a
 * delegate, and never retry. Both share one static minutes value, _ServiceExceptionTimeout, which
 * sets the sleep length and the MinutesToWait on failures.
 */
using System;
using UmsForAgent;
using CloudBLL;
using TalreRix.SharedLocalBLL.UmsLight;
using System.Web.Services.Protocols;
using CloudBLL.BLL;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Sockets;
using TalreRix.RepositoryBLL.Interfaces;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using System.Threading;

namespace TalreRix.SharedLocalBLL.Ums
{
	public class BaseUmsWrapper
	{
		protected readonly IErrorManager _ErrorManager;
		protected bool _WaitHere;

		/// <summary>
		/// Static, so each constructor overwrites it for every wrapper and for DoAfterLogin calls;
		/// a value of zero or less disables sleeping in UmsDoIt.
		/// </summary>
		protected static int _ServiceExceptionTimeout = 1;

		public BaseUmsWrapper(IErrorManager errorManager, int defaultServiceExceptionTimeout, bool waitHere)
		{
			if (errorManager == null) errorManager = new ErrorManager();
			_ErrorManager = errorManager;
			_ServiceExceptionTimeout = defaultServiceExceptionTimeout;
			_WaitHere = waitHere;
		}

		/// <summary>
		/// Loops only to retry after a connection-type exception while waiting is enabled; every
		/// other path leaves after one attempt. Fail results from func are returned unchanged,
		/// after an optional sleep of their own MinutesToWait.
		/// </summary>
		public virtual OperationResult UmsDoIt(Func<OperationResult> func)
		{
			OperationResult result;
			while (true)
			{
				try
				{
					result = func();

					// при наличии проблем с обменом сообщениями
					if (result.Type == ResultType.Fail)
					{
						_ErrorManager.Log("type-{0}, reason-{1}", result.Type, result.FailReason);

						if (_WaitHere)
							_ErrorManager.Sleep(TimeSpan.FromMinutes(result.MinutesToWait));
					}
				}
				//нет подключения к интернету
				catch (WebException exc)
				{
					_ErrorManager.Log(exc.Message);

					// With waiting off or a non-positive timeout, the caller gets
					// NoWebServiceConnection with the timeout as MinutesToWait.
					if (_WaitHere && _ServiceExceptionTimeout > 0)
						_ErrorManager.Sleep(TimeSpan.FromMinutes(_ServiceExceptionTimeout));
					else
					{
						result = UmsResultFactory.GetFail(UmsFailReason.NoWebServiceConnection, _ServiceExceptionTimeout);
						break;
					}

					continue;
				}
				catch (Exception exc)
				{
					// ThreadAbortException is kept out of the error list.
					if (!(exc is ThreadAbortException))
						_ErrorManager.AddError(exc);

					SocketException socketException = null;

					// A SocketException is found only if thrown directly or wrapped one level
					// deep; deeper nesting is not searched.
					if (exc is SocketException)
						socketException = (SocketException)exc;
					else if (exc.InnerException != null && exc.InnerException is SocketException)
						socketException = (SocketException)exc.InnerException;
					if (socketException != null)
					{
						_ErrorManager.Log(ErrorManager.PrepareErrorText(exc, ""));

						// Only code 10053 is handled like a lost connection; other socket errors
						// are logged and fall through to the Other fail.
						if (socketException.ErrorCode == 10053) // Software caused connection abort
							if (_WaitHere && _ServiceExceptionTimeout > 0)
							{
								_ErrorManager.Sleep(TimeSpan.FromMinutes(_ServiceExceptionTimeout));
								continue;
							}
							else
							{
								result = UmsResultFactory.GetFail(UmsFailReason.NoWebServiceConnection, _ServiceExceptionTimeout);
								break;
							}
					}
					result = UmsResultFactory.GetFail(UmsFailReason.Other, _ServiceExceptionTimeout);
				}
				// Reached after a result or a non-retryable exception, which ends the loop.
				break;
			}
			return result;
		}

		/// <summary>
		/// Logs in with a fresh adapter, then runs the delegate against a native service bound to
		/// the session key and URL. Exceptions thrown during login are outside the try and reach
		/// the caller.
		/// </summary>
		public static OperationResult<T> DoAfterLogin<T>(UmsDelegate<T> del, IAuthCredentials credentials,
			IErrorManager errorManager)
		{
			ServiceFactory sf = new ServiceFactory();
			IAuthServiceAdapter authServiceAdapter = sf.CreateAuthServiceAdapter(errorManager, credentials, _ServiceExceptionTimeout);
			OperationResult loginResult = authServiceAdapter.TryLoginAndHandshake(false, AgentConnectionReason.Other);
			// Any non-success login result, not only Fail, is copied into a new typed result, and
			// the delegate is never run.
			if (loginResult.Type != ResultType.Success)
				return new OperationResult<T>
					{
						FailReason = loginResult.FailReason,
						MinutesToWait = loginResult.MinutesToWait,
						Type = loginResult.Type
					};
			
			ClientUserManagementService ums;
			try
			{
				ums = sf.GetNativeUms(authServiceAdapter.SessionKey, authServiceAdapter.UmsUrl);

				OperationResult<T> result = del(ums);

				if (result.Type == ResultType.Fail)
					errorManager.Log("type-{0}, reason-{1}", result.Type, result.FailReason);

				return result;
			}
			catch (WebException exc)
			{
				// A WebException during service creation or inside the delegate maps to
				// NoWebServiceConnection; any other exception maps to Other.
				errorManager.Log(exc.Message);
				return new OperationResult<T> { FailReason = UmsFailReason.NoWebServiceConnection, MinutesToWait = _ServiceExceptionTimeout, Type = ResultType.Fail};
			}
			catch (Exception exc)
			{
				if (!(exc is ThreadAbortException))
					errorManager.AddError(exc);

				return new OperationResult<T> { FailReason = UmsFailReason.Other, MinutesToWait = _ServiceExceptionTimeout, Type = ResultType.Fail };
			}

		}

		/// <summary>
		/// Same flow as the generic overload, for delegates that return an untyped OperationResult.
		/// </summary>
		public static OperationResult DoAfterLogin(Func<ClientUserManagementService, OperationResult> del, IAuthCredentials credentials,
			IErrorManager errorManager)
		{
			ServiceFactory sf = new ServiceFactory();
			IAuthServiceAdapter authServiceAdapter = sf.CreateAuthServiceAdapter(errorManager, credentials, _ServiceExceptionTimeout);
			OperationResult loginResult = authServiceAdapter.TryLoginAndHandshake(false, AgentConnectionReason.Other);
			if (loginResult.Type != ResultType.Success)
				return new OperationResult
				{
					FailReason = loginResult.FailReason,
					MinutesToWait = loginResult.MinutesToWait,
					Type = loginResult.Type
				};

			ClientUserManagementService ums;
			try
			{
				ums = sf.GetNativeUms(authServiceAdapter.SessionKey, authServiceAdapter.UmsUrl);

				OperationResult result = del(ums);

				if (result.Type == ResultType.Fail)
					errorManager.Log("type-{0}, reason-{1}", result.Type, result.FailReason);

				return result;
			}
			catch (WebException exc)
			{
				errorManager.Log(exc.Message);
				return new OperationResult { FailReason = UmsFailReason.NoWebServiceConnection, MinutesToWait = _ServiceExceptionTimeout, Type = ResultType.Fail };
			}
			catch (Exception exc)
			{
				if (!(exc is ThreadAbortException))
					errorManager.AddError(exc);

				return new OperationResult { FailReason = UmsFailReason.Other, MinutesToWait = _ServiceExceptionTimeout, Type = ResultType.Fail };
			}

		}

		/// <summary>
		/// Signature for typed calls made against an already logged-in service.
		/// </summary>
		public delegate OperationResult<T> UmsDelegate<T>(ClientUserManagementService ums);
	}
}
