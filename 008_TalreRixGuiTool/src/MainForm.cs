using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using TalreRix.GuiTool.CheckUpdates;
using TalreRix.GuiTool.Engine;
using TalreRix.GuiTool.Forms;
using TalreRix.GuiTool.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TenTec.Windows.iGridLib;

namespace TalreRix.GuiTool
{
    /// <summary>
    /// The main window: menu, toolbar and the dashboard (MA). It fills the server tree from the
    /// agent, shows the selected server or database, and opens the wizards and forms.
    /// </summary>
    public partial class MainForm : Form
    {
        #region Fields

        internal ToolEnvironment Env;

        /// <summary>
        /// The /w: and /h: arguments; -1 means not given.
        /// </summary>
        private readonly int _WindowState;
        private readonly int _Height;

        /// <summary>
        /// Set while the server list has not been read from the agent since the start, a failed
        /// call or Start Service; the refresh timer reads it again once the agent answers.
        /// </summary>
        private bool _NeedRefreshInstances = true;

        /// <summary>
        /// Server nodes whose databases are being read on a worker thread.
        /// </summary>
        private readonly List<TreeNode> _LoadingNodes = new List<TreeNode>();

        /// <summary>
        /// Database to select again once its server's databases are loaded after a refresh.
        /// </summary>
        private string _PendingInstanceName;
        private string _PendingDbName;

        #endregion

        #region Constructor

        public MainForm(int windowState, int height)
        {
            InitializeComponent();

            _WindowState = windowState;
            _Height = height;
            Text = AppInfo.Name;

            Env = new ToolEnvironment(this);
            Application.AddMessageFilter(new MouseWheelDispatcher(this));
            waitingSplash.SetDisabledControls(new Control[] { menuStrip, toolStrip, MA });

            LinkHandlers();
        }

        private void LinkHandlers()
        {
            Load += new EventHandler(MainForm_Load);
            Shown += new EventHandler(MainForm_Shown);
            FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            timerRefresh.Tick += new EventHandler(timerRefresh_Tick);

            menuItemAddInstance.Click += new EventHandler(addInstance_Click);
            barButtonAddSqlServer.Click += new EventHandler(addInstance_Click);
            MA.instancesControl.menuItemEditInstance.Click += new EventHandler(editInstance_Click);

            menuItemBackup.Click += new EventHandler(backup_Click);
            barButtonBackup.Click += new EventHandler(backup_Click);
            MA.instancesControl.menuItemBackup.Click += new EventHandler(backup_Click);

            menuItemRestore.Click += new EventHandler(restore_Click);
            barButtonRestore.Click += new EventHandler(restore_Click);
            MA.instancesControl.menuItemRestore.Click += new EventHandler(restore_Click);

            menuItemSchedule.Click += new EventHandler(schedule_Click);
            barButtonSchedule.Click += new EventHandler(schedule_Click);
            MA.instancesControl.menuItemRunScheduleWizard.Click += new EventHandler(schedule_Click);
            MA.PM.linkSchedule.Click += new EventHandler(schedule_Click);

            menuItemStartService.Click += new EventHandler(menuItemStartService_Click);
            menuItemStopService.Click += new EventHandler(menuItemStopService_Click);
            menuItemCheckUpdates.Click += new EventHandler(menuItemCheckUpdates_Click);
            menuItemActivate.Click += new EventHandler(activate_Click);
            MA.PM.linkActivate.Click += new EventHandler(activate_Click);
            menuItemExit.Click += new EventHandler(menuItemExit_Click);

            MA.PM.linkDetails.Click += new EventHandler(linkDetails_Click);
            MA.PM.linkOpenFolder.Click += new EventHandler(linkOpenFolder_Click);
            MA.PM.linkEventViewer.Click += new EventHandler(linkEventViewer_Click);
            MA.HistoryControl.HistoryViewParamsChanged += new EventHandler(HistoryControl_HistoryViewParamsChanged);

            MA.instancesControl.treeInstances.BeforeExpand += new TreeViewCancelEventHandler(treeInstances_BeforeExpand);
            MA.instancesControl.treeInstances.AfterSelect += new TreeViewEventHandler(treeInstances_AfterSelect);
        }

        #endregion

