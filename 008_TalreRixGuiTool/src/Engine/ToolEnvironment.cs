/*
 * Connects the main window to a service query executor and handles the tool's environment tasks.
 * Service state change events are moved onto the UI thread, where the GUI is refreshed and an
 * error is shown if the service is stopped or missing. GetDatabases merges the database names read
 * directly from a SQL Server instance with the list the service reports. An update check runs on a
 * worker thread, and its result comes back through the form to a dialog that may launch msiexec.
 * The panel layout and window size are saved on exit and restored on start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using TalreRix.AgentBLL;
using TalreRix.GuiTool.CheckUpdates;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool.Engine
{
    internal class ToolEnvironment
    {
        /// <summary>
        /// Owning main form. Every UI call in this class goes through it, and each handler checks
        /// whether it has been disposed.
        /// </summary>
        internal MainForm P = null;

        public UIStateChanger GuiStateChanger { get; private set; }
        public ServiceQueryExecutor ServiceWrapper { get; private set; }

        public static readonly string AgentServiceName = "sqlcba";
        public static bool CanCheckUpdates = false;

        /// <summary>
        /// Reads the account the agent service runs as from its HKLM service key. The built-in
        /// names LocalSystem, NetworkService and LocalService are matched case-insensitively and
        /// mapped to their NT AUTHORITY forms. Any other value is returned as stored. Any exception
        /// gives an empty string, including the one thrown when the key is absent and OpenSubKey
        /// returns null.
        /// </summary>
        public static string GetSqlCBA_ServiceUser()
        {
            try
            {
                using( RegistryKey appKey = Registry.LocalMachine.OpenSubKey( string.Format( "SYSTEM\\CurrentControlSet\\services\\{0}", AgentServiceName ) ) )
                {
                    string result = (string)appKey.GetValue( "ObjectName", string.Empty );
                    if( string.Compare( result, "LocalSystem", true ) == 0 )
                        return "NT AUTHORITY\\SYSTEM";
                    else if( string.Compare( result, "NetworkService", true ) == 0 )
                        return "NT AUTHORITY\\NETWORK SERVICE";
                    else if( string.Compare( result, "LocalService", true ) == 0 )
                        return "NT AUTHORITY\\LocalService";
                    return result;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// First lists the names read straight from the instance, then overlays the service's list.
        /// A service entry whose name matches case-insensitively replaces the direct entry at the
        /// same index. A service entry with no match is flagged NotFound and appended. Example:
        /// direct [A, B] and service [b, C] give [b, B?]: more exactly, b replaces A only if it
        /// matches A; here b replaces B, giving [A, b, C(NotFound)].
        /// </summary>
        public DatabasesQueryResult GetDatabases( SqlServersInfo instance )
        {
            List<DatabaseInfo> RIOnly_dbs = new List<DatabaseInfo>();

            try
            {
                using( SqlAdapter talreRix = new SqlAdapter( instance ) )
                {
                    talreRix.Open();
                    List<string> names = talreRix.GetDbNames();

                    foreach( string name in names )
                    {
                        DatabaseInfo db = new DatabaseInfo() { 
                            Name = name,
                            InstanceId = instance.Id
                        };
                        RIOnly_dbs.Add( db );
                    }
                }
            }
            catch( System.Data.SqlClient.SqlException ex )
            {
                TalreRix.RepositoryBLL.Utils.ExceptionResult res = TalreRix.RepositoryBLL.Utils.ExceptionProcessing.GetFriendlyMessage( ex );
                if( res.NeedSendReport )
                    throw ex;

                return new DatabasesQueryResult() { Error = res.Message };
            }

            DatabasesQueryResult evvoliaDbs = ServiceWrapper.GetDatabases( instance );
            // A service error is returned as it is, so the names read directly from the instance
            // are dropped.
            if( !string.IsNullOrEmpty( evvoliaDbs.Error ) )
                return evvoliaDbs;

            DatabaseInfo db2;
            bool found;
            foreach( DatabaseInfo db in evvoliaDbs.Databases )
            {
                found = false;
                for( int i = 0; i < RIOnly_dbs.Count; i++ )
                {
                    db2 = RIOnly_dbs[i];
                    if( string.Compare( db.Name, db2.Name, true ) != 0 )
                        continue;

                    found = true;
                    int index = RIOnly_dbs.IndexOf( db2 );
                    RIOnly_dbs.RemoveAt( index );
                    RIOnly_dbs.Insert( index, db );
                    break;
                }
                if( !found )
                {
                    db.NotFound = true;
                    RIOnly_dbs.Add( db );
                }
            }

            return new DatabasesQueryResult() {
                Databases = RIOnly_dbs.ToArray()
            };
        }


        /// <summary>
        /// ServiceWrapper must exist before UIStateChanger, which receives it. The handler is
        /// attached last, once both properties are set.
        /// </summary>
        public ToolEnvironment( MainForm p )
        {
            P = p;
            ServiceWrapper = new ServiceQueryExecutor();
            GuiStateChanger = new UIStateChanger( P, ServiceWrapper );

            ServiceWrapper.ServiceStateChanged += new EventHandler( ServiceWrapper_ServiceStateChanged );
        }

        /// <summary>
        /// The event may be raised off the UI thread. Invoke runs ChangeGuiState synchronously on
        /// the form's thread.
        /// </summary>
        void ServiceWrapper_ServiceStateChanged( object sender, EventArgs e )
        {
            if( P == null || P.IsDisposed )
                return;
            if( P.InvokeRequired )
                P.Invoke( (MethodInvoker)delegate()
                {
                    ChangeGuiState();
                } );
            else
                ChangeGuiState();
        }

        private void ChangeGuiState()
        {
            if( P.IsDisposed )
                return;
            GuiStateChanger.UpdateGuiState();
            // The GUI is refreshed for every state. Only NotRunning and NotInstalled also close
            // the waiting splash and show a modal error.
            if( ServiceWrapper.State == ServiceState.NotRunning ||
                ServiceWrapper.State == ServiceState.NotInstalled )
            {
                    string msg = ServiceWrapper.State == ServiceState.NotRunning ? 
                        "GalviRen Backup Agent service is not running. Please run the service." : 
                        "GalviRen Backup Agent service is not installed on the computer. You can only restore previously created backups.";
                    
                    P.waitingSplash.Deactivate();
                    MsgBox.ShowError( P, msg );
            }
        }

        /// <summary>
        /// Closes the main form if it has a handle, then starts msiexec with /i and /qb (install
        /// with basic UI) on the given package. The working directory is the temp folder. The
        /// process is not waited on.
        /// </summary>
        internal void UpdateSoftware( string filename )
        {
            if( !P.IsDisposed && P.IsHandleCreated )
                P.Close();

            Process prc = new Process();
            prc.StartInfo.FileName = "msiexec.exe";
            prc.StartInfo.WorkingDirectory = Path.GetTempPath();
            prc.StartInfo.Arguments =  string.Format( "/i \"{0}\" /qb", filename );
            prc.StartInfo.UseShellExecute = false;
            prc.Start();
        }

        internal void CheckUpdates()
        {
            StartupCheckUpdates( EUpdateCheckType.SilentCheck, ECheckUpdateFrequency.Daily );
        }

        #region Check Updates

        Thread threadCheckUpdates;
        UpdateChecker UpdatesChecker;

        /// <summary>
        /// Nothing is done while the static CanCheckUpdates flag is false, which is its initial
        /// value. Each call replaces UpdatesChecker, which the worker thread and the finish
        /// callback read. The check type is returned at once, without waiting for the thread.
        /// </summary>
        public EUpdateCheckType StartupCheckUpdates( EUpdateCheckType checkType, ECheckUpdateFrequency checkFrequency )
        {
            if( !CanCheckUpdates )
                return EUpdateCheckType.NoCheck;

            UpdatesChecker = new UpdateChecker( checkFrequency, checkType, this.ServiceWrapper );

            var needCheck = UpdatesChecker.NeedCheckUpdates();
            if( needCheck )
            {
                threadCheckUpdates = new Thread( new ThreadStart( check_updates_func ) );
                threadCheckUpdates.Start();
            }

            return UpdatesChecker.CheckType;
        }

        /// <summary>
        /// Runs on the worker thread. Any exception from DoIt ends the check silently. The result
        /// is handed to the UI thread only when the form still has a handle and is not disposed.
        /// </summary>
        void check_updates_func()
        {
            var p = this.P;
            if( p == null )
                return;

            try
            {
                if( UpdatesChecker != null )
                    UpdatesChecker.DoIt( false );
            }
            catch
            {
                return;
            }

            if( p == null || p.IsHandleCreated == false || p.IsDisposed )
                return;

            p.Invoke( (MethodInvoker)delegate { on_finish_updates_check(); } );
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. When the user chooses to install, UpdateSoftware
        /// closes the form and starts the downloaded setup file.
        /// </summary>
        void on_finish_updates_check()
        {
            if( UpdatesChecker == null )
                return;

            if( UpdatesChecker.NeedUpdate )
            {
                using( CheckUpdatesForm dlg = new CheckUpdatesForm( ServiceWrapper ) )
                {
                    dlg.ShowDialog_ReadyToInstall( P, UpdatesChecker );
                    if( dlg.InstallUpdatesNow )
                    {
                        UpdateSoftware( dlg.SetupFileName );
                    }
                }
            }
        }
        #endregion


        #region Save & load regestry

        /// <summary>
        /// The panel layout goes to PanelsLayout.xml in the local app data folder. The window state
        /// goes to the user's registry key. Width and height are written only when the window is
        /// not maximized, so the last normal size is kept. Any exception is reported rather than
        /// thrown.
        /// </summary>
        public void SaveDataToReg()
        {
            try
            {
                string fileName = Path.Combine( AppInfo.AppDataLocal, "PanelsLayout.xml" );
                P.MA.SaveLayoutToXml( fileName );

                using( RegistryKey key = RegistryWorker.Instance.GetRegistryKeyForUser() )
                {
                    if( key == null )
                        return;

                    bool isMax = P.WindowState == FormWindowState.Maximized;
                    key.SetValue( "mainform_maximized", isMax );
                    if( !isMax )
                    {
                        key.SetValue( "mainform_width", P.Size.Width );
                        key.SetValue( "mainform_height", P.Size.Height );
                    }
                }
            }
            catch( Exception ex )
            {
                ExceptionManager.TrySendReport( ex, false );
            }
        }

        public void LoadDataFromReg()
        {
            try
            {
                string fileName = Path.Combine( AppInfo.AppDataLocal, "PanelsLayout.xml" );
                // A layout in which any XtraBounds property has Width=0 or Height=0 is not
                // restored. The early return also skips restoring the window size and state below.
                if( File.Exists( fileName ) )
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load( fileName );
                    XmlNodeList list = doc.SelectNodes( "//XtraSerializer//property[@name=\"XtraBounds\"]" );
                    foreach( XmlNode node in list )
                        if( node.InnerText.Contains( "Width=0" ) || node.InnerText.Contains( "Height=0" ) )
                            return;
                    P.MA.RestoreLayoutFromXml( fileName );
                }

                using( RegistryKey key = RegistryWorker.Instance.GetRegistryKeyForUser() )
                {
                    // When no values are stored, the window opens maximized. An unmaximized window
                    // with no saved size falls back to 682 by 391.
                    bool isMax = RegistryWorker.Instance.GetBoolValue( key, "mainform_maximized", true );
                    if( !isMax )
                    {
                        P.WindowState = FormWindowState.Normal;
                        P.Size = new System.Drawing.Size( RegistryWorker.Instance.GetInt( key, "mainform_width", 682 ), 
                                    RegistryWorker.Instance.GetInt( key, "mainform_height", 391 ) );
                    }
                    else
                    {
                        P.WindowState = FormWindowState.Maximized;
                    }
                }
            }
            catch( Exception ex )
            {
                ExceptionManager.TrySendReport( ex, false );
            }
        }

        #endregion

    }
}
