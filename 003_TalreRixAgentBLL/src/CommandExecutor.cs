/*
 * Runs agent console commands on worker threads, at most MAX_WORK_THREADS asynchronous ones at a
 * time, and queues the rest. Execute screens a command through CanExecute, then either runs it on
 * a thread it joins (sync commands and ListCommands) or starts or queues it. Each worker runs Do,
 * which wraps AdminConsole.ExecuteActions with revision bookkeeping before and after, then removes
 * itself from Workers and starts the next queued command. Workers and QueueTasks are shared across
 * threads, and every access to them, and to revision records in settings, happens under the static
 * locker. Cancel aborts a running worker or drops a queued command.
 */
using System.Collections.Generic;
using System.Threading;
using TalreRix.SharedLocalBLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.AgentBLL.BackupDB.Configurations;

namespace TalreRix.AgentBLL
{
    class CommandExecutor
    {
        /// <summary>
        /// Static, so it is shared by every CommandExecutor instance, while Workers and QueueTasks
        /// belong to each instance.
        /// </summary>
        private static object locker = new object( );
        /// <summary>
        /// Public and mutable; Execute compares it to Workers.Count to decide between starting an
        /// async command and queuing it. With 2 and two commands already in Workers, a third async
        /// command is enqueued.
        /// </summary>
        public static int MAX_WORK_THREADS = 2;
        /// <summary>
        /// Commands waiting for a free worker, served in FIFO order by DoNextTask; not readonly
        /// because Cancel replaces it.
        /// </summary>
        private Queue<BaseConfiguration> QueueTasks;
        /// <summary>
        /// Maps each registered command to the thread running it; its count is the number of busy
        /// slots, and AlreadyRunning and DbIsLock both scan its keys.
        /// </summary>
        Dictionary<BaseConfiguration, Thread> Workers = new Dictionary<BaseConfiguration, Thread>( );
        private readonly IErrorManager _ErrorManager;
        private readonly SettingsStorage _Settings;

        public CommandExecutor( IErrorManager errorManager, SettingsStorage settings )
        {
            QueueTasks = new Queue<BaseConfiguration>( );
            _ErrorManager = errorManager;
            _Settings = settings;
        }

        #region Определение возможности выполнения

