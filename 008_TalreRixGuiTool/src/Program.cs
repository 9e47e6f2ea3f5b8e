/*
 * Starts the GUI as a single instance, guarded by a named mutex. A second copy only shows an
 * "already running" message. Handlers for UI-thread and unhandled AppDomain exceptions both send
 * an error report. The first /h: and /w: arguments are passed to MainForm, and /throwexception
 * raises a test exception.
 */
using System.Windows.Forms;
using TalreRix.GuiTool.Engine;
using System.Threading;
using TalreRix.RepositoryBLL;
using System;
using TalreRix.SharedLocalBLL;
using TalreRix.GuiTool;
using Microsoft.Win32;

namespace TalreRix.GuiTool
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main( string[] args )
        {
            // WaitOne with a zero timeout returns at once. It is true only if this process got the
            // mutex.
            if( _AppMutex.WaitOne( 0, false ) )
            {
                Application.ThreadException += new ThreadExceptionEventHandler( OnThreadException );
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler( ErrFunction );

                // -1 means "not given". An argument is taken only while its value is still -1, so
                // the first /h: or /w: wins. A failed TryParse stores 0.
                int windowState = -1, height = -1;
                for( int i = 0; i < args.Length; ++i )
                {
                    string str = args[i].ToLower();

                    if( str.StartsWith( "/h:" ) && height == -1 && str.Length > 3 )
                    {
                        int.TryParse( str.Substring( 3 ), out height );
                        continue;
                    }
                    else if( str.StartsWith( "/w:" ) && windowState == -1 && str.Length > 3 )
                    {
                        int.TryParse( str.Substring( 3 ), out windowState );
                        continue;
                    }
                    else if( string.Compare( str, "/throwexception", true ) == 0 )
                    {
                        // This is thrown before Application.Run, so it reaches the AppDomain
                        // handler rather than ThreadException.
                        throw new Exception( "Test Exception" );
                    }
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault( false );
                Application.Run( new MainForm( windowState, height ) );
            }
            else
            {
                MsgBox.ShowInformation( null, "GalviRen Backup Free is already running." );
            }
        }

        private static void OnThreadException( object sender, ThreadExceptionEventArgs t )
        {
            ProcessException( t.Exception );
        }

        /// <summary>
        /// TargetInvocationException and ThreadAbortException are ignored. Every other unhandled
        /// exception is reported.
        /// </summary>
        private static void ErrFunction( object o, UnhandledExceptionEventArgs e )
        {
            if( e.ExceptionObject is System.Reflection.TargetInvocationException )
                return;
            if( e.ExceptionObject is System.Threading.ThreadAbortException )
                return;
            ProcessException( (Exception)e.ExceptionObject );
        }

        private static void ProcessException( Exception ex )
        {
            try
            {
                ExceptionManager.TrySendReport( ex, true, string.Empty );
            }
            catch { } // !!! reporter could crash here because of sending failure  and so on
        }

        /// <summary>
        /// Singleton start toolguy 
        /// </summary>
        static Mutex _AppMutex = new Mutex( false, "MYAPP" );
    }
}
