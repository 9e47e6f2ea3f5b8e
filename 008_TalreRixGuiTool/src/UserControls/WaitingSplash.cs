using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
    /// <summary>
    /// A "please wait" box shown in the middle of a form while a worker thread runs. The controls
    /// given to SetDisabledControls are disabled while it shows and get their own Enabled state
    /// back when it is removed, unless the form enabled them meanwhile (a wizard enables Next
    /// while its next step loads).
    /// </summary>
    public class WaitingSplash : Component
    {
        private Panel panelSplash;
        private Label labelText;
        private ProgressBar progressBar;

        /// <summary>
        /// The control the box is shown on; null while the box is not shown.
        /// </summary>
        private Control _Parent;
        private Control[] _DisabledControls = new Control[0];
        /// <summary>
        /// Enabled state of each control disabled by Activate, restored by Deactivate.
        /// </summary>
        private readonly Dictionary<Control, bool> _EnabledStates = new Dictionary<Control, bool>();
        private Cursor _ParentCursor;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.panelSplash = new System.Windows.Forms.Panel();
            this.labelText = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.panelSplash.SuspendLayout();
            // 
            // panelSplash
            // 
            this.panelSplash.BackColor = System.Drawing.SystemColors.Window;
            this.panelSplash.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelSplash.Controls.Add(this.labelText);
            this.panelSplash.Controls.Add(this.progressBar);
            this.panelSplash.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.panelSplash.Name = "panelSplash";
            this.panelSplash.Size = new System.Drawing.Size(266, 68);
            this.panelSplash.TabStop = false;
            // 
            // labelText
            // 
            this.labelText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelText.Location = new System.Drawing.Point(10, 10);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(244, 20);
            this.labelText.TabIndex = 0;
            this.labelText.Text = "Please wait.";
            this.labelText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(10, 38);
            this.progressBar.MarqueeAnimationSpeed = 50;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(244, 16);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            this.panelSplash.ResumeLayout(false);
        }

        #endregion

        public WaitingSplash(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                panelSplash.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Size of the box; it is centred again at each Activate.
        /// </summary>
        public void SetBounds(int width, int height)
        {
            panelSplash.Size = new Size(width, height);
        }

        /// <summary>
        /// Takes effect at the next Activate. When the form the box is shown on is among them, its
        /// other child controls are disabled instead, so the box itself stays readable.
        /// </summary>
        public void SetDisabledControls(params Control[] controls)
        {
            _DisabledControls = controls ?? new Control[0];
        }

        /// <summary>
        /// A second call while the box is shown only changes the text.
        /// </summary>
        public void Activate(Control parent, string text)
        {
            labelText.Text = text;
            if (_Parent != null)
                return;

            _Parent = parent;
            foreach (Control control in _DisabledControls)
            {
                if (control == parent)
                {
                    foreach (Control child in parent.Controls)
                        Disable(child);
                }
                else
                {
                    Disable(control);
                }
            }

            panelSplash.Location = new Point(
                Math.Max(0, (parent.ClientSize.Width - panelSplash.Width) / 2),
                Math.Max(0, (parent.ClientSize.Height - panelSplash.Height) / 2));
            parent.Controls.Add(panelSplash);
            panelSplash.BringToFront();
            panelSplash.Visible = true;

            _ParentCursor = parent.Cursor;
            parent.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Does nothing when the box is not shown.
        /// </summary>
        public void Deactivate()
        {
            if (_Parent == null)
                return;

            panelSplash.Visible = false;
            _Parent.Controls.Remove(panelSplash);
            _Parent.Cursor = _ParentCursor;

            foreach (KeyValuePair<Control, bool> pair in _EnabledStates)
            {
                if (!pair.Key.IsDisposed)
                    pair.Key.Enabled = pair.Value || pair.Key.Enabled;
            }
            _EnabledStates.Clear();
            _Parent = null;
        }

        private void Disable(Control control)
        {
            if (control == panelSplash || _EnabledStates.ContainsKey(control))
                return;

            _EnabledStates.Add(control, control.Enabled);
            control.Enabled = false;
        }
    }
}
