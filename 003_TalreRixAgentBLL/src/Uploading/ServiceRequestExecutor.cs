using System;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading
{
    public abstract class ServiceRequestExecutor
    {
        public event EventHandler OnWebException;

        public UploadProgressState UploadProgress;

        protected readonly SettingsStorage _SettingsStorage;

        protected readonly IErrorManager _ErrorManager;

        public ServiceRequestExecutor( IErrorManager errorManager, SettingsStorage settings )
        {
            _SettingsStorage = settings;
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Runs func until there is a result to return. Only failures marked ReplayTheSame are
        /// retried against AttemptCount. WebException retries are not counted, so the loop keeps
        /// going for as long as the network keeps failing.
        /// </summary>
        protected OperationResult RepoDoIt( string operation, Func<OperationResult> func )
        {
            int iAttemptCount = _SettingsStorage.AttemptCount;
            while ( true )
            {
                try
                {
                    if ( string.IsNullOrEmpty( operation ) == false )
                        _ErrorManager.Log( "{0}-start", operation );

                    OperationResult result = func.Invoke();

                    if ( string.IsNullOrEmpty( operation ) == false )
                        _ErrorManager.Log( result.GetMessageForLog( operation ) );

                    if ( result.Type == ResultType.Fail && result.FaultReaction == FaultReaction.ReplayTheSame )
                    {
                        TimeSpan timeSpan = TimeSpan.FromMinutes( result.MinutesToWait );
                        if ( UploadProgress != null )
                            UploadProgress.NotifyAboutPause( timeSpan );

                        // With AttemptCount 3, func runs at most three times and sleeps three
                        // times, the last sleep just before Skip is returned. With AttemptCount 0
                        // or 1 it runs once.
                        _ErrorManager.Sleep( timeSpan );
                        iAttemptCount--;
                        if ( iAttemptCount > 0 ) continue;
                        // Skip tells the caller not to resend once the attempts are used up.
                        result.FaultReaction = FaultReaction.Skip;
                    }

                    return result;
                }
                catch ( ThreadAbortException )
                {
                    var traResult = RepoResultFactory.GetFailed( FaultReaction.ReplayFromStart );
                    return traResult;
                }
                catch ( WebException ex )
                {
                    _ErrorManager.Log( ex.Message );

                    if ( OnWebException != null )
                    {
                        OnWebException( this, EventArgs.Empty );
                    }

                    // No result comes out of this path; it only waits and calls func again.
                    _ErrorManager.Sleep( TimeSpan.FromMinutes( _SettingsStorage.DefaultServiceExceptionTimeout ) );
                    continue;
                }
                catch ( Exception x )
                {
                    if ( x is SoapException || x is InvalidOperationException )
                    {
                        // A failure while reporting is ignored, so the original error is still
                        // recorded and returned.
                        try
                        {
                            ServiceCore.SendErrorReport( x );
                        }
                        catch
                        {
                        }
                        _ErrorManager.AddError( new KnownException( "Server was unable to process request." ) );
                        var result = RepoResultFactory.GetFailed( RepoFailReason.ExceptionOnServer
                            , FaultReaction.ReplayFromStart, _SettingsStorage.SoapExceptionTimeout );
                        return result;
                    }

                    // Any other exception ends the loop at once with ReplayFromStart, without waiting.
                    _ErrorManager.AddError( x );
                    var result2 = RepoResultFactory.GetFailed( FaultReaction.ReplayFromStart );
                    return result2;
                }
            }
        }
    }
}