        /// <summary>
        /// The duplicate check runs before the storage lock check, so a command that is both
        /// already running and blocked gets the 'already running' message. Refusals come back as
        /// text, not exceptions.
        /// </summary>
        bool CanExecute( BaseConfiguration cfg, out string error )
        {
            error = string.Empty;

            if ( AlreadyRunning( cfg ) )
            {
                error = "Эта команда уже выполняется, дождитесь ее окончания.[msg]";
                return false;
            }
            if ( DbIsLock( cfg ) )
            {
                error = "Эта команда сейчас не может быть выполнена, т.к. хранилище занято другой операцией.[msg]";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two commands clash when their OperationType matches and their StorageFile names are
        /// equal ignoring case, e.g. "D:\Store.db" and "d:\store.DB". Queued commands count too, so
        /// a second identical request is refused even before the first one starts.
        /// </summary>
        bool AlreadyRunning( BaseConfiguration cmd )
        {
            lock ( locker )
            {
                // операция не блокирует выполнение, пропускаем
                if (cmd.OperationType == OperationType.ListCommands )
                    return false;

                // нет выполняющихся задач - можем идти дальше
                if ( Workers.Count == 0 )
                    return false;

                // смотрим выполняющиеся
                foreach ( BaseConfiguration item in Workers.Keys )
                {
                    if ( item.OperationType == cmd.OperationType
                        && string.Compare( item.StorageFile, cmd.StorageFile, true ) == 0 )
                        return true;
                }

                // смотрим в очереди
                foreach ( BaseConfiguration item in QueueTasks )
                {
                    if ( item.OperationType == cmd.OperationType
                        && string.Compare( item.StorageFile, cmd.StorageFile, true ) == 0 )
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any command, ListCommands included, is refused while an ApplyCopies on the same storage
        /// file (compared ignoring case) is running or waiting in the queue.
        /// </summary>
        private bool DbIsLock( BaseConfiguration cmd )
        {
            lock ( locker )
            {
                // нет выполняющихся задач - можем идти дальше
                if ( Workers.Count == 0 )
                    return false;

                // смотрим выполняющиеся
                foreach ( BaseConfiguration worker in Workers.Keys )
                {
                    if ( worker.OperationType == OperationType.ApplyCopies 
						&& string.Compare( cmd.StorageFile, worker.StorageFile, true ) == 0 )
                        return true;
                }

                // смотрим в очереди
                foreach ( BaseConfiguration queueItem in QueueTasks )
                {
                    if ( queueItem.OperationType == OperationType.ApplyCopies 
						&& string.Compare( cmd.StorageFile, queueItem.StorageFile, true ) == 0 )
                        return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Returns the text shown to the user: the command's own output for synchronous runs,
        /// otherwise its introduction, with a queue notice added when no slot is free.
        /// </summary>
        public string Execute( BaseConfiguration cmd )
        {
            // SetupOption skips the running and lock checks and runs on the calling thread.
            if (cmd.OperationType == OperationType.SetupOption)
                return ExecuteSetupOption((ConfigurationForSetupOption)cmd);

            string error;
            if ( !CanExecute( cmd, out error ) )
                return error;

            // Sync commands and ListCommands run on a new thread that the caller joins, so this
            // call blocks until Do has set task.Result.
            if ( cmd.Sync || cmd.OperationType == OperationType.ListCommands  )
            {
                Thread thread = new Thread( Do );
                // ListCommands is never added to Workers, so it takes no slot, is invisible to the
                // checks above and cannot be cancelled. Other sync commands are added without
                // checking MAX_WORK_THREADS.
                if ( cmd.OperationType != OperationType.ListCommands )
                {
                    lock ( locker )
                    {
                        Workers.Add( cmd, thread );
                    }
                }

                Task task = new Task( cmd );
                thread.Start( task );
                thread.Join( );

                return task.Result;
            }
            Thread asyncThread;
            Task asyncTask;
            string result;
            lock ( locker )
            {
                // Counting, registering and starting under one lock keeps the slot count
                // consistent with concurrent Execute calls and with DoNextTask.
                if ( Workers.Count < MAX_WORK_THREADS )
                {
                    asyncThread = new Thread( Do );
                    Workers.Add( cmd, asyncThread );

                    asyncTask = new Task( cmd );
                    asyncThread.Start( asyncTask );

                    result = cmd.CommandIntroduction;
                }
                else
                {
                    QueueTasks.Enqueue( cmd );
                    result = cmd.CommandIntroduction + "\nКоманда поставлена в очередь выполнения.[msg]";
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one setting from the command's Value. An unknown option throws
        /// NotImplementedException whose message is the option's numeric value.
        /// </summary>
        private string ExecuteSetupOption( ConfigurationForSetupOption cmd )
        {
            switch ( cmd.Option )
            {
                case OptionForSetup.Login:
                    _Settings.Login = cmd.Value;
                    break;
                case OptionForSetup.Password:
                    _Settings.Password = cmd.Value;
                    break;
                case OptionForSetup.AuthenticationServiceURL:
                    _Settings.AuthenticationServiceURL = cmd.Value;
                    break;
                default:
                    throw new System.NotImplementedException( ( (int)cmd.Option ).ToString() );
            }

            return cmd.CommandIntroduction;
        }

        #region Do

        /// <summary>
        /// Thread body for every command. It receives the Task passed to Thread.Start and leaves
        /// the command's output in Task.Result.
        /// </summary>
        void Do( object args )
        {
            Task oTaskState = (Task)args;
            StringOutputListener oListener = new StringOutputListener( );
            // Each worker has an error manager of its own with the executor's listeners, so
            // commands running alongside neither clear nor add to each other's errors.
            IErrorManager oErrorManager = new ErrorManager( ( (ErrorManager)_ErrorManager ).Listeners.ToArray( ) );
            AdminConsole oAdminConsole = new AdminConsole( oTaskState.Cmd, oErrorManager, oListener );

            oErrorManager.Clear( );

            try
            {
                BeforeExecute( oTaskState, oErrorManager );
                oAdminConsole.ExecuteActions( );
                AfterExecute( oTaskState, oListener, oErrorManager );
            }
            catch ( System.Exception )
            {
                // Exceptions are swallowed here. A result already stored by AfterExecute is kept;
                // otherwise whatever the listener has captured so far becomes the result.
                if ( oTaskState.Result == null )
                    oTaskState.Result = oListener.ReadAll( );
            }
            finally
            {
                // Removes the entry only if it still maps to this thread, so a newer registration
                // of the same command on another thread is left in place.
                lock ( locker )
                {
                    Thread oCurrent;
                    if ( Workers.TryGetValue( oTaskState.Cmd, out oCurrent ) && oCurrent == Thread.CurrentThread )
                        Workers.Remove( oTaskState.Cmd );
                }

                // Runs in finally, so a freed slot is refilled from the queue whether the command
                // succeeded or threw.
                DoNextTask( );
            }
        }

        /// <summary>
        /// Only an ApplyCopies server command whose ChainNodes flags include DiffDbase gets a
        /// revision record.
        /// </summary>
        void BeforeExecute( Task oTaskState, IErrorManager oErrorManager )
        {
			if ( ( oTaskState.Cmd is ConfigurationForServer ) && oTaskState.Cmd.OperationType == OperationType.ApplyCopies
				&& ( ( ( oTaskState.Cmd as ConfigurationForServer ).ChainNodes & ServerActions.DiffDbase ) == ServerActions.DiffDbase ) )
			{
				RegisterNewRevision( oTaskState, oErrorManager );
			}
        }

        /// <summary>
        /// Adds an in-progress local revision record before the backup runs; UpdateRevisionInfo
        /// later finds it by storage file and completes it.
        /// </summary>
        private void RegisterNewRevision( Task oTaskState, IErrorManager oErrorManager )
        {
            ConfigurationForServer configurationForServer = (ConfigurationForServer)oTaskState.Cmd;

            // привести к нужному формату имя сервера
            string sInstance = string.IsNullOrEmpty( configurationForServer.Instance ) ? ( System.Environment.MachineName ) : ( InstanceNameWorker.GetProccessedLongInstanceName( configurationForServer.Instance ) );

            // подготовим запись
            SharedLocalBLL.DAL.LocalRevisionInfo lri = new SharedLocalBLL.DAL.LocalRevisionInfo( );
            lri.FileName = configurationForServer.StorageFile;
            // Placeholder; UpdateRevisionInfo writes the real GUID once the backup finishes.
            lri.Guid = System.Guid.Empty;
            lri.NeedUpload = configurationForServer.NeedUpload;
            lri.BackupStatus = BackupStatus.InProgress;
            lri.UploadStatus = UploadStatus.None;

            lri.Instance = sInstance;
            lri.Database = configurationForServer.Database;
            lri.StartCreateTS = new RepositoryBLL.Utils.DateTimeController( System.DateTime.Now );
            lri.FinishCreateTS = new RepositoryBLL.Utils.DateTimeController( );
            lri.StartUploadTS = new RepositoryBLL.Utils.DateTimeController( );
            lri.FinishUploadTS = new RepositoryBLL.Utils.DateTimeController( );
            lri.PassPhrase = configurationForServer.PassPhrase;
            // Local offset from UTC in ticks, e.g. UTC+3 gives 3 × 36,000,000,000 =
            // 108,000,000,000.
            lri.TimeZoneOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset( System.DateTime.Now).Ticks;
            // добавляем запись в задачу
            lock ( locker )
            {
                // Settings are shared by all worker threads, so revision registration is
                // serialized on the same lock.
                _Settings.RevRegistrator.StartCreateRevision_By_Console( lri );
            }
        }

        /// <summary>
        /// Captures the output first, then frees the command's slot before the revision update, so
        /// the command stops blocking new ones while its record is finalized.
        /// </summary>
        void AfterExecute( Task oTaskState, StringOutputListener oListener, IErrorManager oErrorManager )
        {
            oTaskState.Result = oListener.ReadAll( );
            lock ( locker )
            {
                if ( Workers.ContainsKey( oTaskState.Cmd ) )
                    Workers.Remove( oTaskState.Cmd );
            }

			if ( ( oTaskState.Cmd is ConfigurationForServer ) && oTaskState.Cmd.OperationType == OperationType.ApplyCopies
				&& ( ( ( oTaskState.Cmd as ConfigurationForServer ).ChainNodes & ServerActions.DiffDbase ) == ServerActions.DiffDbase ) )
            {
                UpdateRevisionInfo( oTaskState, oErrorManager );
            }
        }


        /// <summary>
        /// Completes the in-progress record. On success it reads the GUID and sizes from the
        /// storage file; if the error manager has errors it records a failed backup.
        /// </summary>
        private void UpdateRevisionInfo( Task oTaskState, IErrorManager oErrorManager )
        {
            ConfigurationForServer configurationForServer = (ConfigurationForServer)oTaskState.Cmd;

            // по имени собрать данные о ревизии
            System.Guid guid;
            long revisionSize;
            long backupSize;
            bool needUpload;
            BackupStatus backupStatus;
            UploadStatus uploadStatus;

            // если нет ошибок...
            if ( !oErrorManager.HasErrors )
            {
                using ( RepositoryBLL.DbViewer dbViewer = new RepositoryBLL.DbViewer( configurationForServer.StorageFile, oErrorManager ) )
                {
                    List<RepositoryBLL.Domain.Revision> revisions = dbViewer.GetRevisions( );

                    // если данные получить не удалось...
                    if ( ( revisions == null ) || ( revisions.Count == 0 ) )
                        throw new System.ArgumentNullException( "revisions" );

                    // Takes the last entry of the list returned by GetRevisions, and reads its
                    // backup size from that revision's header.
                    RepositoryBLL.Domain.Revision revInfo = revisions[ revisions.Count - 1 ];
                    guid = revInfo.GUID;
                    revisionSize = revInfo.Length;
                    RepositoryBLL.RepoSections.RevHeader revHeader = dbViewer.GetRevisionInfo( guid );
                    backupSize = revHeader.BackupSize;
                }

                needUpload = configurationForServer.NeedUpload;
                backupStatus = BackupStatus.Success;
                // A revision that still needs uploading starts at UploadStatus.None; one that does
                // not is marked Success right away.
                uploadStatus = configurationForServer.NeedUpload ? UploadStatus.None : UploadStatus.Success;
            }
            else
            {
                // создаем ревизию с новым GUID
                guid = System.Guid.NewGuid( );

                // A failed backup is stored with zero sizes, no pending upload and upload status
                // Success.
                needUpload = false;
                backupStatus = BackupStatus.Fail;
                uploadStatus = UploadStatus.Success;

                revisionSize = 0;
                backupSize = 0;
            }

            // сделать запись в локальной БД
            lock ( locker )
            {
                // Finds the record that RegisterNewRevision added, looked up by storage file.
                SharedLocalBLL.DAL.LocalRevisionInfo found_lri = _Settings.Revisions.GetBackupInprogressRevision( configurationForServer.StorageFile );
                found_lri.FinishCreateTS = new RepositoryBLL.Utils.DateTimeController( System.DateTime.Now );
                found_lri.Guid = guid;

                found_lri.BackupStatus = backupStatus;
                found_lri.NeedUpload = needUpload;
                found_lri.UploadStatus = uploadStatus;

                found_lri.RevisionSize = revisionSize;
                found_lri.BackupSize = backupSize;

                _Settings.Revisions.MarkRevisionAsBackupEnd( found_lri );
            }
        }

        #region DoNextTask

        /// <summary>
        /// Each finishing worker starts at most one queued command, in FIFO order. Adding to
        /// Workers before Start, under the lock, keeps the new slot visible to concurrent Execute
        /// calls.
        /// </summary>
        void DoNextTask( )
        {
            lock ( locker )
            {
                if ( QueueTasks.Count == 0 )
                    return;

                BaseConfiguration cmdNext = QueueTasks.Dequeue( );
                Thread thread = new Thread( Do );
                Workers.Add( cmdNext, thread );

                Task task = new Task( cmdNext );
                thread.Start( task );
            }
        }

        #endregion

        #endregion

        #region Cancel

        /// <summary>
        /// A running command's thread is aborted and dropped from Workers; its revision cleanup
        /// does not run, but the aborted worker still starts the next queued command.
        /// </summary>
        public void Cancel( BaseConfiguration cmd )
        {
            lock ( locker )
            {
                if ( Workers.ContainsKey( cmd ) )
                {
                    Workers[ cmd ].Abort( );
                    Workers.Remove( cmd );
                }
                else if ( QueueTasks.Contains( cmd ) )
                {
                    // Queue has no removal by item, so it is rebuilt from a list with the first
                    // matching entry removed, keeping the others in order.
                    List<BaseConfiguration> newTasks = new List<BaseConfiguration>( QueueTasks );
                    newTasks.Remove( cmd );
                    QueueTasks = new Queue<BaseConfiguration>( newTasks );
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// Carries a command to its worker thread and the output back; for sync commands Execute reads
    /// Result only after Join.
    /// </summary>
    class Task
    {
        public readonly BaseConfiguration Cmd;
        public string Result;
        
        public Task(BaseConfiguration cmd)
        {
            Cmd = cmd;
        }
    }
}
