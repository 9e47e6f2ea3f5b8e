/*
 * Queries the cloud service for restore choices: available SQL servers, uploaded revisions of a
 * database, data file lists for a revision or for databases, and passphrase checks.
 * BaseUploadedRevBrowser turns a quick filter into a local-time date range or a revision count and
 * hands it to GetUploadedRevisions, which subclasses implement. UmsRevBrowser logs in on each
 * call, through either a UmsDownloadAdapter handshake or BaseUmsWrapper.DoAfterLogin. It converts
 * service proxy results to shared types and wraps them in ServiceQueryResult. On failure, the
 * result carries an error message and the Error fail reason in place of a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudBLL.BLL;
using TalreRix.AgentBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;
using TalreRix.SharedLocalBLL.Utils;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Base class that supplies the filter-to-range conversion and leaves the four service calls to
    /// subclasses.
    /// </summary>
    public abstract class BaseUploadedRevBrowser : IUmsRevBrowser
    {
        #region IUmsRevBrowser Members

        public abstract ServiceQueryResult<UmsSqlServerInfo[]> GetAvailableSqlServers();

        public abstract ServiceQueryResult<CloudRevisionInfo[]> GetUploadedRevisions( int databaseId, int revCount, DateTime dtStart, DateTime dtEnd, BackupTypeFilter backupTypeFilter );
        public abstract ServiceQueryResult<bool> ValidateRevisionPassphrase( Guid revisionId, string passphraseHash );

        public abstract ServiceQueryResult<BackupFileInfo[]> GetRevisionDataFiles( UploadStorageType locationType, Guid revisionId );

        #endregion

        /// <summary>
        /// Date filters give a range from one midnight to a later midnight with a revision count of
        /// 0. Last25Revisions sends a count of 25 with both dates left at DateTime.MinValue.
        /// </summary>
        public ServiceQueryResult<CloudRevisionInfo[]> GetAvailableRevisions( int databaseId, QuickFilter filter, DateTime customDate, BackupTypeFilter backupTypeFilter )
        {
            var dtStart = DateTime.MinValue;
            var dtEnd = DateTime.MinValue;
            // DateTime.Today is local time, so day boundaries follow the machine's time zone.
            DateTime dtNow = DateTime.Today;

            int iRevCount = 0;
            switch( filter )
            {
            case QuickFilter.Today:
                dtStart = new DateTime( dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local );
                // Today runs from midnight today to midnight tomorrow.
                dtEnd = new DateTime( dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local ).AddDays( 1 );
                break;
            case QuickFilter.Yesterday:
                dtStart = new DateTime( dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local ).AddDays( -1 );
                dtEnd = new DateTime( dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local );
                break;
            case QuickFilter.Last3Days:
                // Example: on the 10th, Last3Days spans the 8th 00:00 to the 11th 00:00, which is
                // today and the two days before.
                dtStart = new DateTime( dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local ).AddDays( -2 );
                dtEnd = new DateTime( dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0, DateTimeKind.Local ).AddDays( 1 );
                break;
            case QuickFilter.Last25Revisions:
                iRevCount = 25;
                break;
            case QuickFilter.Custom:
                // Custom covers the single calendar day of customDate; its time of day is dropped,
                // and its Kind is kept as given.
                dtStart = customDate.Date;
                dtEnd = dtStart.AddDays( 1 );
                break;
            default:
                // Any other enum value throws NotSupportedException naming the filter.
                throw new NotSupportedException( filter.ToString() );
            }

            return GetUploadedRevisions( databaseId, iRevCount, dtStart, dtEnd, backupTypeFilter );
        }
    }

    public class UmsRevBrowser : BaseUploadedRevBrowser, ICloudRevBrowser
    {
        private readonly IErrorManager ErrorManager;
        /// <summary>
        /// Credentials used for every login; the browser holds no session between calls.
        /// </summary>
        private readonly IAuthCredentials ConnectionSettings;
        public UmsRevBrowser( IErrorManager errorManager, IAuthCredentials connectionSettings )
        {
            ErrorManager = errorManager;
            ConnectionSettings = connectionSettings;
        }

        #region IUmsRevBrowser Members

        public override ServiceQueryResult<UmsSqlServerInfo[]> GetAvailableSqlServers()
        {
            // A fresh adapter logs in and handshakes for download on each call. A failed login
            // returns its short error without querying servers.
            var adapter = new UmsDownloadAdapter( ErrorManager, ConnectionSettings, false );
            OperationResult result = adapter.LoginAndHandshake( AgentConnectionReason.Download );
            if( result.Type != ResultType.Success )
            {
                return new ServiceQueryResult<UmsSqlServerInfo[]> { Error = UmsResultManager.GetShortErrorMessage( result.FailReason ), FailReason = ServiceFailReason.Error };
            }

            OperationResult<System.Collections.Generic.List<SqlServerInfoAD>> ret = adapter.GetAvailableSqlServers();
            if( ret.Type != ResultType.Success )
            {
                return new ServiceQueryResult<UmsSqlServerInfo[]> { Error = UmsResultManager.GetShortErrorMessage( ret.FailReason ), FailReason = ServiceFailReason.Error };
            }

            // The adapter's list is converted to the shared array type only on success.
            var answer = UmsSqlServerInfo.CreateFromUmsTypeArray( ret.Data );
            return new ServiceQueryResult<UmsSqlServerInfo[]> { Value = answer };
        }

        public override ServiceQueryResult<CloudRevisionInfo[]> GetUploadedRevisions( int databaseId, int maxRevCount, DateTime startDate, DateTime endDate, BackupTypeFilter backupType )
        {
            var adapter = new UmsDownloadAdapter( ErrorManager, ConnectionSettings, false );

            OperationResult result = adapter.LoginAndHandshake( AgentConnectionReason.Download );
            if( result.Type != ResultType.Success )
            {
                return new ServiceQueryResult<CloudRevisionInfo[]> { Error = UmsResultManager.GetShortErrorMessage( result.FailReason ), FailReason = ServiceFailReason.Error };
            }

            // Arguments pass through unchanged, so the count and dates built by
            // GetAvailableRevisions reach the adapter as they are.
            OperationResult<System.Collections.Generic.List<RevisionInfoAD>> ret = adapter.GetAvailableRevisions( databaseId, maxRevCount, startDate, endDate, backupType );
            if( ret.Type != ResultType.Success )
            {
                return new ServiceQueryResult<CloudRevisionInfo[]> { Error = UmsResultManager.GetShortErrorMessage( ret.FailReason ), FailReason = ServiceFailReason.Error };
            }

            var answer = CloudRevisionInfo.CreateFromUmsTypeArray( ret.Data );
            return new ServiceQueryResult<CloudRevisionInfo[]> { Value = answer };
        }

        public override ServiceQueryResult<bool> ValidateRevisionPassphrase( Guid revisionId, string passphraseHash )
        {
            // DoAfterLogin logs in and runs the lambda with the service client; the proxy result
            // is converted to the shared OperationResult inside it.
            OperationResult<bool> ret = BaseUmsWrapper.DoAfterLogin( ums =>
                                                                     {
                                                                         OperationResultStringOfBoolean repoProxyResult = ums.ValidateRevisionPassphrase( revisionId, passphraseHash );
                                                                         var toShared = new RepoProxy2Common( ErrorManager );
                                                                         return toShared.ToSharedType<OperationResultStringOfBoolean, OperationResult<bool>>( repoProxyResult );
                                                                     }, ConnectionSettings, ErrorManager );

            return ConvertToServiceResult( ret );
        }

        /// <summary>
        /// Checks one passphrase hash against several databases at once and passes the string
        /// result through untouched.
        /// </summary>
        public ServiceQueryResult<string> ValidateDbPassphrases( int[] databaseIds, string passphraseHash )
        {
            OperationResult<string> ret = BaseUmsWrapper.DoAfterLogin( ums =>
                                                                       {
                                                                           OperationResultString2OfString repoProxyResult = ums.ValidateDbPassphrases( databaseIds, passphraseHash );
                                                                           var toShared = new RepoProxy2Common( ErrorManager );
                                                                           return toShared.ToSharedType<OperationResultString2OfString, OperationResult<string>>( repoProxyResult );
                                                                       }, ConnectionSettings, ErrorManager );

            return ConvertToServiceResult( ret );
        }

        /// <summary>
        /// Shared failure mapping: a non-success type yields a short error and no value, while
        /// success copies Data as the value.
        /// </summary>
        private ServiceQueryResult<T> ConvertToServiceResult<T>( OperationResult<T> result )
        {
            if( result.Type != ResultType.Success )
            {
                string sError = UmsResultManager.GetShortErrorMessage( result.FailReason );
                return new ServiceQueryResult<T> { Error = sError, FailReason = ServiceFailReason.Error };
            }
            return new ServiceQueryResult<T> { Value = result.Data };
        }
        #endregion

        public override ServiceQueryResult<BackupFileInfo[]> GetRevisionDataFiles( UploadStorageType locationType, Guid revisionId )
        {
            OperationResult<string> ret = BaseUmsWrapper.DoAfterLogin( ums =>
                                                                       {
                                                                           OperationResultStringOfString repoProxyResult = ums.GetRevisionFileList( revisionId );
                                                                           var toShared = new RepoProxy2Common( ErrorManager );
                                                                           return toShared.ToSharedType<OperationResultStringOfString, OperationResult<string>>( repoProxyResult );
                                                                       }, ConnectionSettings, ErrorManager );

            if( ret.Type != ResultType.Success )
            {
                // Unlike the other calls, a failure here becomes an event ID and that event's
                // message rather than the short error message.
                EventId eventId = UmsResultManager.GetEventIdByFailReason( ret.FailReason );
                string sError = EventIdInformer.GetEventMessage( eventId );
                return new ServiceQueryResult<BackupFileInfo[]> { Error = sError, FailReason = ServiceFailReason.Error };
            }

            string sData = ret.Data;
            var xmlWorker = new XmlSerializationWorker( ErrorManager );
            string sError2;
            // The file list arrives as XML text and is deserialized into BackupFileInfo[]. A
            // non-empty error string from the serializer fails the query with that text.
            var files = xmlWorker.ObjectFromXml<BackupFileInfo[]>( sData, out sError2 );
            if( !string.IsNullOrEmpty( sError2 ) )
            {
                return new ServiceQueryResult<BackupFileInfo[]>
                       {
                           FailReason = ServiceFailReason.Error,
                           Error = sError2
                       };
            }

            return new ServiceQueryResult<BackupFileInfo[]> { Value = files };
        }

        public ServiceQueryResult<DbDataFilesInfo[]> GetDataFilesForDbs( ScheduledRestoreTask task )
        {
            OperationResult<DbDataFilesInfo[]> ret = BaseUmsWrapper.DoAfterLogin( ums =>
                                                                                  {
                                                                                      // Database IDs are collected from the scheduled task
                                                                                      // inside the lambda passed to DoAfterLogin.
                                                                                      int[] selectedDatabases = task.GetAllCloudDatabaseIds().ToArray();
                                                                                      OperationResultString2OfArrayOfDbDataFilesInfo repoProxyResult = ums.GetDataFilesForDbs( selectedDatabases );
                                                                                      var toShared = new RepoProxy2Common( ErrorManager );
                                                                                      return toShared.ToSharedType<OperationResultString2OfArrayOfDbDataFilesInfo, OperationResult<DbDataFilesInfo[]>>( repoProxyResult );
                                                                                  }, ConnectionSettings, ErrorManager );

            if( ret.Type != ResultType.Success )
            {
                // Failures use the same event-message mapping as GetRevisionDataFiles.
                EventId eventId = UmsResultManager.GetEventIdByFailReason( ret.FailReason );
                string sError = EventIdInformer.GetEventMessage( eventId );
                return new ServiceQueryResult<DbDataFilesInfo[]> { Error = sError, FailReason = ServiceFailReason.Error };
            }

            // The array is returned as delivered, with no further check.
            DbDataFilesInfo[] dataFilesInfos = ret.Data;
            return new ServiceQueryResult<DbDataFilesInfo[]> { Value = dataFilesInfos };
        }
    }
}
