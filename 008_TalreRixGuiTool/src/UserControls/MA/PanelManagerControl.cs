/*
 * Shows a status dashboard for one server, or one database on it, with three collapsible sections
 * (event summary, backup schedule, recent history) and an activation notice. The owner first calls
 * SetObject, then fills sections through SetSummary and SetHistory, and calls the Clear methods to
 * show a "Collecting data..." placeholder while new data loads. SetSummary needs SetObject to have
 * run, because the summary text reads the stored server's display name. The mode methods switch
 * between a loading header, the activation notice and the normal sections. Resize handlers chain
 * together: a grown info control enlarges its section, the auto-sized table grows with it, and the
 * control's height then follows the table.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TalreRix.GuiTool.UiStyle;
using TalreRix.GuiTool.UserControls.General;
using TalreRix.GuiTool.Utils;
using TalreRix.SharedLocalBLL.DAL;
using CbStatus = TalreRix.SharedLocalBLL.DAL.CommonStatus;

namespace TalreRix.GuiTool.UserControls.MA
{
    public partial class PanelManagerControl : UserControl
    {
        #region ** private members

        /// <summary>
        /// Server passed to SetObject; null until then. Read by the summary texts and by the Open
        /// Folder link.
        /// </summary>
        private SqlServersInfo _Instance;
        /// <summary>
        /// Optional database; when null, the summary texts describe every database on the server
        /// instead of one.
        /// </summary>
        private DatabaseInfo _Db;

        #endregion

        #region ** Constructors

        public PanelManagerControl()
        {
            // Must run before LinkHandlers, which attaches to controls created here.
            InitializeComponent();
            LinkHandlers();

            // These links act on a selected revision, so they stay disabled until the history grid
            // reports a current row.
            linkDetails.Enabled = false;
            linkOpenFolder.Enabled = false;
            panelParent.HeaderBeginColor = CustomColor.DashBordHeaderBeginColor;
            panelParent.HeaderEndColor = CustomColor.DashBordHeaderEndColor;
            panelParent.BorderColor = CustomColor.DashBordHeaderEndColor;
            panelParent.BackColor = CustomColor.DashBordBackgroundColor;

            toolStripSummary.BackColor = CustomColor.DashBordBackgroundColor;
            toolStripSchedule.BackColor = CustomColor.DashBordBackgroundColor;
            toolStripHistory.BackColor = CustomColor.DashBordBackgroundColor;

            // Header button and text stay hidden until SetObject, SetHeaderText or a mode method
            // sets them.
            panelParent.ShowButton = false;
            panelParent.HeaderText = String.Empty;

            // Each strip gets its own renderer instance.
            toolStripSummary.Renderer = new ToolStripActionPanelRenderer();
            toolStripSchedule.Renderer = new ToolStripActionPanelRenderer();
            toolStripHistory.Renderer = new ToolStripActionPanelRenderer();

        }
        #endregion

        #region ==== UI Events ====

        /// <summary>
        /// Subscribes the resize chain, the collapse handlers that resize the link bars, and the
        /// history row tracking.
        /// </summary>
        void LinkHandlers()
        {
            tableLayoutPanel.Resize += new EventHandler(tableLayoutPanel_Resize);
            this.Resize += new EventHandler(PanelManagerControl_Resize);
            this.HistoryControl.historyGrid.CurRowChanged += new EventHandler(historyGrid_CurRowChanged);
            panelSummary.CollapseChanged += new EventHandler(panelSummary_CollapseChanged);
            panelSchedule.CollapseChanged += new EventHandler(panelSchedule_CollapseChanged);
            panelHistory.CollapseChanged += new EventHandler(panelHistory_CollapseChanged);
            this.linkOpenBackupFolder.Click += new EventHandler(linkOpenBackupFolder_Click);
            this.scheduleInfo.Resize += new EventHandler(scheduleInfo_Resize);
            this.summaryInfo.Resize += new EventHandler(summaryInfo_Resize);
        }

        void summaryInfo_Resize(object sender, EventArgs e)
        {
            // A zero height or a collapsed section is skipped, so a collapsed summary panel is not
            // stretched back open.
            if (this.summaryInfo.Height <= 0 || this.panelSummary.Collapsed)
                return;

            var width = this.summaryInfo.Parent.Size.Width;
            // Grows the section to fit the info control plus 25 px below it, e.g. Top 30 + Height
            // 210 + 25 = 265.
            var height = this.summaryInfo.Top + this.summaryInfo.Height + 25;

            this.summaryInfo.Parent.Size = new Size(width, height);
        }

        void scheduleInfo_Resize(object sender, EventArgs e)
        {
            if (this.scheduleInfo.Height <= 0)
                return;

            var width = this.scheduleInfo.Parent.Size.Width;
            // Same sizing rule as the summary: Top 30 + Height 110 + 25 = 165, which matches the
            // designer height of the schedule section.
            var height = this.scheduleInfo.Top + this.scheduleInfo.Height + 25;

            this.scheduleInfo.Parent.Size = new Size(width, height);
        }

        void linkOpenBackupFolder_Click(object sender, EventArgs e)
        {
            // Without a schedule there is no backup root path to open.
            if (_Instance == null || _Instance.Schedule == null) return;

            try
            {
                // Any failure to start Explorer is swallowed, so the click then has no visible
                // effect.
                Process.Start("explorer.exe", _Instance.Schedule.BackupRootPath);
            }
            catch
            { }
        }

        /// <summary>
        /// The table stays as wide as the control: Mono counts the right-anchored link bars in the
        /// preferred width of their panels, so the auto-sized table would grow past the control.
        /// </summary>
        void PanelManagerControl_Resize(object sender, EventArgs e)
        {
            // A maximum height of 0 leaves the height unlimited; with Width 748, Left 10 and
            // Padding.Right 0 the table is capped at 738 px wide.
            tableLayoutPanel.MaximumSize = new Size(Width - tableLayoutPanel.Left - Padding.Right, 0);
        }

        void tableLayoutPanel_Resize(object sender, EventArgs e)
        {
            // The control's height follows the table plus the header and a 35 px margin, e.g. 770
            // + 25 + 35 = 830.
            Size = new Size(Size.Width, tableLayoutPanel.Size.Height + panelParent.HeaderHeight + 35);
        }

        void historyGrid_CurRowChanged(object sender, EventArgs e)
        {
            // A null current row means nothing is selected, and both links are disabled.
            bool valid = HistoryControl.historyGrid.CurRow != null;
            linkDetails.Enabled = valid;
            linkOpenFolder.Enabled = valid;

        }

        void panelSummary_CollapseChanged(object sender, EventArgs e)
        {
            // 25 px matches the section's CollapsedHeight; 43 px is the designer height of the
            // two-link bar.
            int height = (panelSummary.Collapsed) ? 25 : 43;
            panelBarSummary.Size = new Size(panelBarSummary.Size.Width, height);
        }

        void panelSchedule_CollapseChanged(object sender, EventArgs e)
        {
            int height = (panelSchedule.Collapsed) ? 25 : 43;
            panelBarSchedule.Size = new Size(panelBarSchedule.Size.Width, height);
        }

        void panelHistory_CollapseChanged(object sender, EventArgs e)
        {
            // The history bar holds three links, so its expanded height is 60 instead of 43.
            int height = (panelHistory.Collapsed) ? 25 : 60;
            panelBarHistory.Size = new Size(panelBarHistory.Size.Width, height);
        }
        #endregion

        #region === public method ===

        /// <summary>
        /// Stores the server and optional database for later summary text and folder links;
        /// instance must be non-null because its DisplayName is read at once.
        /// </summary>
        public void SetObject(SqlServersInfo instance, DatabaseInfo db)
        {
            _Instance = instance;
            _Db = db;
            panelParent.HeaderText = "SQL Server: ";
            panelParent.HeaderText2 = _Instance.DisplayName;

            if (_Instance.Schedule != null)
            {
                // Any status other than Active is shown as suspended.
                panelSchedule.SubTitle = _Instance.Schedule.Status == CbStatus.Active
                                                                         ? "A regular scheduled backup is configured for this server."
                                                                         : "A regular scheduled backup is suspended for this server.";

                // Uses the instance parameter, which is the same object just stored in _Instance.
                scheduleInfo.SetScheduleText(DataFormater.GetHTMLFormatScheduleInfo(instance.Schedule, instance.BackupDatabases));
            }
            else
            {
                panelSchedule.SubTitle = "A regular scheduled backup is not configured for this server.";
                // Without a schedule, the text from any earlier server is removed.
                scheduleInfo.ClearScheduleText();
            }
        }

        internal void ClearSchedule()
        {
            // Placeholder subtitle shown while new schedule data is fetched.
            panelSchedule.SubTitle = "Collecting data...";
            scheduleInfo.ClearScheduleText();
        }

        public void SetSummary(SummaryInfoQueryResult summary, bool isServer)
        {
            // The short count line goes in the section subtitle, and the longer HTML-marked text
            // goes to the info control.
            panelSummary.SubTitle = GetSummaryShortText(summary);

            string fullText = GetSummaryFullText(summary);

            summaryInfo.SetSummaryInfo(summary, fullText, isServer);

            // Raises SizeChanged so containers re-lay out after the summary content changes size.
            OnSizeChanged(EventArgs.Empty);
        }

        internal void ClearSummary()
        {
            panelSummary.SubTitle = "Collecting data...";
            summaryInfo.ClearSummary();
        }


        /// <summary>
        /// Builds the subtitle from error and warning counts, adding "s" only for counts above one;
        /// e.g. 3 warnings and 1 error give "3 warnings, 1 critical error in the last 7 days". With
        /// no errors or warnings, success events decide between a clean report and a no-activity
        /// message.
        /// </summary>
        private string GetSummaryShortText(SummaryInfoQueryResult summary)
        {
            if (summary.Events.TotalErrorCount == 0 && summary.Events.TotalWarningCount == 0)
            {
                return summary.Events.TotalSuccessEventsCount > 0
                           ? "0 errors, 0 warnings in the last 7 days"
                           : "There was no activity in the last 7 days";
            }

            if (summary.Events.TotalErrorCount > 0 && summary.Events.TotalWarningCount > 0)
            {
                string errorIndicator = summary.Events.TotalErrorCount > 1 ? "s" : String.Empty;
                string warningIndicator = summary.Events.TotalWarningCount > 1 ? "s" : String.Empty;

                return String.Format("{0} warning{1}, {2} critical error{3} in the last 7 days",
                    summary.Events.TotalWarningCount, warningIndicator, summary.Events.TotalErrorCount, errorIndicator);
            }

            if (summary.Events.TotalWarningCount > 0)
            {
                string warningIndicator = summary.Events.TotalWarningCount > 1 ? "s" : String.Empty;

                return String.Format("{0} warning{1} in the last 7 days", summary.Events.TotalWarningCount, warningIndicator);
            }

            if (summary.Events.TotalErrorCount > 0)
            {
                string errorIndicator = summary.Events.TotalErrorCount > 1 ? "s" : String.Empty;

                return String.Format("{0} critical error{1} in the last 7 days", summary.Events.TotalErrorCount, errorIndicator);
            }

            // Reached only when a count is negative, since every zero or positive combination
            // returns above.
            return string.Empty;
        }

        /// <summary>
        /// Builds the long text for the info control, using &lt;nobr&gt;&lt;b&gt; markup around
        /// names and mentioning the database only when _Db is set.
        /// </summary>
        private string GetSummaryFullText(SummaryInfoQueryResult summary)
        {
            if (summary.Events.TotalErrorCount == 0 && summary.Events.TotalWarningCount == 0)
            {
                if (summary.Events.TotalSuccessEventsCount > 0)
                {
                    return
                        _Db == null
                            ? String.Format(
                                "There were no critical errors or warnings when backing up databases on the <nobr><b>{0}</b></nobr> server the last 7 days. Please check the Recent History or Windows Event Log to see a detailed log of the GalviRen Backup application.",
                                _Instance.DisplayName)
                            :
                                String.Format(
                                "There were no critical errors or warnings when backing up the <nobr><b>{0}</b></nobr> database on the <nobr><b>{1}</b></nobr> server the last 7 days. Please check the Recent History or Windows Event Log to see a detailed log of the GalviRen Backup application.",
                                _Db.Name, _Instance.DisplayName);
                }

                return
                    _Db == null
                        ? String.Format("No information is available about the <nobr><b>{0}</b></nobr> server for the last 7 days.",
                            _Instance.DisplayName)
                        : String.Format(
                            "No information is available about the <nobr><b>{0}</b></nobr> on the <nobr><b>{1}</b></nobr> server for the last 7 days.",
                            _Db.Name, _Instance.DisplayName);
            }

            // Shared sentence tail for every case that has errors or warnings.
            string lastData = _Db == null
                                              ? String.Format(
                                                  "when backing up databases on the <nobr><b>{0}</b></nobr> server the last 7 days. Please check the Recent History or Windows Event Log to see a detailed log of the GalviRen Backup application.",
                                                  _Instance.DisplayName)
                                              : String.Format(
                                                  "when backing up the <nobr><b>{0}</b></nobr> database on the <nobr><b>{1}</b></nobr> server the last 7 days. Please check the Recent History or Windows Event Log to see a detailed log of the GalviRen Backup application.",
                                                  _Db.Name, _Instance.DisplayName);

            if (summary.Events.TotalErrorCount > 0 && summary.Events.TotalWarningCount > 0)
            {
                string warningIndicator = summary.Events.TotalWarningCount > 1 ? "s" : String.Empty;
                // Together with the check above, this branch means exactly one error; e.g. 1 error
                // and 2 warnings give "There was 1 critical error and 2 warnings when backing up
                // ...".
                if (summary.Events.TotalErrorCount <= 1)
                {
                    return String.Format("There was 1 critical error and {0} warning{1} {2}", summary.Events.TotalWarningCount, warningIndicator, lastData);
                }

                return String.Format("There were {0} critical errors and {1} warning{2} {3}",
                    summary.Events.TotalErrorCount, summary.Events.TotalWarningCount, warningIndicator, lastData);
            }

            if (summary.Events.TotalWarningCount > 0)
            {
                string warningIndicator = summary.Events.TotalWarningCount > 1 ? "s" : String.Empty;

                return String.Format("There were no critical errors and {0} warning{1} {2}",
                                              summary.Events.TotalWarningCount, warningIndicator, lastData);
            }

            if (summary.Events.TotalErrorCount > 0)
            {
                // Again exactly one error here, which uses the singular wording.
                if (summary.Events.TotalErrorCount <= 1)
                {
                    return String.Format("There was 1 critical error and no warnings {0}", lastData);
                }

                return String.Format("There were {0} critical errors and no warnings {1}", summary.Events.TotalErrorCount, lastData);
            }

            return string.Empty;
        }

        internal void ClearHistory()
        {
            panelHistory.SubTitle = "Collecting data...";
            HistoryControl.ClearHistory();
        }

        internal void SetHistory(RevisionListQueryResult2 oResult)
        {
            // The subtitle is cleared before the checks, so the placeholder disappears even when
            // the query failed or the control is being disposed; the grid then keeps its old rows.
            panelHistory.SubTitle = String.Empty;

            if (!String.IsNullOrEmpty(oResult.Error) || Disposing)
                return;

            HistoryControl.ViewHistory(oResult.Revisions);
            // Lets containers re-lay out now that the grid holds new rows.
            OnSizeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Repaints the three link bars, e.g. after colors or renderer state change.
        /// </summary>
        internal void InvalidateActionPanels()
        {
            panelBarSummary.Invalidate();
            panelBarSchedule.Invalidate();
            panelBarHistory.Invalidate();
        }

        /// <summary>
        /// Hides the sections and the activation notice and shows a loading header. The height is
        /// first set to 100, then tableLayoutPanel_Resize recomputes it from the table, and
        /// OnResize runs the width cap in PanelManagerControl_Resize.
        /// </summary>
        internal void SetStartMode()
        {
            panelParent.HeaderText = "Collecting data...";
            this.linkActivate.Visible = false;
            panelSummary.Visible = false;
            panelSchedule.Visible = false;
            panelHistory.Visible = false;
            Size = new Size(Width, 100);
            tableLayoutPanel_Resize(tableLayoutPanel, EventArgs.Empty);
            OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// Shows only the activation notice; unlike start mode, the size is left as is.
        /// </summary>
        internal void SetNotActivatedMode()
        {
            panelParent.HeaderText = "This program is not activated";
            linkActivate.Visible = true;
            panelSummary.Visible = false;
            panelSchedule.Visible = false;
            panelHistory.Visible = false;
        }

        /// <summary>
        /// Shows the sections and hides the notice; header text is left for SetObject or
        /// SetHeaderText to supply.
        /// </summary>
        internal void SetNormalMode()
        {
            this.linkActivate.Visible = false;
            panelSummary.Visible = true;
            panelSchedule.Visible = true;
            panelHistory.Visible = true;
        }

        /// <summary>
        /// Sets the two header parts directly, overriding anything SetObject or a mode method
        /// wrote.
        /// </summary>
        public void SetHeaderText(string header, string subHeader)
        {
            panelParent.HeaderText = header;
            panelParent.HeaderText2 = subHeader;
        }
        #endregion

    }
}
