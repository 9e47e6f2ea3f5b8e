/*
 * Restores a database from a downloaded local file described by a RestoreDbTask. It validates the
 * restoring settings and converts the connection and restoring settings to the backup date. It
 * then checks that the target file exists, creates the folder for every restored data file, and
 * reads the revision's integer ID from the file. A RestoreStarter runs the restore with a spy
 * error manager built from the caller's listeners, and percent progress is pushed through the task
 * keeper. Each early failure and the final outcome write a dated log into the cached task info.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Restoring;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class RestoreDbTaskExecutor : IRestoreDbTaskExecutor
    {
        /// <summary>
        /// Task keeper used for progress and the final state, set by the constructor or replaced
        /// per call. It is dereferenced without a null check once the restore reports progress or
        /// finishes.
        /// </summary>
        private ITaskQueueKeeper TaskKeeper;

        public RestoreDbTaskExecutor( ITaskQueueKeeper taskKeeper = null )
        {
            TaskKeeper = taskKeeper;
        }

        #region IRestoreDbTaskExecutor Members

        public TaskExecutionResult ExecuteRestoreDbTask( RestoreDbTask task, IErrorManager errorManager, ITaskQueueKeeper taskKeeper = null )
        {
            #region Validation

            if( task.RestoringSettings == null )
            {
                throw new NullReferenceException( "task.RestoringSettings" );
            }

            if( task.RestoringSettings.DataFiles == null )
            {
                throw new NullReferenceException( "task.RestoringSettings.DataFiles" );
            }
            #endregion

            // A non-null keeper passed here replaces the stored one for this call and for later
            // ones.
            if( taskKeeper != null )
            {
                TaskKeeper = taskKeeper;
            }

            ConnectionSettings connectionSettings = RestoreDbTask.GetConvertedConnectionSettings( task.ConnectionSettings, task.BackupDateUtc );
            // The converted DataFiles, not the task's raw list, drive the folder creation below.
            RestoringSettings settings = RestoreDbTask.GetConvertedRestoringSettings( task.RestoringSettings, task.BackupDateUtc );

            errorManager.Log( "Database restore: {0}.{1} from {2} file", connectionSettings.Instance, connectionSettings.Database, task.TargetPath );

            if( !File.Exists( task.TargetPath ) )
            {
                string sMsg = string.Format( "File '{0}' was not found.", task.TargetPath );
                errorManager.Log( sMsg );
                UpdateStateOnFail( task.Id, sMsg );
                return new TaskExecutionResult( UniversalTaskStatus.Failed, sMsg );
            }

            string sCheckTargetLoc;
            string sResult;

            // Every target data file's folder is created up front. IoWorker signals failure with a
            // non-empty message, and the first such folder stops the task.
            foreach( BackupFileInfoForRestore item in settings.DataFiles )
            {
                string sFilename = item.GetNewFileName();
                string sIPath = Path.GetDirectoryName( sFilename );

                sResult = IoWorker.CreateFolderIfNotExists( sIPath, false );
                if( !string.IsNullOrEmpty( sResult ) )
                {
                    errorManager.Log( sResult );
                    UpdateStateOnFail( task.Id, sResult );
                    return new TaskExecutionResult( UniversalTaskStatus.Failed, sResult );
                }
            }

            // The viewer is used only to map the revision Guid to its integer ID, and it is
            // disposed before the restore starts.
            DbViewer revbrowser = new DbViewer( task.TargetPath, errorManager );
            int iRevIntId;
            using( revbrowser )
            {
                Revision rev = revbrowser.GetRevision( task.RevisionId );
                if( rev == null )
                {
                    sCheckTargetLoc = string.Format( "Backup created at {0} was not found in file {1}", task.BackupDateUtc.ToLocalTime(), task.TargetPath );
                    errorManager.Log( sCheckTargetLoc );
                    UpdateStateOnFail( task.Id, sCheckTargetLoc );
                    return new TaskExecutionResult( UniversalTaskStatus.Failed, sCheckTargetLoc );
                }
                iRevIntId = rev.ID;
            }

            // The cast requires the caller to pass an ErrorManager. Copying its listeners into a
            // SpyErrorManager lets restore errors still reach them, while HasErrors records
            // whether any occurred.
            var listeners = new System.Collections.Generic.List<IErrorListener>( ((ErrorManager) errorManager).Listeners.ToArray() );
            var errorListener = new SpyErrorManager( listeners.ToArray() );

            ConfigurationRestore config = ConfigurationRestore.CreateRestoreConfiguration( task.TargetPath, iRevIntId, task.RevisionId, task.PassPhrase, connectionSettings, settings );
            var starter = new RestoreStarter( errorListener );

            // Last reported percent, captured by the handler so that the log and the cache are
            // touched only when the integer value changes.
            int iPercents = 0;
            starter.RestoreProgress += ( sender, e ) =>
                                       {
                                           int iNewPercents = 0;
                                           if( e.TotalDataLength > 0 )
                                           {
                                               // Example: 512 of 2048 processed gives 100*512/2048
                                               // = 25. The result is clamped to 0..100, and a zero
                                               // total keeps it at 0.
                                               iNewPercents = (int) ( 100 * e.ProcessedDataLength / e.TotalDataLength );
                                               if( iNewPercents > 100 )
                                               {
                                                   iNewPercents = 100;
                                               }

                                               if( iNewPercents < 0 )
                                               {
                                                   iNewPercents = 0;
                                               }
                                           }

                                           if( iPercents != iNewPercents )
                                           {
                                               iPercents = iNewPercents;
                                               errorManager.Log( "{0}%", iNewPercents );
                                               // Each change marks the cached task InProgress and
                                               // refreshes its visible log with the restore log so
                                               // far.
                                               QueuedTaskInfo o = TaskKeeper.UpdateTaskStateInCache( task.Id, UniversalTaskStatus.InProgress, iNewPercents );
                                               if( o != null )
                                               {
                                                   o.ResultLogMessage = starter.GetRestoreLog( false );
                                                   o.UpdateLog();
                                               }
                                           }
                                       };

            starter.ExecuteRestore( config );

            // With errors, the spy's messages are appended indented and the task ends Failed;
            // otherwise it ends Completed.
            string sLog = starter.GetRestoreLog( errorListener.HasErrors );
            UniversalTaskStatus taskStatus;
            if( errorListener.HasErrors )
            {
                sLog += "\r\n" + TextWorker.AddAsTabbed( errorListener.GetAllErrors().Trim() ) + "\r\n";
                sLog += TextWorker.FormatWithDate( "Restore completed with errors." );
                taskStatus = UniversalTaskStatus.Failed;
            }
            else
            {
                sLog += TextWorker.FormatWithDate( "Restore successfully completed" );
                taskStatus = UniversalTaskStatus.Completed;
            }

            UpdateState( task.Id, sLog );
            return new TaskExecutionResult( taskStatus, sLog );
        }
        #endregion

        /// <summary>
        /// Updates task status to  error state
        /// </summary>
        /// <param name="taskId"> Restore task id </param>
        /// <param name="log"> Restore log </param>
        private void UpdateStateOnFail( int taskId, string log )
        {
            // A dated header line, trimmed of trailing whitespace, goes before the failure
            // message.
            log = TextWorker.FormatWithDate( "Restore completed with errors:" ).TrimEnd() + Environment.NewLine + log;
            UpdateState( taskId, log );
        }

        /// <summary>
        /// Updates task status
        /// </summary>
        /// <param name="taskId"> Restore task id </param>
        /// <param name="log"> Restore log </param>
        private void UpdateState( int taskId, string log )
        {
            // The cache always receives Completed at 100%; the TaskExecutionResult returned by the
            // caller carries the real status.
            QueuedTaskInfo o = TaskKeeper.UpdateTaskStateInCache( taskId, UniversalTaskStatus.Completed, 100 );
            if( o != null )
            {
                o.ResultLogMessage = log;
                o.UpdateLog();
            }
        }
    }

}