        #region Form events

        private void MainForm_Load(object sender, EventArgs e)
        {
            Env.LoadDataFromReg();

            // The command line wins over the stored size and state.
            if (_WindowState != -1 && Enum.IsDefined(typeof(FormWindowState), _WindowState))
                WindowState = (FormWindowState)_WindowState;
            if (_Height > 0)
                Height = _Height;

            MA.PM.SetStartMode();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            waitingSplash.Activate(this, "Please wait. Connecting to the service.");
            RefreshInstances();
            waitingSplash.Deactivate();

            Env.GuiStateChanger.UpdateGuiState();
            Env.CheckUpdates();
            timerRefresh.Start();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            timerRefresh.Stop();
            Env.SaveDataToReg();
        }

        /// <summary>
        /// Asks the agent what changed since the last tick and refreshes only that. A failed call
        /// has already set the service state (and told the user) through the ServiceQueryExecutor.
        /// </summary>
        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            ServiceQueryEGuiStateResult state = Env.ServiceWrapper.GetGuiState();
            if (!String.IsNullOrEmpty(state.Error))
            {
                _NeedRefreshInstances = true;
                return;
            }

            if (_NeedRefreshInstances)
            {
                RefreshInstances();
                return;
            }

            if (state.Value == EGuiState.None)
                return;

            Env.ServiceWrapper.ResetGuiState(state.Value);
            if ((state.Value & (EGuiState.InstancesListChanged | EGuiState.InstancesGUIChanged | EGuiState.DatabasesGUIChanged)) != 0)
                RefreshInstances();
            else
                RefreshDashboard();
        }

        #endregion

        #region Server tree

        /// <summary>
        /// Reads the servers (with their schedules) from the agent and fills the tree again,
        /// keeping the selected server and database. A successful answer means the service runs;
        /// the activation is read again with it.
        /// </summary>
        private void RefreshInstances()
        {
            ServersQueryResult result = Env.ServiceWrapper.GetSqlServers(true);
            if (!String.IsNullOrEmpty(result.Error))
                return;

            _NeedRefreshInstances = false;
            AppActivationInfo.Refresh(Env.ServiceWrapper);
            Env.ServiceWrapper.State = ServiceState.Running;

            SqlServersInfo selInstance = MA.instancesControl.SelectedInstance;
            DatabaseInfo selDb = MA.instancesControl.SelectedDb;
            _PendingInstanceName = selInstance != null ? selInstance.Name : null;
            _PendingDbName = selDb != null ? selDb.Name : null;

            _LoadingNodes.Clear();
            // Selects the first server, which shows it on the dashboard.
            MA.instancesControl.FillInstances(result.Instanses ?? new SqlServersInfo[0]);

            if (_PendingInstanceName != null)
            {
                TreeNode node = MA.instancesControl.FindNodeByInstanceName(_PendingInstanceName);
                if (node != null && node != MA.instancesControl.treeInstances.SelectedNode)
                    MA.instancesControl.treeInstances.SelectedNode = node;
            }

            if (MA.instancesControl.treeInstances.Nodes.Count == 0)
            {
                MA.PM.SetStartMode();
                MA.PM.SetHeaderText("No SQL Server is added", String.Empty);
            }
            Env.GuiStateChanger.UpdateGuiState();
        }

        /// <summary>
        /// The placeholder child (null Tag) marks a server whose databases are not loaded yet.
        /// </summary>
        private void treeInstances_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (!(e.Node.Tag is SqlServersInfo) || _LoadingNodes.Contains(e.Node))
                return;
            if (e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null)
                return;

