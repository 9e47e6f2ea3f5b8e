/*
 * Carries out tasks that work on SQL Server or on downloaded .talrerix files, returning a
 * TaskExecutionResult and logging through the IErrorManager. Script execution captures CHECKDB
 * summary lines from the server's info messages as the result text. Both delete paths open a
 * DbViewer on a file to list the revisions it restores from. Files in that revision chain are then
 * either deleted along with the target or kept while older files are pruned.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public static class SharedCommonTaskExecutor
    {
        public static TaskExecutionResult ExecuteRunSqlTask( RunSqlScriptTask task, IErrorManager errorManager )
        {
            string sConnString = task.ConnectionSettings.GetSqlConnectionString();
            errorManager.Log( "Executing: {0}", task.SqlScript );

            const string SCheckdbStart = "CHECKDB found ";
            var sbLog = new StringBuilder();

            using( var spConnection = new SqlConnection( sConnString ) )
            {
                // The handler is attached before Open and execution. Each info message is logged
                // whole, then split into lines, and only lines with the CHECKDB marker go into the
                // result.
                spConnection.InfoMessage += ( sender, e ) =>
                                            {
                                                errorManager.Log( e.Message );
                                                var aMsgs = e.Message.Split( new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries );
                                                foreach( string sMsg in aMsgs )
                                                {
                                                    if( sMsg.Contains( SCheckdbStart ) )
                                                    {
                                                        sbLog.AppendLine( sMsg );
                                                    }
                                                }
                                            };
                spConnection.Open();
                using( var spCommand = new SqlCommand( task.SqlScript, spConnection ) )
                {
                    // Zero means no timeout, so long scripts are not cut off.
                    spCommand.CommandTimeout = 0;
                    spCommand.ExecuteNonQuery();
                }
            }
            errorManager.Log( "Done.\r\n" );

            // The result text is empty when no CHECKDB line was seen.
            return new TaskExecutionResult( UniversalTaskStatus.Completed, sbLog.ToString() );
        }

        public static TaskExecutionResult ExecuteDeleteFileTask( DeleteFileTask task, IErrorManager errorManager )
        {
            string sResultMessage;
            if( File.Exists( task.TargetPath ) )
            {
                List<RevisionForRestore> revs;
                using( var revbrowser = new DbViewer( task.TargetPath, errorManager ) )
                {
                    // Revisions the target restores from; each existing file they name is deleted
                    // as well.
                    revs = revbrowser.GetRevisionsForRestore( task.TargetPath, 1, true, false );
                }

                bool bFilesFound = false;
                if( revs != null )
                {
                    // More than one revision only switches the result to the plural message.
                    bFilesFound = revs.Count > 1;
                    foreach( RevisionForRestore revision in revs )
                    {
                        if( File.Exists( revision.FileName ) )
                        {
                            errorManager.Log( "Trying to delete the {0} file...", revision.FileName );
                            File.Delete( revision.FileName );
                            errorManager.Log( "Done.\r\n" );
                        }
                    }
                }

                // Checked again because the target may be among the revision files just deleted.
                if( File.Exists( task.TargetPath ) )
                {
                    errorManager.Log( "Trying to delete the {0} file...", task.TargetPath );
                    File.Delete( task.TargetPath );
                    errorManager.Log( "Done.\r\n" );
                }

                string sTargetDir = Path.GetDirectoryName( task.TargetPath );
                // The folder is removed only when nothing at all, file or subfolder, remains in
                // it.
                bool bNeedDelete = ( new DirectoryInfo( sTargetDir ).GetFileSystemInfos().Length == 0 );
                if( bNeedDelete )
                {
                    IoWorker.DeleteFolder( sTargetDir, false );
                }
                sResultMessage = bFilesFound ? "Downloaded files were successfully deleted." : "Downloaded file was successfully deleted.";
            }
            else
            {
                errorManager.Log( "Trying to delete the {0} file...", task.TargetPath );
                errorManager.Log( "File was not found.\r\n" );
                // A missing target still completes the task, with an empty message.
                sResultMessage = string.Empty;
            }
            return new TaskExecutionResult( UniversalTaskStatus.Completed, sResultMessage );
        }

        /// <summary>
        /// Deletes older .talrerix files in the same folder that the last active file's revision chain
        /// does not reference; any unexpected error fails the task.
        /// </summary>
        public static TaskExecutionResult ExecuteDeleteUnusedDownloadFileTask( string lastActiveFile, IErrorManager errorManager )
        {
            try
            {
                var fiLast = new FileInfo( lastActiveFile );
                if( !fiLast.Exists )
                {
                    // Without a last file there is nothing to compare against, so the task
                    // completes with no message.
                    return new TaskExecutionResult( UniversalTaskStatus.Completed, string.Empty );
                }

                List<RevisionForRestore> revs;
                using( var revbrowser = new DbViewer( fiLast.FullName, errorManager ) )
                {
                    revs = revbrowser.GetRevisionsForRestore( fiLast.FullName, 1, true, false ); //know about last rev
                }

                // Only .talrerix files in the same folder as the last active file are candidates.
                var files = fiLast.Directory.GetFiles( "*.talrerix" );

                foreach( FileInfo fi in files )
                {
                    // Comparisons ignore case, so the last file itself and any file the revision
                    // chain names are kept whatever their path casing.
                    if( string.Compare( fi.FullName, fiLast.FullName, true ) != 0 )
                    {
                        // Only files created before the last active file are considered; newer
                        // ones are left alone.
                        if( fi.CreationTimeUtc < fiLast.CreationTimeUtc )
                        {
                            bool bNeedDelete = true;
                            foreach( RevisionForRestore rev in revs )
                            {
                                if( string.Compare( fi.FullName, rev.FileName, true ) == 0 )
                                {
                                    bNeedDelete = false;
                                    break;
                                }
                            }

                            if( bNeedDelete )
                            {
                                errorManager.Log( "Trying to delete the {0} file...", fi.FullName );
                                // A failed delete is recorded as an error but stops neither the
                                // loop nor the task, and the result message still reports success.
                                try
                                {
                                    File.Delete( fi.FullName );
                                    errorManager.Log( "Done.\r\n" );
                                }
                                catch( System.Exception ex )
                                {
                                    errorManager.AddError( ex );
                                }
                            }
                        }
                    }
                }

                string sResultMessage = "Downloaded files were successfully deleted.";
                return new TaskExecutionResult( UniversalTaskStatus.Completed, sResultMessage );
            }
            catch( System.Exception ex )
            {
                errorManager.AddError( ex );
                return new TaskExecutionResult( UniversalTaskStatus.Failed, ex.Message );
            }
        }
    }
}
