/*
 * Builds the authentication and user-management service clients and returns them behind
 * interfaces. The user-management client carries the session key in its auth header, so every call
 * on it is tied to that session.
 */
using System;

namespace TalreRix.GuiTool.Ums
{
	internal class ServiceFactory : IServiceFactory
	{
		public IAuthService CreateAuthService( string authServiceUrl )
		{
			IAuthService authSvc = new AuthServiceWrapper(
				new UmsForAgent.ClientAuthentication() { Url = authServiceUrl, Timeout = 3600000 } );
			return authSvc;
		}

		public IUmsService CreateUmsService( Guid sessionKey, string umsUrl )
		{
			IUmsService umsSvc = new UmsServiceWrapper(
				new UmsForAgent.ClientUserManagementService() { 
					Url = umsUrl, 
					Timeout = 3600000,
					AuthHeaderValue = new UmsForAgent.AuthHeader() { SessionKey = sessionKey } 
				} );
			return umsSvc;
		}

		public IAuthServiceAdapter CreateAuthServiceAdapter( string login, string password, Guid agentId, string authServiceUrl )
		{
			// The adapter receives this factory so it can build the service clients it needs.
			var authProvider = new AuthServiceAdapter( login, password, agentId, authServiceUrl, this );

			return authProvider;
		}
	}
}