            LoadDatabases(e.Node);
        }

        /// <summary>
        /// The databases are listed on the SQL Server itself and merged with the agent's list;
        /// that can take the connection timeout, so it runs on a worker thread.
        /// </summary>
        private void LoadDatabases(TreeNode node)
        {
            SqlServersInfo instance = (SqlServersInfo)node.Tag;
            _LoadingNodes.Add(node);

            Thread thread = new Thread(() =>
                {
                    DatabasesQueryResult result;
                    try
                    {
                        result = Env.GetDatabases(instance);
                    }
                    catch (Exception ex)
                    {
                        result = new DatabasesQueryResult() { Error = ex.Message };
                    }

                    if (IsDisposed || !IsHandleCreated)
                        return;

                    BeginInvoke(new MethodInvoker(() => OnDatabasesLoaded(node, result)));
                });
            thread.IsBackground = true;
            thread.Start();
        }

        private void OnDatabasesLoaded(TreeNode node, DatabasesQueryResult result)
        {
            // The tree may have been filled again meanwhile.
            if (!_LoadingNodes.Remove(node) || node.TreeView == null)
                return;

            if (!String.IsNullOrEmpty(result.Error))
            {
                // The error replaces the placeholder text; expanding again retries.
                if (node.Nodes.Count > 0)
                    node.Nodes[0].Text = result.Error;
                return;
            }

            MA.instancesControl.FillDbList(node, result.Databases);

            SqlServersInfo instance = (SqlServersInfo)node.Tag;
            if (_PendingDbName != null && string.Compare(instance.Name, _PendingInstanceName, true) == 0)
            {
                TreeNode dbNode = MA.instancesControl.FindDbNodeByName(node, _PendingDbName);
                _PendingDbName = null;
                if (dbNode != null)
                    MA.instancesControl.treeInstances.SelectedNode = dbNode;
            }
        }

        private void treeInstances_AfterSelect(object sender, TreeViewEventArgs e)
        {
            Env.GuiStateChanger.UpdateGuiState();
            ShowSelectedObject();
        }

        #endregion

        #region Dashboard

        /// <summary>
        /// Tells the agent which server or database the dashboard shows and shows it.
        /// </summary>
        private void ShowSelectedObject()
        {
            SqlServersInfo instance = MA.instancesControl.SelectedInstance;
            DatabaseInfo db = MA.instancesControl.SelectedDb;
            if (instance == null)
                return;

            if (db != null)
                Env.ServiceWrapper.SetWatchObject(db);
            else
                Env.ServiceWrapper.SetWatchObject(instance);

            MA.PM.SetObject(instance, db);
            if (AppActivationInfo.WasActivated)
                MA.PM.SetNormalMode();
            else
                MA.PM.SetNotActivatedMode();

            MA.PM.ClearSummary();
            MA.PM.ClearHistory();
            RefreshDashboard();
        }

        /// <summary>
        /// Summary of the last 7 days and the history in the range the history panel asks for.
        /// </summary>
        private void RefreshDashboard()
        {
            SqlServersInfo instance = MA.instancesControl.SelectedInstance;
            DatabaseInfo db = MA.instancesControl.SelectedDb;
            if (instance == null)
                return;

            DateTime beginDate = DateTime.Now.AddDays(-7);
            SummaryInfoQueryResult summary = db != null
                ? Env.ServiceWrapper.GetSummaryInfo(db, beginDate)
                : Env.ServiceWrapper.GetSummaryInfo(instance, beginDate);
            if (String.IsNullOrEmpty(summary.Error))
                MA.PM.SetSummary(summary, db == null);

            RefreshHistory();
            MA.LastRefreshDate = DateTime.Now;
        }

        private void RefreshHistory()
        {
            SqlServersInfo instance = MA.instancesControl.SelectedInstance;
            DatabaseInfo db = MA.instancesControl.SelectedDb;
            if (instance == null)
                return;

            HistoryRange range = MA.HistoryControl.GetHistoryRange();
            RevisionListQueryResult revisions = db != null
                ? Env.ServiceWrapper.GetHistoryRevisionsFor(db, range)
                : Env.ServiceWrapper.GetHistoryRevisionsFor(instance, range);
            MA.PM.SetHistory(new RevisionListQueryResult2(revisions));
        }

        private void HistoryControl_HistoryViewParamsChanged(object sender, EventArgs e)
        {
            RefreshHistory();
        }

        /// <summary>
        /// The revision of the current history row, or null.
        /// </summary>
        private LocalRevisionInfo GetSelectedRevision()
        {
            iGRow row = MA.HistoryControl.historyGrid.CurRow;
            return row != null ? row.Tag as LocalRevisionInfo : null;
        }

        private void linkDetails_Click(object sender, EventArgs e)
        {
            LocalRevisionInfo revision = GetSelectedRevision();
            if (revision == null)
                return;

            using (RevisionDetailsForm form = new RevisionDetailsForm(revision, Env.ServiceWrapper))
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Opens the folder of the revision's file with the file selected; as with the schedule's
        /// Open Folder, a failure to start Explorer does nothing.
        /// </summary>
        private void linkOpenFolder_Click(object sender, EventArgs e)
        {
            LocalRevisionInfo revision = GetSelectedRevision();
            if (revision == null || String.IsNullOrEmpty(revision.FileName))
                return;

            try
            {
                Process.Start("explorer.exe", String.Format("/select,\"{0}\"", revision.FileName));
            }
            catch
            { }
        }

        private void linkEventViewer_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("eventvwr.msc");
            }
            catch
            { }
        }

        #endregion

        #region Commands

        private void addInstance_Click(object sender, EventArgs e)
        {
            using (AddNewInstanceForm form = new AddNewInstanceForm(Env.ServiceWrapper))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;

                RefreshInstances();
                if (!form.NeedRunScheduleWizard)
                    return;

                TreeNode node = MA.instancesControl.FindNodeByInstanceName(form.InstanceName);
                if (node == null)
                    return;
                MA.instancesControl.treeInstances.SelectedNode = node;
            }
            RunScheduleWizard();
        }

        private void editInstance_Click(object sender, EventArgs e)
        {
            SqlServersInfo instance = MA.instancesControl.SelectedInstance;
            if (instance == null)
                return;

            using (AddNewInstanceForm form = new AddNewInstanceForm(instance, Env.ServiceWrapper))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    RefreshInstances();
            }
        }

        private void backup_Click(object sender, EventArgs e)
        {
            using (BackupWizard wizard = new BackupWizard(MA.instancesControl.SelectedInstance, MA.instancesControl.SelectedDb, Env.ServiceWrapper))
            {
                if (wizard.ShowDialog() == DialogResult.OK)
                    RefreshInstances();
            }
        }

        private void restore_Click(object sender, EventArgs e)
        {
            SqlServersInfo instance = MA.instancesControl.SelectedInstance;
            DatabaseInfo db = MA.instancesControl.SelectedDb;

            using (RestoreWizard wizard = new RestoreWizard(instance != null ? instance.Name : null, db != null ? db.Name : null))
            {
                if (wizard.ShowDialog() == DialogResult.OK)
                    RefreshInstances();
            }
        }

        private void schedule_Click(object sender, EventArgs e)
        {
            RunScheduleWizard();
        }

        /// <summary>
        /// The schedule belongs to the selected server; the wizard reads the quotas itself
        /// (no AppState is passed).
        /// </summary>
        private void RunScheduleWizard()
        {
            SqlServersInfo instance = MA.instancesControl.SelectedInstance;
            if (instance == null)
                return;

            using (NewScheduleWizard wizard = new NewScheduleWizard(instance, null, new ServiceObjects.StateExtractor(Env.ServiceWrapper), Env))
            {
                if (wizard.ShowDialog() == DialogResult.OK)
                    RefreshInstances();
            }
        }

        private void menuItemStartService_Click(object sender, EventArgs e)
        {
            string error = Env.ServiceWrapper.RunService();
            if (!String.IsNullOrEmpty(error))
            {
                MsgBox.ShowError(this, error);
                return;
            }
            // The service takes a while to answer; the refresh timer reads the servers then.
            _NeedRefreshInstances = true;
        }

        private void menuItemStopService_Click(object sender, EventArgs e)
        {
            string error = Env.ServiceWrapper.StopService();
            if (!String.IsNullOrEmpty(error))
                MsgBox.ShowError(this, error);
        }

        private void activate_Click(object sender, EventArgs e)
        {
            using (ActivationForm form = new ActivationForm(Env.ServiceWrapper))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    RefreshInstances();
            }
        }

        private void menuItemCheckUpdates_Click(object sender, EventArgs e)
        {
            using (CheckUpdatesForm dlg = new CheckUpdatesForm(Env.ServiceWrapper))
            {
                dlg.ShowDialog(this);
                if (dlg.InstallUpdatesNow)
                    Env.UpdateSoftware(dlg.SetupFileName);
            }
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion
    }
}
