/*
 * Adapts the UmsForAgent ClientAuthentication proxy to IAuthService. Each proxy call runs inside
 * UmsDoIt, which logs failed results and turns any exception into a ConnectionToUmsFailed result.
 * Each method converts the proxy's string-based response into the shared type. If the outcome is
 * not that type, it builds a typed failure from the generic result. The handshake and auth header
 * members pass straight through to the base class.
 */
using System;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.Ums;

namespace TalreRix.GuiTool.Ums
{
    internal class AuthServiceWrapper : BaseAuthServiceWrapper, IAuthService
    {
        public AuthServiceWrapper( UmsForAgent.ClientAuthentication authService )
            : base( authService, null, 0, false )
        {

        }

        /// <summary>
        /// Actual Call to proxy
        /// </summary>
        public override OperationResult UmsDoIt( Func<OperationResult> del )
        {
            try
            {
                // A Failure result is logged and still returned to the caller. Only exceptions are
                // replaced with a connection failure.
                OperationResult result = del();
                if ( result.Type == ResultType.Failure )
                {
                    _ErrorManager.Log( "type-{0}, reason-{1}", result.Type, result.FailReason );
                }

                return result; 
            }
            catch( Exception ex )
            {
                _ErrorManager.AddError( ex );

                return UmsResultFactory.GetFail( UmsFailReason.ConnectionToUmsFailed, 0 );
            }
        }

        #region IAuthService Members

        public LoginResult Login( Guid guid, string version, string login, string password )
        {
            OperationResult op = UmsDoIt( delegate()
            {
                return this._RepoProxy2Common.ToSharedType<UmsForAgent.LoginResultString, LoginResult>( _AuthService.Login( guid, version,  login, password ) );
            } );

            // The result is not a LoginResult when UmsDoIt produced its own failure. That failure
            // is converted so callers always get a LoginResult.
            if( op is LoginResult )
                return (LoginResult)op;
            return UmsResultFactory.GetFailLoginResult( op );
        }

        public CloudBLL.BLL.GuidMethodResult Activate( string login, string password )
        {
            OperationResult op = UmsDoIt( delegate()
            {
                return this._RepoProxy2Common.ToSharedType<UmsForAgent.GuidMethodResultString, CloudBLL.BLL.GuidMethodResult>( _AuthService.Activate( login, password ) );
            } );

            if( op is CloudBLL.BLL.GuidMethodResult )
                return (CloudBLL.BLL.GuidMethodResult)op;
            // The fail reason and the wait minutes from the generic result are carried into the
            // typed failure.
            return CloudBLL.BLL.GuidMethodResult.GetFailed( op.FailReason, op.MinutesToWait );
        }

        public CloudBLL.BLL.CheckUpdateResponse CheckUpdates( Guid agentId, int productId, string agentVersion )
        {
            OperationResult res = UmsDoIt( delegate()
            {
                return _RepoProxy2Common.ToSharedType<UmsForAgent.CheckUpdateResponseString,
                    CloudBLL.BLL.CheckUpdateResponse>( _AuthService.CheckUpdates( agentId, productId, agentVersion ) );
            } );

            if( res is CloudBLL.BLL.CheckUpdateResponse )
                return (CloudBLL.BLL.CheckUpdateResponse)res;
            // Gives the caller a CheckUpdateResponse even when the call threw or the conversion
            // returned another type.
            return UmsResultFactory.GetFailCheckUpdates( res );
        }

        /// <summary>
        /// Explicit implementations that forward to the base class, which holds the header and
        /// performs the handshake.
        /// </summary>
        UmsForAgent.AuthHeader IAuthService.AuthHeaderValue
        {
            get { return base.AuthHeaderValue; }
            set { base.AuthHeaderValue = value; }
        }

        CloudBLL.BLL.HandshakeResponse IAuthService.Handshake( string login, UmsForAgent.ServerInfo serverInfo )
        {
            return base.Handshake( login, serverInfo );
        }

        #endregion
    }
}
