/*
 * Lays out the main view: a left header panel holding instancesControl, a vertical splitter, and a
 * dashboard panel with a header strip, a scrolling area for PM and a bottom bar showing the last
 * refresh time. Resize handlers keep PM at least I_MIN_DASHBOARD_WIDTH wide, so a narrower
 * viewport scrolls horizontally. The widths of the panels in Panels can be written to an XML file
 * and read back. On restore, only the instances panel's width is applied.
 */
using System;
using System.Windows.Forms;
using TalreRix.GuiTool.UserControls.General;
using TalreRix.GuiTool.UserControls.MA;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.GuiTool.UserControls
{
    public partial class MainArea : UserControl
    {
        /// <summary>
        /// Minimum PM width in pixels. Below it, PM keeps this width and panelMain scrolls.
        /// </summary>
        private const int I_MIN_DASHBOARD_WIDTH = 1000;

        DateTime _LastRefreshDate;
        public DateTime LastRefreshDate
        {
            get
            {
                return _LastRefreshDate;
            }
            set
            {
                _LastRefreshDate = value;
                // DateTime.MinValue means no refresh yet, so the label is cleared rather than
                // showing that date.
                if (_LastRefreshDate == DateTime.MinValue)
                {
                    labelLastRefresh.Text = string.Empty;
                }
                else
                {
                    labelLastRefresh.Text = string.Format("Last Refresh: {0}", _LastRefreshDate);
                }
            }
        }

        /// <summary>
        /// Panels that take part in saving and restoring the layout. Only panelInstances is listed,
        /// so the XML holds one Panel element.
        /// </summary>
        PanelEx[] Panels;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Constructor

        public MainArea()
        {
            this.InitializeComponent();
            // Colors set here replace the header colors assigned in InitializeComponent, giving
            // both headers a darker gradient with light text.
            Panels = new PanelEx[] { panelInstances };

            mainAreaHeader.BackColor = GuiTool.UiStyle.CustomColor.DashBordBackgroundColor;
            panelInstances.HeaderBeginColor = System.Drawing.SystemColors.ControlDark;
            panelInstances.HeaderEndColor = System.Drawing.SystemColors.ControlDarkDark;
            panelInstances.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            panelInstances.HeaderForeColor = System.Drawing.SystemColors.ControlLightLight;
            panelDashBords.HeaderBeginColor = System.Drawing.SystemColors.ControlDark;
            panelDashBords.HeaderEndColor = System.Drawing.SystemColors.ControlDarkDark;
            panelDashBords.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            panelDashBords.HeaderForeColor = System.Drawing.SystemColors.ControlLightLight;

            this.Resize += new EventHandler(MainArea_Resize);
            this.panelMain.Resize += new EventHandler(panelMain_Resize);
            this.PM.Resize += new EventHandler(PM_Resize);
            this.panelMain.Scroll += new ScrollEventHandler(panelMain_Scroll);
        }

        // Moving down the border of the "Action boxes" were needed in case of vertical scrolling
        private void panelMain_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            PM.InvalidateActionPanels();
        }

        public RevisionHistoryControl HistoryControl
        {
            get
            {
                return PM.HistoryControl;
            }
        }

        private void MainArea_Resize(object sender, EventArgs e)
        {
            if (this.ParentForm != null)
            {
                if (this.ParentForm.WindowState == FormWindowState.Maximized)
                {
                }
            }
        }

        private void panelMain_Resize(object sender, EventArgs e)
        {
            // Above the minimum, PM stretches to panelMain's width. For example, a width of 1200
            // with a vertical scrollbar gives 1200 - 17 = 1183, anchored left and right.
            if (panelMain.Size.Width > I_MIN_DASHBOARD_WIDTH)
            {
                PM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
                // if there is vertical scrollbar we have to reduce PM width bye 17 pixels to prevent unnescesarry horizontal scrollbar
                int i_verticalScrollBarWidth = panelMain.VerticalScroll.Visible ? 17 : 0;
                PM.Size = new System.Drawing.Size(panelMain.Size.Width - i_verticalScrollBarWidth, PM.Height);
            }
            else
            {
                // At or below the minimum, PM is fixed at 1000 and anchored only top-left.
                // panelMain's AutoScroll then shows a horizontal scrollbar.
                PM.Size = new System.Drawing.Size(I_MIN_DASHBOARD_WIDTH, PM.Height);
                PM.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left);
            }
        }

        private void PM_Resize(object sender, EventArgs e)
        {
            // Reapplies the width rule whenever PM changes size, for example when its height
            // changes. Setting PM.Size inside can raise this event again.
            panelMain_Resize(this.panelMain, EventArgs.Empty);
        }

        /// <summary>
        /// Linear search by control Name over Panels. Returns null when no panel matches.
        /// </summary>
        PanelEx GetPanel(string name)
        {
            foreach (PanelEx panel in Panels)
            {
                if (panel.Name == name)
                {
                    return panel;
                }
            }
            return null;
        }

        internal void SaveLayoutToXml(string filename)
        {
            // FileMode.Create replaces any existing file. The XML is written as UTF-16, and
            // disposing the writer closes the file.
            using (System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write), System.Text.Encoding.Unicode))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Layout");
                xmlWriter.WriteAttributeString("version", "1");

                xmlWriter.WriteStartElement("Panels");
                foreach (PanelEx panel in Panels)
                {
                    xmlWriter.WriteStartElement("Panel");
                    xmlWriter.WriteAttributeString("name", panel.Name);
                    xmlWriter.WriteAttributeString("width", panel.Width.ToString());
                    xmlWriter.WriteAttributeString("height", panel.Height.ToString());
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
        }

        internal void RestoreLayoutFromXml(string filename)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // file.
            xmlDoc.XmlResolver = null;
            using (System.IO.FileStream xmlReader = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                xmlDoc.Load(xmlReader);
            }

            foreach (System.Xml.XmlNode node in xmlDoc.SelectNodes("/Layout/Panels/Panel"))
            {
                string panelName = XmlWorker.GetAttributeString(node, "name", string.Empty);
                PanelEx panel = GetPanel(panelName);
                // Names not found in Panels are skipped. The width and height read here go to
                // SetPanelSize.
                if (panel != null)
                {
                    int width = XmlWorker.GetAttributeInt(node, "width", -1);
                    int height = XmlWorker.GetAttributeInt(node, "height", -1);
                    SetPanelSize(panel, width, height);
                }
            }
        }

        /// <summary>
        /// Only panelInstances is handled, and only its width is set. A width below
        /// instancesControl's minimum, such as -1, is raised to that minimum. The height is not
        /// used.
        /// </summary>
        void SetPanelSize(PanelEx panel, int width, int height)
        {
            if (panel == panelInstances)
            {
                panelInstances.Width = width < instancesControl.MinimumSize.Width ? instancesControl.MinimumSize.Width : width;
            }
        }

        #endregion Constructor
    }
}
